/*
 * Helpers that turn business and record data into upload request and notification objects, and
 * track which OSS uploads are done. Lists of uploads are split into parts still needed and parts
 * already on the server, and their sizes are summed for progress. After an upload finishes,
 * UploadSuccess stores the resulting OSS path on the TransferFileInfo field that fits its file
 * type.
 */
using System;
using CourseDesign.Common.Json;
using CourseDesign.Model;
using CourseDesign.Model.Transfer;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace CourseDesign.Service.Extensions
{
    internal static class TransferExtensions
    {
        public static string GetKey(this LoginInfo loginInfo)
        {
            // Falls back to the literal "test" when Key is null or empty.
            return !string.IsNullOrEmpty(loginInfo.Key) ? loginInfo.Key : "test";
        }

        public static bool IsUpload(this TransferFileInfo info)
        {
            // A null info counts as not uploaded because of the null-conditional access.
            return !string.IsNullOrEmpty(info?.FilePath);
        }

        public static async Task UploadSuccess(this OssUploadFileInfo upload, TransferFileInfo fileInfo, Func<Task<decimal>> getDuration)
        {
            // Only M3u8 awaits getDuration; M3u8Ts and any unlisted type leave fileInfo unchanged.
            switch (upload.OssFileType)
            {
                case OssFileType.Resource:
                    fileInfo.FilePath = upload.OssFilePath;
                    fileInfo.OssObjectName = upload.OssObjectName;
                    break;
                case OssFileType.M3u8:
                    fileInfo.ConvertFilePath = upload.OssFilePath;
                    fileInfo.Duration = await getDuration.Invoke();
                    break;
                case OssFileType.AudioCover:
                    fileInfo.ConvertFilePath = upload.OssFilePath;
                    break;
                case OssFileType.CoverImg:
                    fileInfo.CoverImagePath = upload.OssFilePath;
                    break;
                case OssFileType.M3u8Ts:
                    break;
            }
        }

        public static TransferFileInfo CreateRequestGetParam(this BusinessInfo businessInfo, string filePath, string md5)
        {
            var fileInfo = (TransferFileInfo)businessInfo.ConvertNotifyFileInfo();
            fileInfo.FileMD5 = md5;
            fileInfo.FileName = Path.GetFileName(filePath);
            // FileInfo.Length throws FileNotFoundException if filePath does not exist on disk.
            fileInfo.FileSize = new FileInfo(filePath).Length;

            return fileInfo;
        }

        public static NotifyFileInfo ConvertNotifyFileInfo(this BusinessInfo businessInfo)
        {
            // A null businessInfo yields a NotifyFileInfo with all four fields null.
            return new NotifyFileInfo()
            {
                Id = businessInfo?.GetId(),
                FileBusinessCode = businessInfo?.FileBusinessCode,
                Business = businessInfo?.Business,
                UserIdentity = businessInfo?.UserIdentity
            };
        }


        public static long CalcTotalSize(this IEnumerable<OssUploadFileInfo> uploads)
        {
            // An empty sequence gives 0; Enumerable.Sum over long throws OverflowException rather
            // than wrapping.
            return uploads.Sum(upload => upload.FileSize);
        }


        /// <summary>
        /// Marks each OssUploadFileInfos entry as uploaded when an equal entry exists in Uploads,
        /// by the type's default equality, and copies that entry's OSS path. Example: files of 10,
        /// 20 and 30 bytes with only the 20-byte one in Uploads give TransferSize 20 and TotalSize
        /// 60; null or empty Uploads marks every file not uploaded.
        /// </summary>
        public static void CalcUploadSize(this TransferResultInfo resultInfo)
        {
            var uploadHasIds = new HashSet<OssUploadFileInfo>();
            bool hasUploads = false;
            var recordInfo = resultInfo.RecordInfo;

            if (recordInfo.Uploads?.Any() == true)
            {
                hasUploads = true;
                foreach (var hasId in recordInfo.Uploads)
                {
                    uploadHasIds.Add(hasId);
                }
            }

            long uploadTotalSize = 0;
            long transferSize = 0;
            foreach (var uploadFile in recordInfo.OssUploadFileInfos)
            {
                uploadTotalSize += uploadFile.FileSize;
                if (hasUploads && uploadHasIds.TryGetValue(uploadFile, out var hasUploadFile))
                {
                    transferSize += uploadFile.FileSize;
                    uploadFile.IsUpload = true;
                    uploadFile.OssFilePath = hasUploadFile.OssFilePath;
                }
                else
                {
                    uploadFile.IsUpload = false;
                }
            }
            resultInfo.TransferSize = transferSize;
            resultInfo.TotalSize = uploadTotalSize;
        }

        /// <summary>
        /// Entries whose Id is in hasUploadIds go to hasUploadFiles, the rest are returned.
        /// HashSet.Add returns false for a seen Id, so a repeated Id in fileInfos also goes to
        /// hasUploadFiles after its first occurrence: Ids A, B, A with hasUploadIds {B} return [A]
        /// and output [B, A].
        /// </summary>
        public static IList<OssUploadFileInfo> GetNeedUploadFileInfos(this IEnumerable<OssUploadFileInfo> fileInfos, IList<string> hasUploadIds, out IList<OssUploadFileInfo> hasUploadFiles)
        {
            hasUploadFiles = new List<OssUploadFileInfo>(fileInfos.Count());
            var needUploadFiles = new List<OssUploadFileInfo>(fileInfos.Count());

            var hasIds = new HashSet<string>();

            foreach (var hasId in hasUploadIds)
            {
                hasIds.Add(hasId);
            }

            foreach (var fileInfo in fileInfos)
            {
                if (hasIds.Add(fileInfo.Id))
                {
                    needUploadFiles.Add(fileInfo);
                }
                else
                {
                    hasUploadFiles.Add(fileInfo);
                }
            }

            hasIds.Clear();
            return needUploadFiles;
        }
        public static NotifyFileInfo ConvertNotifyFileInfo(this TransferRecordInfo recordInfo, TransferStatus status)
        {
            // Passing FileInfo through JsonToString and JsonFromString produces a separate
            // NotifyFileInfo, whose type, status and timestamp are then overwritten.
            var notifyFileInfo = recordInfo.FileInfo.JsonToString().JsonFromString<NotifyFileInfo>();
            notifyFileInfo.Type = recordInfo.Type;
            notifyFileInfo.Status = status;
            notifyFileInfo.CreateTimestamp = recordInfo.CreateTimestamp;
            if (notifyFileInfo.Status == TransferStatus.Success)
                notifyFileInfo.Progress = 100;
            return notifyFileInfo;
        }

        /// <summary>
        /// Info and Progress return a null status, meaning no status change; null and any unlisted
        /// result fall through to Error with no message.
        /// </summary>
        public static (TransferStatus? status, string message) ConvertUploadType(this TransferResult? result)
        {
            if (result == TransferResult.Success)
            {
                return (TransferStatus.Success, null);
            }
            if (result == TransferResult.Error)
            {
                return (TransferStatus.Error, default);
            }
            if (result == TransferResult.Info || result == TransferResult.Progress)
            {
                return (null, null);
            }
            if (result == TransferResult.FileNotFound)
            {
                return (TransferStatus.Error, "文件不存在");
            }

            return (TransferStatus.Error, null);
        }

        public static NotifyFileInfo GetNotifyInfoByProgress(this TransferResultInfo resultInfo)
        {
            // Built once with Uploading status and cached, so later calls return the same instance
            // without refreshing its status.
            if (resultInfo.NotifyFileInfo == null)
                resultInfo.NotifyFileInfo = resultInfo.RecordInfo.ConvertNotifyFileInfo(TransferStatus.Uploading);
            return resultInfo.NotifyFileInfo;
        }
    }
}
