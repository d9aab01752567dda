using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace CourseDesign.Common
{
    public static class EncryptHelper
    {
        /// <summary>
        /// MD5加密，大写十六进制
        /// </summary>
        public static string Md5Encode(string id)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] md5Data = md5.ComputeHash(Encoding.UTF8.GetBytes(id));
                StringBuilder str = new StringBuilder();
                foreach (var item in md5Data)
                {
                    str.Append(item.ToString("X2"));
                }
                return str.ToString();
            }
        }

        /// <summary>
        /// 文件的MD5，大写十六进制
        /// </summary>
        public static Task<string> GetMD5ByMD5CryptoService(string path)
        {
            return Task.Run(() =>
            {
                if (!File.Exists(path))
                {
                    throw new ArgumentException($"<{path}>, 不存在");
                }

                using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                using (var md5 = MD5.Create())
                {
                    return BitConverter.ToString(md5.ComputeHash(fs)).Replace("-", "");
                }
            });
        }

        /// <summary>
        /// AES-128-CBC 解密（零填充），密钥与向量同 009 的 EncryptHelper（此处为占位）
        /// </summary>
        public static string DecodeAES(string text)
        {
            using (var rijndaelCipher = new RijndaelManaged())
            {
                rijndaelCipher.Mode = CipherMode.CBC;
                rijndaelCipher.Padding = PaddingMode.Zeros;
                rijndaelCipher.KeySize = 128;
                rijndaelCipher.BlockSize = 128;
                byte[] encryptedData = Convert.FromBase64String(text);
                var pwdBytes = Encoding.UTF8.GetBytes("YOUR_AES_KEY_16B");
                byte[] keyBytes = new byte[16];
                Array.Copy(pwdBytes, keyBytes, Math.Min(pwdBytes.Length, keyBytes.Length));
                rijndaelCipher.Key = keyBytes;
                rijndaelCipher.IV = Encoding.UTF8.GetBytes("YOUR_AES_IV_16BY");
                ICryptoTransform transform = rijndaelCipher.CreateDecryptor();
                byte[] plainText = transform.TransformFinalBlock(encryptedData, 0, encryptedData.Length);
                return Encoding.UTF8.GetString(plainText).TrimEnd('\0');
            }
        }
    }
}
