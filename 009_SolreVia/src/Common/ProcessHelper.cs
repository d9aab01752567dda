using System;
using Microsoft.Win32;

namespace SolreVia.Common
{
    public static class ProcessHelper
    {
        /// <summary>
        /// Windows 10 及以上（注册表的主版本号，不受程序清单影响）
        /// </summary>
        public static bool GetIsWin10()
        {
            try
            {
                using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion"))
                {
                    return key?.GetValue("CurrentMajorVersionNumber") is int major && major >= 10;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
                return false;
            }
        }
    }
}
