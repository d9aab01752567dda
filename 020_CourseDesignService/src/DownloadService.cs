/*
 * Downloads a remote file to a local path with resume support and tracks it through a transfer
 * record. StartTransfer continues from the size of any partial local file. It reports progress and
 * polls the stop and cancel flags through callbacks, then maps the outcome to a TransferResult.
 * Success and cancel remove the record, and cancel also deletes the local file; stop and error
 * keep both for a later retry.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using CourseDesign.IService;
using CourseDesign.Model.Transfer;
using Log.Common;
using ServiceWeb;

namespace CourseDesign.Service
{
    public class DownloadService : ITransferService
    {
        private readonly ILog _log;
        private readonly IRecordService _recordService;

        public DownloadService(ILog log, IRecordService recordService)
        {
            _log = log;
            _recordService = recordService;
        }

        public async Task StartTransfer(TransferResultInfo resultInfo)
        {
            long startPosition = 0;
            // The length of an existing partial file is the resume offset: 4 MB already on disk
            // resumes at byte 4194304.
            if (File.Exists(resultInfo.RecordInfo.FilePath))
                startPosition = new FileInfo(resultInfo.RecordInfo.FilePath).Length;
            resultInfo.TotalSize = resultInfo.RecordInfo.FileInfo.FileSize ?? 0;
            // An unknown size (null FileSize becomes 0) skips this shortcut, so a request is
            // always made in that case.
            if (resultInfo.TotalSize > 0 && startPosition >= resultInfo.TotalSize)
            {
                resultInfo.Result = TransferResult.Success;
                _recordService.RemoveRecord(resultInfo.GetId());
                return;
            }
            // The progress callback writes the transfer size, and the predicate lets the download
            // end early once stop or cancel is set.
            var result = await WebRequestHelper.DownloadFileAsync(resultInfo.RecordInfo.FileInfo.FilePath,
                resultInfo.RecordInfo.FilePath, startPosition, p => resultInfo.TransferSize = p,
                () => resultInfo.IsStop || resultInfo.IsCancel);
            // Stop is checked before cancel, so if both flags are set the partial file is kept.
            if (resultInfo.IsStop)
            {
                resultInfo.Result = TransferResult.Stop;
            }
            else if (resultInfo.IsCancel)
            {
                resultInfo.Result = TransferResult.Cancel;
                Delete(resultInfo.RecordInfo);
            }
            else
            {
                resultInfo.Result = result ? TransferResult.Success : TransferResult.Error;
                // On error the record stays so the transfer can be restarted.
                if (resultInfo.Result == TransferResult.Success)
                    _recordService.RemoveRecord(resultInfo.GetId());
            }
        }

        public TransferType Type => TransferType.Download;

        public void Cancel(TransferResultInfo resultInfo)
        {
            resultInfo.IsCancel = true;
            // While Result is still null, the running StartTransfer deletes in its cancel branch;
            // once a result exists, nothing else will act on the flag, so the record and file are
            // removed here.
            if (resultInfo.Result != null)
                Delete(resultInfo.RecordInfo);
        }

        public void Stop(TransferResultInfo resultInfo)
        {
            resultInfo.IsStop = true;
        }

        public Task<TransferRecordInfo> CreateRecordInfo(TransferSource source, string key, TransferFileInfo fileInfo,
            string filePath)
        {
            var info = _recordService.AddRecord(TransferType.Download, source, key, filePath, fileInfo);
            return Task.FromResult(info);
        }

        public bool Delete(TransferRecordInfo info)
        {
            _recordService.RemoveRecord(info.GetId());
            return DeleteFile(info.FilePath);
        }

        private bool DeleteFile(string filePath)
        {
            // A missing file counts as deleted.
            if (!File.Exists(filePath))
                return true;
            try
            {
                File.Delete(filePath);
                return true;
            }
            catch (Exception e)
            {
                _log.Error(e);
                return false;
            }
        }
    }
}
