/*
 * Wraps the web service calls for file uploads: requesting upload info, saving it after upload,
 * and fetching OSS configuration. The configuration arrives as an AES-encoded JSON string and is
 * decoded once, then cached for the lifetime of the instance.
 */
using CourseDesign.IService;
using CourseDesign.Model.Transfer;
using CourseDesign.Model.JsonBase;
using System.Threading.Tasks;
using CourseDesign.Common;
using CourseDesign.Common.Json;
using Log.Common;
using ServiceWeb;

namespace CourseDesign.Service
{
    public class FileRequestService : IFileUploadRequestService
    {
        private AbstractServiceBase _service;
        private ILog _log;

        public FileRequestService(AbstractServiceBase service, ILog log)
        {
            _service = service;
            _log = log;
        }

        public async Task<TransferFileInfo> GetUploadFileInfo(TransferFileInfo info)
        {
            // Sends a POST to "file" with the serialized info and returns the upload info from the
            // response's Result.
            var result =
                await _service.PostJsonWebService<Json_ResponseResultBase<TransferFileInfo>>("file", info.JsonToString());
            return result.Result;
        }

        public async Task<TransferFileInfo> SaveUploadFileInfo(TransferFileInfo info)
        {
            // Uses the same route with PUT; OssUploadService calls this to store the file info
            // once all parts are uploaded.
            var result = await _service.PutJsonWebService<Json_ResponseResultBase<TransferFileInfo>>("file", info.JsonToString());
            return result.Result;
        }

        private OssConfigInfo _configInfo;
        public async ValueTask<OssConfigInfo> GetOssConfigInfo()
        {
            // A null result is not cached, so after a failure the next call asks the server again.
            return _configInfo ?? (_configInfo = await GetOssConfigInfoForService());
        }

        private async Task<OssConfigInfo> GetOssConfigInfoForService()
        {
            try
            {
                var resultString = await _service.GetWebService<Json_ResponseResultString>("file/config");
                // An empty payload or any exception yields null, which callers treat as no
                // configuration.
                if (string.IsNullOrEmpty(resultString.Result))
                    return null;
                return EncryptHelper.DecodeAES(resultString.Result).JsonFromString<OssConfigInfo>();
            }
            catch (System.Exception e)
            {
                _log.Error(e);
                return null;
            }
        }
    }
}
