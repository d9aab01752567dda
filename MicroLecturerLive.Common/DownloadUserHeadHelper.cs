/*
 * Maps a head-image URL to a cache file under HeadDir, starting a download when the file is
 * missing. The first call for a URL returns the URL itself; later calls, once the download has
 * finished, return the local path.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Common.ServiceWeb;

namespace MicroLecturerLive.Common
{
    /// <summary>
    /// 用户头像缓存在 UserHead 目录，文件名为地址的 md5
    /// </summary>
    public class DownloadUserHeadHelper
    {
        public static string HeadDir { get; set; } = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UserHead");

        /// <summary>
        /// 本地头像路径；还没有时开始下载并返回原地址
        /// </summary>
        public static string GetUserHeadPath(string url)
        {
            if (string.IsNullOrEmpty(url))
                return url;
            using (var md5 = MD5.Create())
            {
                // The name is the MD5 of the UTF-8 URL as 32 uppercase hex digits with the dashes
                // removed, plus the extension of the URL path. A path ending in ".png" gives "<32
                // hex>.png", and a query string never changes the extension.
                var name = BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(url))).Replace("-", "") + Path.GetExtension(new Uri(url).AbsolutePath);
                var path = Path.Combine(HeadDir, name);
                if (File.Exists(path))
                    return path;
                // The download task is discarded, not awaited, so this call still answers with the
                // remote URL.
                _ = WebRequestHelper.DownloadFile(url, path);
                return url;
            }
        }
    }
}
