using System;
using System.Threading.Tasks;
using Common.Log;

namespace Common.ServiceWeb
{
    public static class WebRequestHelper
    {
        /// <summary>
        /// 下载文件（目录不存在时创建），downloadProgress收到已下载的字节数；失败返回false
        /// </summary>
        public static async Task<bool> DownloadFile(string url, string filePath, Action<long> downloadProgress = null)
        {
            try
            {
                return await global::ServiceWeb.WebRequestHelper.DownloadFileAsync(url, filePath, 0, downloadProgress).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                ComLogHelper.Error(ex);
                return false;
            }
        }
    }
}
