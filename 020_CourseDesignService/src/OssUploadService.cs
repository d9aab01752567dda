/*
 * Uploads a local file to OSS as a list of parts and records progress so that a stopped upload can
 * resume. CreateRecordInfo hashes the file and asks the server for upload info. StartTransfer
 * checks whether the server already has the file and whether it still exists and matches its MD5.
 * It then builds or reuses the part list and uploads pending parts one at a time, polling each
 * one. When every part succeeds, the file info is saved on the server and the local record is
 * removed.
 */
using CourseDesign.Common;
using CourseDesign.IService;
using CourseDesign.Model.Transfer;
using CourseDesign.Service.Extensions;
using CourseDesign.Service.FileUpload;
using Log.Common;
using System;
using System.IO;
using System.Threading.Tasks;

namespace CourseDesign.Service
{
    public class OssUploadService : ITransferService
    {
        private readonly IFileUploadRequestService _signService;
        private readonly ILog _log;
        private readonly FileUploadFactory _factory;
        private readonly IConfigService _configService;
        private readonly IRecordService _recordService;

        public OssUploadService(IFileUploadRequestService signService, FileUploadFactory factory, ILog log,
            IConfigService configService, IRecordService recordService)
        {
            _signService = signService;
            _log = log;
            _factory = factory;
            _configService = configService;
            _recordService = recordService;
        }

        private async Task<bool> GenerateUploadFileList(TransferRecordInfo recordInfo)
        {
            // A fresh hyphenated GUID names the objects in OSS, independent of the local file
            // name.
            var ossFileName = Guid.NewGuid().ToString("D");
            var (success, list) = await _factory.TryCreateUploads(recordInfo.GetId(), recordInfo.FilePath, ossFileName);
            if (!success)
                return false;
            recordInfo.OssUploadFileInfos = list;
            // Persisting the part list lets a later StartTransfer after Stop reuse it and skip
            // parts already marked as uploaded.
            _recordService.SaveUploadFiles(recordInfo);
            return true;
        }

        private async Task<decimal> GetFileDuration(string filePath)
        {
            return await FFmpegHelper.GetDuration(_configService.GetFFmpegPath(), filePath);
        }

        public bool IsUpload(TransferFileInfo fileInfo)
        {
            if (fileInfo == null)
                return false;
            return fileInfo.IsUpload();
        }

        public TransferType Type => TransferType.Upload;

        public void Cancel(TransferResultInfo resultInfo)
        {
            resultInfo.IsCancel = true;
            if (resultInfo.Result != null)
                Delete(resultInfo.RecordInfo);
        }

        public void Stop(TransferResultInfo resultInfo)
        {
            resultInfo.IsStop = true;
        }

        public async Task<TransferRecordInfo> CreateRecordInfo(TransferSource source, string key, TransferFileInfo fileInfo, string filePath)
        {
            try
            {
                // Hashes the whole file; any exception, such as a missing file, is logged and
                // yields null, as does an empty server reply.
                var md5 = await EncryptHelper.GetMD5ByMD5CryptoService(filePath);
                return await CreateUpload(source, key, fileInfo, filePath, md5);
            }
            catch (Exception e)
            {
                _log.Error(e);
                return null;
            }
        }

        public bool Delete(TransferRecordInfo info)
        {
            // Only the record is removed; the local source file stays, and the result is always
            // true.
            _recordService.RemoveRecord(info.GetId());
            return true;
        }

        private async Task<TransferRecordInfo> CreateUpload(TransferSource source, string key, BusinessInfo businessInfo, string filePath, string md5)
        {
            var requestInfo = businessInfo.CreateRequestGetParam(filePath, md5);
            var info = await _signService.GetUploadFileInfo(requestInfo);
            if (info == null)
                return null;
            return _recordService.AddRecord(TransferType.Upload, source, key, filePath, info);
        }

        public async Task StartTransfer(TransferResultInfo resultInfo)
        {
            // Clearing Result marks the transfer as running, so Cancel leaves deletion to this
            // method while it runs.
            resultInfo.Result = null;
            try
            {
                var recordInfo = resultInfo.RecordInfo;
                if (IsUpload(recordInfo.FileInfo))
                {
                    resultInfo.Result = TransferResult.Success;
                    Delete(recordInfo);
                    return;
                }
                if (!File.Exists(recordInfo.FilePath))
                {
                    resultInfo.Result = TransferResult.FileNotFound;
                    return;
                }

                // The MD5 is computed again because the file may have changed since the record was
                // created.
                var fileMd5 = await EncryptHelper.GetMD5ByMD5CryptoService(recordInfo.FilePath);
                if (fileMd5 != recordInfo.FileInfo.FileMD5)
                {
                    //文件被修改
                    recordInfo = await CreateUpload(recordInfo.GetTransferSource(), recordInfo.Key, recordInfo.FileInfo,
                        recordInfo.FilePath, fileMd5);
                    if (recordInfo == null)
                    {
                        resultInfo.Result = TransferResult.Error;
                        return;
                    }

                    // The replacement record has no part list yet, so UploadFile generates one for
                    // the new content.
                    resultInfo.RecordInfo = recordInfo;
                }

                // A cancel that arrived during hashing or the server request is honoured before
                // any part is uploaded.
                if (resultInfo.IsCancel)
                {
                    Delete(resultInfo.RecordInfo);
                    resultInfo.Result = TransferResult.Cancel;
                    return;
                }
                resultInfo.Result = await UploadFile(resultInfo);
            }
            catch (Exception e)
            {
                _log.Error(e);
                resultInfo.Result = TransferResult.Error;
            }
        }

        private async Task<TransferResult> UploadFile(TransferResultInfo resultInfo)
        {
            var recordInfo = resultInfo.RecordInfo;
            if (recordInfo.OssUploadFileInfos == null || recordInfo.OssUploadFileInfos.Count == 0)
            {
                var b = await GenerateUploadFileList(recordInfo);
                if (!b)
                    return TransferResult.Error;
            }

            // UploadOssFile uses the current TransferSize as the base for each part's progress, so
            // it has to be computed before the loop.
            resultInfo.CalcUploadSize();
            var result = await StartUploadOssFiles(resultInfo);
            return result;
        }

        private async Task<TransferResult> StartUploadOssFiles(TransferResultInfo resultInfo)
        {
            // Starts as Success so that a list whose parts are all uploaded already goes straight
            // to the completion step.
            TransferResult? result = TransferResult.Success;
            var recordInfo = resultInfo.RecordInfo;
            foreach (var fileInfo in recordInfo.OssUploadFileInfos)
            {
                if (!fileInfo.IsUpload)
                {
                    result = await UploadOssFile(fileInfo, resultInfo, () => { _recordService.SaveUploadFiles(recordInfo); });
                }

                // The first part that does not succeed ends the loop; later parts stay pending for
                // a resume.
                if (result != TransferResult.Success)
                    break;
                // Runs for every successful part, including ones uploaded in an earlier run; the
                // duration is passed as a delegate rather than computed here.
                await fileInfo.UploadSuccess(recordInfo.FileInfo,() => GetFileDuration(recordInfo.FilePath));
            }

            return await UploadCompletedHandle(result, recordInfo);
        }

        private async Task<TransferResult?> UploadOssFile(OssUploadFileInfo fileInfo, TransferResultInfo resultInfo, Action saveFileConfig)
        {
            var upload = await _factory.CreateUpload(fileInfo);
            if (upload == null)
                return TransferResult.Error;
            // Upload is started without awaiting; the loop below polls it every 100 ms.
            upload.Upload(saveFileConfig);
            var uploadSize = resultInfo.TransferSize;
            while (true)
            {
                await Task.Delay(100);
                // Cancel is checked before stop, the reverse of DownloadService, so with both
                // flags set the upload is cancelled.
                if (resultInfo.IsCancel)
                {
                    upload.CancelUpload();
                    return TransferResult.Cancel;
                }
                if (resultInfo.IsStop)
                {
                    upload.StopUpload();
                    return TransferResult.Stop;
                }
                var result = upload.GetUploadResult();
                if (result != null)
                {
                    if (result == TransferResult.Success)
                    {
                        fileInfo.OssFilePath = upload.OssFilePath;
                        _recordService.FileUploadComplete(resultInfo.GetId(), fileInfo);
                        // Progress is the base from earlier parts plus this part. With 5 MB before
                        // and 1 MB of a 3 MB part sent, TransferSize is 6 MB; on success it
                        // becomes 8 MB.
                        resultInfo.TransferSize = uploadSize + upload.FileSize;
                    }
                    return result;
                }

                resultInfo.TransferSize = uploadSize + upload.UploadSize;
            }
        }

        private async Task<TransferResult> UploadCompletedHandle(TransferResult? result, TransferRecordInfo recordInfo)
        {
            var fileInfo = recordInfo.FileInfo;
            if (result != null)
            {
                switch (result.Value)
                {
                    case TransferResult.Cancel:
                        Delete(recordInfo);
                        return TransferResult.Cancel;
                    case TransferResult.Stop:
                        return TransferResult.Stop;
                    case TransferResult.Success:
                        // A null reply from the server turns the whole upload into Error and keeps
                        // the record for a retry.
                        var b = await _signService.SaveUploadFileInfo(fileInfo);
                        if (b == null)
                            return TransferResult.Error;
                        Delete(recordInfo);
                        return TransferResult.Success;
                }
            }

            // Null and any other result end as Error with the record kept.
            return TransferResult.Error;
        }
    }
}
