/*
 * Implements IConfigService: it assembles the runtime settings and keeps a small ini record,
 * downloadFile.ini, of the last downloaded update package. The record and a Download folder live
 * under the roaming application data folder. CreateDownloadFileInfo picks a fresh zip path, and
 * SaveDownloadFileInfo records a package. GetDownloadFileInfo checks whether the record still
 * matches the server's latest package and whether its file still exists.
 */
using System;
using System.Configuration;
using System.IO;
using System.Threading.Tasks;
using JaldeLia.Update.Common;
using JaldeLia.Update.Model;
using Log.Common;
using JaldeLia.Update.Service.IService;
using JaldeLia.Update.Unzip;
using UnzipModel;

namespace JaldeLia.Update.Service
{
    public class ConfigService : IConfigService
    {
        private readonly ILog _log;
        private readonly UnzipClient _unzipClient;
        private const string _section = "Config";
        private const string _versionKey = "Version";
        private const string _filePathKey = "FilePath";
        private const string _fileIdKey = "FileId";

        public ConfigService(ILog log, UnzipClient unzipClient)
        {
            _log = log;
            _unzipClient = unzipClient;
        }

        /// <summary>
        /// Starts from the ini values and overlays the app.config settings. Missing app settings
        /// stay null, and missing program lists become empty arrays.
        /// </summary>
        public UpdateConfigInfo Get()
        {
            var result = UpdateConfigHelper.GetConfigInfo();
            result.CenterAddress = ConfigurationManager.AppSettings["centerAddress"];
            result.DownloadAddress = ConfigurationManager.AppSettings["downloadAddress"];
            result.ClosePrograms = GetArray("closePrograms");
            result.StartPrograms = GetArray("startupPrograms");
            result.TordenexWebsite = ConfigurationManager.AppSettings["tordenexWebsite"];
            result.ErrorLogUploadAddress = ConfigurationManager.AppSettings["errorLogUplaodAddress"];
            return result;
        }

        /// <summary>
        /// Delegates to the UpdateConfigHelper extension, which routes the ini write through the
        /// helper process.
        /// </summary>
        public Task<(bool isSuccess, string errorMsg)> ChangeVersion(string newVersion)
        {
            return _unzipClient.ChangeVersion(newVersion);
        }

        private string[] GetArray(string name)
        {
            string configStr = ConfigurationManager.AppSettings[name];
            if (!string.IsNullOrWhiteSpace(configStr))
            {
                // Splits on commas without trimming, so "a.exe, b.exe" gives "a.exe" and " b.exe"
                // with the leading space.
                return configStr.Split(',');
            }
            return new string[0];
        }

        private string GetConfigPath()
        {
            return Path.Combine(GetConfigDir(), "downloadFile.ini");
        }

        /// <summary>
        /// 获取下载文件信息
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public DownloadFileInfo GetDownloadFileInfo(UpdateFileInfo info)
        {
            // Every failed check returns this same object with IsDownload false and no other field
            // set.
            var configPath = GetConfigPath();
            var word = new DownloadFileInfo()
            {
                IsDownload = false
            };
            if (!File.Exists(configPath))
            {
                return word;
            }

            IniHelper ini = new IniHelper(configPath);
            var version = ini.IniReadValue(_section, _versionKey);
            // A different version means the server now offers a newer package, so the saved one is
            // not reused.
            if (version != info.NewesProVersionCode)
            {
                return word;
            }

            var fileId = ini.IniReadValue(_section, _fileIdKey);
            if (fileId != info.AttachmentId)
            {
                return word;
            }

            var filePath = ini.IniReadValue(_section, _filePathKey);
            // ClearDownloadDir may have removed the folder while leaving the ini record in place,
            // so the file itself is checked.
            if (!File.Exists(filePath))
            {
                return word;
            }

            // FileId is not copied onto the result; only FilePath and Version are.
            word.IsDownload = true;
            word.FilePath = filePath;
            word.Version = version;
            return word;
        }

        /// <summary>
        /// 保存文件下载状态
        /// </summary>
        public void SaveDownloadFileInfo(DownloadFileInfo info)
        {
            // Overwrites all three keys of the Config section, so only one package is ever
            // recorded.
            IniHelper ini = new IniHelper(GetConfigPath());
            ini.IniWriteValue(_section, _versionKey, info.Version);
            ini.IniWriteValue(_section, _fileIdKey, info.FileId);
            ini.IniWriteValue(_section, _filePathKey, info.FilePath);
        }

        /// <summary>
        /// 创建下载信息
        /// </summary>
        public DownloadFileInfo CreateDownloadFileInfo(UpdateFileInfo info)
        {
            DownloadFileInfo word = new DownloadFileInfo();
            word.Version = info.NewesProVersionCode;
            word.FileId = info.AttachmentId;
            string fileName;
            // Draws 32-hex-digit GUIDs until one does not collide with an existing zip in the
            // Download folder. The folder itself is not created here.
            do
            {
                fileName = Guid.NewGuid().ToString("N");
            } while (File.Exists(Path.Combine(GetDownloadDir(), fileName + ".zip")));
            word.FilePath = Path.Combine(GetDownloadDir(), fileName + ".zip");
            return word;
        }

        /// <summary>
        /// 清空下载目录
        /// </summary>
        public void ClearDownloadDir()
        {
            try
            {
                var downloadDir = GetDownloadDir();
                if (Directory.Exists(downloadDir))
                {
                    // Deletes the folder and everything under it. Failures such as a locked file
                    // are logged and swallowed.
                    Directory.Delete(downloadDir, true);
                }
            }
            catch (Exception ex)
            {
                _log.Error("清空下载目录失败", ex);
            }
        }

        private string GetDownloadDir()
        {
            return Path.Combine(GetConfigDir(), "Download");
        }

        private string GetConfigDir()
        {
            // The path is the per-user roaming application data folder followed by fixed subfolder
            // names.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ElleTia", "MicroLecturer", "Update");
        }
    }
}
