/*
 * Loads the VC++ runtime DLLs bundled under the SDK folder for the process's bitness, once per
 * process, so they are already in memory when the SDK is loaded.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Common.CommonLibrary
{
    /// <summary>
    /// 直播SDK（C++/CLI）依赖 VC++ 2015 运行库：在载入SDK前，把随SDK放在 LiveSdk\Win64|Win32\lib 里的运行库载入进程
    /// </summary>
    public static class LoadVc2015Helper
    {
        private static bool _loaded;

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr LoadLibrary(string path);

        public static void Load()
        {
            if (_loaded) return;
            // The flag is set before loading, so later calls return at once even if a file was
            // missing or failed to load.
            _loaded = true;
            var dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LiveSdk", Environment.Is64BitProcess ? "Win64" : "Win32", "lib");
            foreach (var name in new[] { "vcruntime140.dll", "msvcp140.dll" })
            {
                var file = Path.Combine(dir, name);
                // Files that are absent are skipped without an error.
                if (File.Exists(file)) LoadLibrary(file);
            }
        }
    }
}
