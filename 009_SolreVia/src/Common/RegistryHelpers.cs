using System;
using Microsoft.Win32;

namespace SolreVia.Common
{
    public static class RegistryHelpers
    {
        /// <summary>
        /// 打开本机（HKLM）的键，64位系统上先查64位视图
        /// </summary>
        public static RegistryKey GetRegistryKey(string keyPath)
        {
            var view = Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32;
            using (var localMachine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view))
            {
                // The 64-bit view is tried first, then the process's default view. Disposing the
                // base key does not close the returned subkey, which the caller owns.
                return localMachine.OpenSubKey(keyPath) ?? Registry.LocalMachine.OpenSubKey(keyPath);
            }
        }

        public static bool isXPOS()
        {
            // A major version of 5 or lower means XP or earlier.
            return Environment.OSVersion.Version.Major < 6;
        }
    }
}
