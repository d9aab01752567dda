/*
 * Public static fields hold the object storage endpoint, access ID, key and bucket name; any code
 * can overwrite them at run time.
 */
namespace SolreVia.Common
{
    /// <summary>
    /// 云存储（OSS）的访问配置；密钥不随源码提供，由程序启动时填写
    /// </summary>
    public static class OSSConfigure
    {
        public static string Endpoint = "oss.example";
        public static string AccessID = string.Empty;
        public static string AccessKey = string.Empty;
        public static string BucketName = "clouddisk";
    }
}
