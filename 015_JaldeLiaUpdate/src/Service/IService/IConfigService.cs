using System.Threading.Tasks;
using JaldeLia.Update.Model;

namespace JaldeLia.Update.Service.IService
{
    public interface IConfigService
    {
        /// <summary>
        /// 获得配置文件
        /// </summary>
        UpdateConfigInfo Get();

        /// <summary>
        /// 修改应用程序的版本号
        /// </summary>
        Task<(bool isSuccess, string errorMsg)> ChangeVersion(string newVersion);

        /// <summary>
        /// 获得下载后的文件信息
        /// </summary>
        DownloadFileInfo GetDownloadFileInfo(UpdateFileInfo info);

        /// <summary>
        /// 保存下载的文件目录信息
        /// </summary>
        void SaveDownloadFileInfo(DownloadFileInfo info);

        /// <summary>
        /// 创建存储文件的信息名
        /// </summary>
        DownloadFileInfo CreateDownloadFileInfo(UpdateFileInfo info);

        /// <summary>
        /// 清理下载文件的目录
        /// </summary>
        void ClearDownloadDir();
    }
}
