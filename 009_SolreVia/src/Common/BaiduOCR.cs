/*
 * Runs text recognition with the OCR client, using static keys that startup reads from the app
 * settings; the keys stay empty until then.
 */
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace SolreVia.Common
{
    /// <summary>
    /// 百度通用文字识别；应用密钥不随源码提供
    /// </summary>
    public class BaiduOCR
    {
        public static string APIKey = string.Empty;
        public static string SecretKey = string.Empty;

        /// <summary>
        /// 识别图片中的文字，每行一段；type 为 "file" 时 source 是本地图片，否则是图片地址
        /// </summary>
        public string GeneralBasicDemo(string type, string source)
        {
            var client = new Baidu.Aip.Ocr.Ocr(APIKey, SecretKey) { Timeout = 60000 };
            JObject result = type == "file" ? client.GeneralBasic(File.ReadAllBytes(source)) : client.GeneralBasicUrl(source);
            // Recognized lines are joined with CRLF; with no words_result the result is an empty
            // string.
            var words = result["words_result"]?.Select(item => (string)item["words"]) ?? Enumerable.Empty<string>();
            return string.Join("\r\n", words);
        }
    }
}
