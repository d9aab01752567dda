/*
 * Reads and writes the updater's version settings in UpdateConfig.ini beside the executable, and
 * builds the server URLs from an UpdateConfigInfo. Reads go through IniHelper directly. The
 * version write is sent through the UnzipClient helper process to the same file, section and key
 * that GetConfigInfo reads back.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using UnzipModel;
using JaldeLia.Update.Model;
using JaldeLia.Update.Unzip;

namespace JaldeLia.Update.Common
{
    internal static class UpdateConfigHelper
    {
        private const string SectionStr = "PreUpdateInfo";
        private const string ShowVersionStr = "ShowVersion";
        private const string ProdectCodeStr = "ProductCode";
        private const string ReleaseStr = "Release";

        private static string _configPath;

        static UpdateConfigHelper()
        {
            _configPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UpdateConfig.ini");
        }

        public static UpdateConfigInfo GetConfigInfo()
        {
            UpdateConfigInfo updateVersionInfo = new UpdateConfigInfo();
            var analy = new IniHelper(_configPath);
            updateVersionInfo.ShowVersion = analy.IniReadValue(SectionStr, ShowVersionStr);
            updateVersionInfo.ProductCode = analy.IniReadValue(SectionStr, ProdectCodeStr);
            // A missing or unparseable value leaves release false.
            bool.TryParse(analy.IniReadValue(SectionStr, ReleaseStr), out var release);
            updateVersionInfo.Release = release;
            return updateVersionInfo;
        }

        public static string GetUpdateInfoUrl(this UpdateConfigInfo updateConfigInfo)
        {
            // Values are inserted as they are, and Release appears as True or False in the query.
            return updateConfigInfo.CenterAddress
              + $"/center/openservices/productversion/findProVersionCode?productCode={updateConfigInfo.ProductCode}&proVersionCode={updateConfigInfo.ShowVersion}&release={updateConfigInfo.Release}";
        }

        public static string GetDownloadFileUrl(this UpdateConfigInfo configInfo, string fileId)
        {
            // A case-insensitive http prefix also matches https, so full URLs pass through
            // unchanged. Any other value is treated as a file id on the download server.
            if (fileId.StartsWith("http", StringComparison.OrdinalIgnoreCase))
            {
                return fileId;
            }
            return configInfo.DownloadAddress + $"/center/file/download.htm?fastDFSId=" + fileId;
        }

        public static async Task<(bool isSuccess, string errorMsg)> ChangeVersion(this UnzipClient unzipClient, string version)
        {
            UnZipReceiveInfo receiveInfo = await unzipClient.ChangeVersionInfo(new ChangeVersionInfo()
            {
                ConfigPath = _configPath,
                Section = SectionStr,
                Key = ShowVersionStr,
                Value = version
            });

            // Only the success flag and the message are handed back to the caller.
            return (receiveInfo.IsSuccess, receiveInfo.ErrorMsg);
        }
    }
}
