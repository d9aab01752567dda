/*
 * Writes or removes a value under the Run key so the program starts at logon, and checks whether
 * such a value exists. SystemSettingHelper overrides Root to run the same logic against HKLM.
 * UpdateConfigInfo reads the displayed version from the updater's ini file.
 */
using System.IO;
using Microsoft.Win32;

namespace SolreVia.Common
{
    /// <summary>
    /// 当前用户(HKCU)注册表的开机启动项
    /// </summary>
    public class OpenStartHelper
    {
        public const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";

        protected virtual RegistryKey Root => Registry.CurrentUser;

        /// <summary>
        /// 设置或取消开机启动（启动项以程序文件名命名）
        /// </summary>
        public void RunWhenStart(bool started, string path)
        {
            using (var key = Root.CreateSubKey(RunKey))
            {
                var name = Path.GetFileNameWithoutExtension(path);
                // The path is quoted so that a path containing spaces launches as one command. On
                // false, the value is deleted only when it is present, because DeleteValue(name)
                // throws for a missing name.
                if (started) key.SetValue(name, "\"" + path + "\"");
                else if (key.GetValue(name) != null) key.DeleteValue(name);
            }
        }

        /// <summary>
        /// 是否已设置开机启动
        /// </summary>
        public bool IsStart()
        {
            using (var key = Root.OpenSubKey(RunKey))
            {
                // OpenSubKey returns null when the key is absent, which gives false. The value
                // name looked up is the fixed MelteLio.
                return key?.GetValue("MelteLio") != null;
            }
        }
    }

    /// <summary>
    /// 本机(HKLM)注册表的开机启动项（当前用户的写不进时用）
    /// </summary>
    public class SystemSettingHelper : OpenStartHelper
    {
        protected override RegistryKey Root => Registry.LocalMachine;
    }

    public static class UpdateConfigInfo
    {
        /// <summary>
        /// 展示的版本号（更新程序的 UpdateConfig.ini [PreUpdateInfo] ShowVersion）
        /// </summary>
        public static string GetShowVersion()
        {
            // Returns an empty string when BaseDirectory\Update\UpdateConfig.ini or the key is
            // missing.
            return OperateIniFile.ReadIniData("PreUpdateInfo", "ShowVersion", "", Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Update", "UpdateConfig.ini"));
        }
    }
}
