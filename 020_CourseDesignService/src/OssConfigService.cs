/*
 * Builds OSS connection settings for an upload by choosing the input or output bucket from the
 * file type, and names OSS objects by extension category. Credentials and endpoint come from the
 * configuration cached in IFileUploadRequestService.
 */
using CourseDesign.IService;
using CourseDesign.Model.Transfer;
using System.Threading.Tasks;
using System.IO;

namespace CourseDesign.Service
{
    public class OssConfigService : IOssConfigService
    {
        private IFileUploadRequestService _signService;
        private readonly IFileExtensionService _fileService;

        public OssConfigService(IFileUploadRequestService signService, IFileExtensionService fileService)
        {
            _signService = signService;
            _fileService = fileService;
        }

        public async ValueTask<OssConfigInfo> CreateUploadOssConfigInfo(string ossFileName, OssFileType fileType)
        {
            bool isInput;
            switch (fileType)
            {
                // M3u8, M3u8Ts and CoverImg files go to the output bucket; every other type goes
                // to the input bucket.
                case OssFileType.M3u8:
                case OssFileType.M3u8Ts:
                case OssFileType.CoverImg:
                    isInput = false;
                    break;
                default:
                    isInput = true;
                    break;
            }

            return await CreateDefault(isInput);
        }

        public string GetOssObjectName(string ossFileName)
        {
            var extension = Path.GetExtension(ossFileName);
            // Example: "a.pdf" gives "pdf/a.pdf"; a name with no extension gets an empty extension
            // and lands under "other/".
            return $"{_fileService.GetExtensionsName(extension)}/{ossFileName}";
        }

        private async ValueTask<OssConfigInfo> CreateDefault(bool isInput)
        {
            var info = await _signService.GetOssConfigInfo();
            // With no configuration available, callers receive null rather than partial settings.
            if (info == null)
                return null;
            // A new object is returned so the bucket choice does not alter the shared cached
            // configuration.
            return new OssConfigInfo
            {
                AccessKeyId = info.AccessKeyId,
                AccessKeySecret = info.AccessKeySecret,
                BucketName = isInput ? info.InputBucketName : info.OutputBucketName,
                Endpoint = info.Endpoint,
            };
        }
    }
}
