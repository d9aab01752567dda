using System.Threading.Tasks;
using CourseDesign.Model;
using CourseDesign.Model.Transfer;

namespace CourseDesign.IService
{
    /// <summary>
    /// 文件接口（创建、完成上传，OSS配置）
    /// </summary>
    public interface IFileUploadRequestService
    {
        Task<TransferFileInfo> GetUploadFileInfo(TransferFileInfo info);

        Task<TransferFileInfo> SaveUploadFileInfo(TransferFileInfo info);

        ValueTask<OssConfigInfo> GetOssConfigInfo();
    }

    /// <summary>
    /// OSS的桶与对象名
    /// </summary>
    public interface IOssConfigService
    {
        ValueTask<OssConfigInfo> CreateUploadOssConfigInfo(string ossFileName, OssFileType fileType);

        string GetOssObjectName(string ossFileName);
    }

    /// <summary>
    /// 文件扩展名的分类与过滤
    /// </summary>
    public interface IFileExtensionService
    {
        string GetExtensionsName(string extensions);

        string GetFilter(params string[] formatList);
    }

    /// <summary>
    /// 课程目录导出、导入
    /// </summary>
    public interface ICourseCatalogTreeService
    {
        bool Export(CatalogTreeInfo info);

        bool Import(string fileName, out CatalogTreeInfo info);
    }
}
