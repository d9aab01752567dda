/*
 * Hashing and decryption helpers: MD5 of a UTF-8 string or of a file's contents as uppercase hex,
 * HMAC-SHA1 of a string as Base64, and AES-128 CBC decryption of a Base64 string with a fixed key
 * and IV. The methods share no state, and each one builds its own algorithm object per call.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.IO;
using System.Security.Cryptography;

namespace SolreVia.Common
{
    public static class EncryptHelper
    {

        /// <summary>
        /// MD5加密
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static string Md5Encode(string id)
        {
            MD5 md5 = MD5.Create();
            byte[] source = Encoding.UTF8.GetBytes(id); //将字符编码为一个字节序列
            byte[] md5Data = md5.ComputeHash(source);//计算data字节数组的哈希值
            StringBuilder str = new StringBuilder();
            // Each byte of the 16-byte hash becomes two uppercase hex digits, so the result is
            // always 32 characters; for example, a byte of 10 gives "0A".
            foreach (var item in md5Data)
            {
                str.Append(item.ToString("X2"));
            }

            return str.ToString();
        }

        /// <summary>
        /// HMACSHA1加密  key密钥
        /// </summary>
        /// <returns></returns>
        public static string HmacSHA1(string str, string secret)
        {
            HMACSHA1 sha1Data = new HMACSHA1();
            // Setting Key replaces the random key made by the parameterless constructor. The
            // 20-byte MAC encodes to a 28-character Base64 string.
            sha1Data.Key = Encoding.UTF8.GetBytes(secret);
            byte[] source = Encoding.UTF8.GetBytes(str);
            byte[] encoding = sha1Data.ComputeHash(source);
            return Convert.ToBase64String(encoding);
        }

        /// <summary>
        /// 自带的MD5计算
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static string GetMD5ByMD5CryptoService(string path)
        {
            if (!File.Exists(path))
            {
                throw new ArgumentException($"<{path}>, 不存在");
            }

            using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                MD5CryptoServiceProvider md5Service = new MD5CryptoServiceProvider();

                //不需要循环计算hash，已经从流中读取数据进行hash了

                string md5 = BitConverter.ToString(md5Service.ComputeHash(fs)).Replace("-", "");
                md5Service.Clear();

                return md5;
            }
        }

        public static string DecodeAES(string text)
        {
            RijndaelManaged rijndaelCipher = new RijndaelManaged();
            rijndaelCipher.Mode = CipherMode.CBC;
            rijndaelCipher.Padding = PaddingMode.Zeros;
            rijndaelCipher.KeySize = 128;
            rijndaelCipher.BlockSize = 128;
            byte[] encryptedData = Convert.FromBase64String(text);
            var pwdBytes = Encoding.UTF8.GetBytes("YOUR_AES_KEY_16B");
            // The key is fitted to 16 bytes: a longer UTF-8 key is cut to 16 bytes, and a shorter
            // one is padded with zeros.
            byte[] keyBytes = new byte[16];
            int len = pwdBytes.Length;
            if (len > keyBytes.Length)
            {
                len = keyBytes.Length;
            }
            Array.Copy(pwdBytes, keyBytes, len);
            rijndaelCipher.Key = keyBytes;
            rijndaelCipher.IV = Encoding.UTF8.GetBytes("YOUR_AES_IV_16BY");
            ICryptoTransform transform = rijndaelCipher.CreateDecryptor();
            // The ciphertext must be a whole number of 16-byte blocks. With PaddingMode.Zeros the
            // decryptor does not strip the trailing zero bytes, so padding can remain as '\0'
            // characters in the returned string.
            byte[] plainText = transform.TransformFinalBlock(encryptedData, 0, encryptedData.Length);
            return Encoding.UTF8.GetString(plainText);
        }
    }
}
