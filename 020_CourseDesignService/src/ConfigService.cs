/*
 * Loads application settings from the appSettings section into an AppSettingInfo by matching each
 * property's Description attribute to a key, caches that object, and derives the ffmpeg executable
 * path from it. GetFFmpegPath prefers a configured ffmpeg directory with an architecture subfolder
 * and falls back to a directly configured path.
 */
using CourseDesign.Common;
using CourseDesign.IService;
using CourseDesign.Model.Config;
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;

namespace CourseDesign.Service
{
    public class ConfigService : IConfigService
    {
        private AppSettingInfo _info;

        public AppSettingInfo GetConfig()
        {
            // Built on the first call; later calls return the same instance.
            return _info ?? (_info = GetConfigLocal());
        }

        public string GetFFmpegPath()
        {
            var ffmpegDir = GetFFmpegDir();
            // Example: FfmpegDir "tools" in a 64-bit process gives
            // <BaseDirectory>\tools\x64\ffmpeg.exe; with no FfmpegDir, the FfmpegPath setting is
            // used as it stands.
            var filePath = ffmpegDir == null ? GetConfig().FfmpegPath : Path.Combine(ffmpegDir, "ffmpeg.exe");
            // A relative FfmpegPath is resolved against the current working directory here, while
            // FfmpegDir is resolved against the application base directory.
            filePath = Path.GetFullPath(filePath);
            return filePath;
        }

        private AppSettingInfo GetConfigLocal()
        {
            var config = ConfigurationManager.AppSettings;
            var keys = config.AllKeys;

            var info = new AppSettingInfo();
            //赋值
            foreach (var propertyInfo in info.GetType().GetProperties())
            {
                var attribute = propertyInfo.GetCustomAttribute<System.ComponentModel.DescriptionAttribute>();
                if (attribute == null)
                    continue;
                // Properties with no matching key keep their default value.
                if (!keys.Contains(attribute.Description))
                    continue;
                // Values arrive as strings; Convert.ChangeType throws if the text does not parse
                // as the property type.
                var value = Convert.ChangeType(config[attribute.Description], propertyInfo.PropertyType);
                propertyInfo.SetValue(info, value);
            }

            return info;
        }

        private string GetFFmpegDir()
        {
            var ffmpegDir = GetConfig().FfmpegDir;
            if (string.IsNullOrEmpty(ffmpegDir))
                return null;
            if (!Path.IsPathRooted(ffmpegDir))
                ffmpegDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ffmpegDir);
            return Path.Combine(ffmpegDir, Environment.Is64BitProcess ? "x64" : "x86");
        }
    }
}
