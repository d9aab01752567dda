/*
 * Two unrelated helpers. One detects Windows 10 from the registry. The other starts a file, polls
 * until its main window appears, then moves and maximises that window on the first non-primary
 * screen.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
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
                    // The value is a REG_DWORD, read back as a boxed int. It is absent before
                    // Windows 10, so the pattern fails and the result is false.
                    return key?.GetValue("CurrentMajorVersionNumber") is int major && major >= 10;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
                return false;
            }
        }
    

        /// <summary>
        /// 打开程序（或文件），等它的主窗口出来后移到扩展屏并最大化
        /// </summary>
        public static async Task OpenProgramAndMoveExScreenAndMax(string file)
        {
            if (string.IsNullOrEmpty(file)) return;
            // Process.Start returns null when an already running process handles the file, so
            // there is no window to move.
            var process = Process.Start(file);
            if (process == null) return;
            // Polls at most 50 times with a 200 ms delay, roughly 10 seconds. Refresh is needed
            // because Process caches MainWindowHandle after the first read.
            for (int i = 0; i < 50 && process.MainWindowHandle == IntPtr.Zero && !process.HasExited; i++)
            {
                await Task.Delay(200);
                process.Refresh();
            }
            var exScreen = System.Windows.Forms.Screen.AllScreens.FirstOrDefault(s => !s.Primary);
            if (exScreen == null || process.HasExited || process.MainWindowHandle == IntPtr.Zero) return;
            var area = exScreen.WorkingArea;
            // Moving the window before maximising it makes it maximise on the monitor it now sits
            // on.
            NativeMethods.MoveWindow(process.MainWindowHandle, area.Left, area.Top, area.Width, area.Height, true);
            NativeMethods.ShowWindow(process.MainWindowHandle, SW_MAXIMIZE);
        }

        private const int SW_MAXIMIZE = 3;
    }
}
