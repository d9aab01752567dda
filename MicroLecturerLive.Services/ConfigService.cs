using System;
using System.ComponentModel;
using System.Configuration;
using System.Linq;
using System.Reflection;
using CourseDesign.Model.Config;
using MicroLecturerLive.IServices;

namespace MicroLecturerLive.Services
{
    /// <summary>
    /// 程序配置：appSettings 里与属性 Description 同名的键
    /// </summary>
    public class ConfigService : IConfigService
    {
        private AppSettingInfo _info;

        public AppSettingInfo GetConfig()
        {
            return _info ?? (_info = ReadConfig());
        }

        public string GetFFmpegPath() => ConfigServiceExtensions.GetFFmpegPath(this);

        private static AppSettingInfo ReadConfig()
        {
            var settings = ConfigurationManager.AppSettings;
            var info = new AppSettingInfo();
            foreach (var property in typeof(AppSettingInfo).GetProperties())
            {
                var key = property.GetCustomAttribute<DescriptionAttribute>()?.Description ?? property.Name;
                if (settings.AllKeys.Contains(key))
                    property.SetValue(info, Convert.ChangeType(settings[key], property.PropertyType));
            }
            return info;
        }
    }
}
