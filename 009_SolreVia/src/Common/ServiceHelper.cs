using System.Threading.Tasks;
using Newtonsoft.Json;

namespace SolreVia.Common
{
    /// <summary>
    /// 同步访问后台接口
    /// </summary>
    public static class ServiceHelper
    {
        /// <summary>
        /// GET 请求，返回应答正文
        /// </summary>
        public static string GetJson(string url)
        {
            // Task.Run moves the async call off the caller's context, so blocking on it here
            // cannot deadlock a UI thread.
            return Task.Run(() => WebRequestHelper.GetWebService(url)).GetAwaiter().GetResult();
        }

        public static T GetjsonModel<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }

        /// <summary>
        /// 当前登录的访问令牌（未登录为空）
        /// </summary>
        public static string GetToken()
        {
            // Returns an empty string when there is no container, no login or no token, so callers
            // never get null.
            return Constant.LoginParam?.Token ?? string.Empty;
        }
    }
}
