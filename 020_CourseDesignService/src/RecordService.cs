/*
 * Persists transfer records on disk, one folder per record id under the directory the record path
 * service supplies. Each folder holds the record as fileInfo.json, the planned upload list as
 * fileList.json and uploadCompleted.txt, which gets one JSON line per finished file. It also holds
 * a TempFile folder for extraction. AddRecord creates the folder that the other writers expect to
 * exist. GetRecordInfo and GetRecordInfos read these files back and attach the two file lists only
 * to upload records, while RemoveRecord deletes the folder and then any parent folders it leaves
 * empty.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CourseDesign.Common.Json;
using CourseDesign.IService;
using CourseDesign.Model;
using CourseDesign.Model.Transfer;
using Log.Common;
using Newtonsoft.Json;
using CourseDesign.Common;

namespace CourseDesign.Service
{
    public class RecordService : IRecordService
    {
        private readonly ILog _log;
        private readonly IRecordPathService _recordPathService;

        public RecordService(IRecordPathService recordPathService, ILog  log)
        {
            _log = log;
            _recordPathService = recordPathService;
        }

        /// <summary>
        /// 获取解压的临时目录
        /// </summary>
        public string GetDecodeTempDir(string id)
        {
            //获取解压
            return Path.Combine(GetConfigUploadDir(id), "TempFile");
        }
        /// <summary>
        /// 获取配置文件路径
        /// </summary>
        private string GetConfigFilePath(string id)
        {
            return Path.Combine(GetConfigUploadDir(id), "fileInfo.json");
        }

        /// <summary>
        /// 获取文件列表的配置路径
        /// </summary>
        private string GetConfigFileListPath(string id)
        {
            return Path.Combine(GetConfigUploadDir(id), "fileList.json");
        }

        /// <summary>
        /// 获取完成文件的配置路径
        /// </summary>
        private string GetConfigUploadPath(string id)
        {
            return Path.Combine(GetConfigUploadDir(id), "uploadCompleted.txt");
        }

        /// <summary>
        /// 获取文件上传配置存储的目录
        /// </summary>
        private string GetConfigUploadDir(string id)
        {
            // Every per-record path is built from here, so the record id becomes a folder name
            // directly under the configured root.
            return Path.Combine(GetConfigUploadDir(), id);
        }

        /// <summary>
        /// 获取文件上传配置存储的目录
        /// </summary>
        private string GetConfigUploadDir()
        {
            return _recordPathService.GetConfigDir();
        }

        public TransferRecordInfo AddRecord(TransferType type, TransferSource source, string key, string filePath, TransferFileInfo fileInfo)
        {
            var configFilePath = GetConfigFilePath(fileInfo.GetId());
            // Creates the per-record folder that SaveUploadFiles, FileUploadComplete and the temp
            // directory depend on; the id comes from the file info, so a repeated id writes to the
            // same fileInfo.json path.
            Directory.CreateDirectory(Path.GetDirectoryName(configFilePath));
            var recordInfo = new TransferRecordInfo
            {
                FilePath = filePath,
                FileInfo = fileInfo,
                Type = type,
                Source = source,
                Key = key,
                CreateTimestamp = DateTimeExtensions.GetNowTimestamp()
            };
            recordInfo.JsonToFile(configFilePath);
            return recordInfo;
        }


        private TransferRecordInfo GetRecord(string id)
        {
            var configFilePath = GetConfigFilePath(id);
            if (!File.Exists(configFilePath))
            {
                // A folder without fileInfo.json yields null, which GetRecordInfo passes on and
                // GetRecordInfos uses to skip that folder.
                return null;
            }
            return configFilePath.JsonFromFile<TransferRecordInfo>();
        }

        /// <summary>
        /// 移除掉整个文件夹上传
        /// </summary>
        public void RemoveRecord(string id)
        {
            try
            {
                var dir = GetConfigUploadDir(id);
                if (!Directory.Exists(dir))
                {
                    return;
                }
                // The recursive delete removes the record file, both lists and any extracted temp
                // files together.
                Directory.Delete(dir, true);
                // Walks upward deleting each ancestor that exists and is empty, stopping at the
                // first one that is missing or still holds files or folders; the configured root
                // is an ancestor, so it is deleted as well once it becomes empty.
                var parentDirInfo = new DirectoryInfo(dir).Parent;
                while (parentDirInfo != null)
                {
                    if (!parentDirInfo.Exists)
                    {
                        return;
                    }
                    if (parentDirInfo.GetDirectories().Any() || parentDirInfo.GetFiles().Any())
                    {
                        return;
                    }
                    parentDirInfo.Delete();
                    parentDirInfo = parentDirInfo.Parent;
                }
            }
            catch (Exception ex)
            {
                // Any IO failure is logged and swallowed, so callers never get an exception from
                // removal.
                _log.Error("清除记录上传临时信息时失败", ex);
            }
        }


        public void SaveUploadFiles(TransferRecordInfo recordInfo)
        {
            var configFileListPath = GetConfigFileListPath(recordInfo.GetId());
            // Writes the whole planned list to fileList.json each time; GetUploadFiles reads it
            // back.
            recordInfo.OssUploadFileInfos.JsonToFile(configFileListPath);
        }

        private IEnumerable<OssUploadFileInfo> GetUploadFiles(string id)
        {
            var path = GetConfigFileListPath(id);
            // A missing list yields an empty sequence rather than null.
            return File.Exists(path) ? path.JsonFromFile<IEnumerable<OssUploadFileInfo>>() : new OssUploadFileInfo[0];
        }

        public void FileUploadComplete(string id, OssUploadFileInfo fileInfo)
        {
            // Append mode lets each completed file add one line without rewriting earlier ones;
            // the file is created on first use, but its folder must already exist.
            using (var stream = new StreamWriter(GetConfigUploadPath(id), true, System.Text.Encoding.UTF8))
            {
                stream.WriteLine(fileInfo.JsonToString());
                stream.Flush();
            }
        }

        private IEnumerable<OssUploadFileInfo> GetFileUploadComplete(string id)
        {
            var path = GetConfigUploadPath(id);
            if (!File.Exists(path))
            {
                yield break;
            }
            // Reading is lazy, so the file is opened only when the result is enumerated; one JSON
            // object is parsed per line, and reading stops at the first empty line or at end of
            // file, where ReadLine returns null.
            using (var stream = new StreamReader(path, System.Text.Encoding.UTF8))
            {
                while (true)
                {
                    var str = stream.ReadLine();
                    if (string.IsNullOrEmpty(str))
                    {
                        break;
                    }
                    yield return str.JsonFromString<OssUploadFileInfo>();
                }
            }
        }
        /// <summary>
        /// 获取所有记录
        /// </summary>
        public IEnumerable<TransferRecordInfo> GetRecordInfos()
        {
            var dir = GetConfigUploadDir();
            if (!Directory.Exists(dir))
            {
                yield break;
            }
            // Each subdirectory name is taken as a record id; the method is an iterator, so
            // folders are listed only when the caller starts enumerating.
            var dirs = Directory.GetDirectories(dir);
            foreach (var path in dirs)
            {
                var key = new DirectoryInfo(path).Name;
                var recordInfo = GetRecordInfo(key);
                if (recordInfo == null)
                {
                    continue;
                }
                yield return recordInfo;
            }
        }

        public TransferRecordInfo GetRecordInfo(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                return null;
            }
            if (!Directory.Exists(GetConfigUploadDir(id)))
            {
                return null;
            }
            var record = GetRecord(id);
            if (record == null)
            {
                return null;
            }
            // Only upload records get their completed and planned file lists attached; other
            // records return just what fileInfo.json holds.
            if (record.Type == TransferType.Upload)
            {
                record.Uploads = GetFileUploadComplete(id).ToList();
                record.OssUploadFileInfos = GetUploadFiles(id).ToList();
            }
            return record;
        }
    }
}
