/*
 * Handles downloads: it checks that a source path is given, removes any existing local file,
 * creates a record through the transfer service and starts the shared transfer pipeline, reporting
 * errors and the start through notifications. ReTransfer restarts a finished download and first
 * deletes a cancelled partial file whose size does not match the expected one.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using CourseDesign.Common;
using CourseDesign.Model.Transfer;
using CourseDesign.Service.Extensions;
using Log.Common;

namespace CourseDesign.Service.Transfer
{
    /// <summary>
    /// 下载实体类
    /// </summary>
    public class DownloadTransfer : AbstractTransfer
    {
        public DownloadTransfer(ILog log) : base(log)
        {
        }

        public override TransferType Type => TransferType.Download;

        /// <summary>
        /// 启动下载操作，将会输出下载的地址
        /// </summary>
        public override async Task Start(TransferSource source, string key, TransferFileInfo fileInfo, string filePath, Func<Task<bool>> startCheck, Action startError)
        {
            var notifyInfo = fileInfo.ConvertNotifyFileInfo();
            notifyInfo.Type = TransferType.Download;
            // A null file info or an empty FilePath ends here with an error notification, and no
            // record is created.
            if (string.IsNullOrEmpty(fileInfo?.FilePath))
            {
                //路径为空则进行通知
                notifyInfo.Status = TransferStatus.Error;
                notifyInfo.Msg = "文件下载链接为空，下载失败";
                OnNotify(source, key, notifyInfo);
                return;
            }
            //下载操作
            if (!DeleteFile(filePath))
            {
                // If the old file at the target path cannot be removed, the error is reported and
                // nothing starts.
                notifyInfo.Status = TransferStatus.Error;
                notifyInfo.Msg = "下载文件时删除原文件失败。";
                OnNotify(source, key, notifyInfo);
                return;
            }
            var recordInfo = await _transferService.CreateRecordInfo(source, key, fileInfo, filePath);
            // A second notification is sent once the record exists, now with Transfer status.
            notifyInfo = recordInfo.ConvertNotifyFileInfo(TransferStatus.Transfer);
            OnNotify(source, key, notifyInfo);
            //下载开启
            StartTransfer(recordInfo);
        }

        public override bool ReTransfer(string id)
        {

            // Only completed results can be restarted; an active or unknown id returns false.
            var resultInfo = GetCompleteResultInfo(id);
            if (resultInfo == null)
            {
                return false;
            }
            if (resultInfo.Result == TransferResult.Cancel)
            {
                //在取消时可能文件需要进行删除操作。删除操作是无法撤回的 所以需要进行下载时进行判断
                var filePath = resultInfo.RecordInfo.FilePath;
                if (File.Exists(filePath))
                {
                    var fileInfo = new FileInfo(filePath);
                    // A size mismatch marks a partial file: 400 bytes on disk against an expected
                    // 1000 is deleted before restarting, while a 1000-byte file is kept.
                    if (fileInfo.Length != resultInfo.RecordInfo.FileInfo.FileSize)
                    {
                        //需要进行删除和下载
                        if (!DeleteFile(filePath))
                        {
                            return false;
                        }
                    }
                }
            }
            // StartTransfer drops this completed entry and adds the same record again as active.
            StartTransfer(resultInfo.RecordInfo);
            return true;
        }

        /// <summary>
        /// 删除文件
        /// </summary>
        private bool DeleteFile(string filePath)
        {
            // A missing file counts as success, so callers can delete without checking first.
            if (!File.Exists(filePath))
            {
                return true;
            }

            try
            {
                File.Delete(filePath);
                return true;
            }
            catch (Exception ex)
            {
                // Failures are logged and reported as false instead of thrown.
                _log.Error(ex);
                return false;
            }
        }


    }
}
