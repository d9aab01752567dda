using System.Security.Cryptography;
using System.Text;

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
    }
}
