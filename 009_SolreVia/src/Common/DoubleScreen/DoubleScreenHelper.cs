/*
 * Gathers screen and DPI helpers for the extended display. It picks the extended screen as the
 * leftmost non-primary monitor and scans top-level windows to see whether a visible user window
 * sits on it. It also converts sizes between device-independent units and pixels, and writes a
 * capture rectangle into the per-user registry. A static constructor records the primary monitor's
 * DPI once, and GetControlAreaToScreen scales control sizes by that stored value rather than by
 * the monitor the control is on. Screen lists come from ScreenHelper.GetAllScreen.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Threading;
using Microsoft.Win32;

namespace SolreVia.Common.DoubleScreen
{
    public static class DoubleScreenHelper
    {
        /// <summary>
        /// Primary-monitor DPI captured once by the static constructor and never refreshed
        /// afterwards.
        /// </summary>
        private static int _startMainDpi;

        /// <summary>
        /// Baseline DPI at which one device-independent unit equals one pixel; also the fallback
        /// when per-monitor DPI is not queried.
        /// </summary>
        private const int DefaultDpi = 96;

        public static int GetStartupMainDpi()
        {
            return _startMainDpi;
        }

        /// <summary>
        /// Mirrors the Win32 GW_* commands for GetWindow; the window scan below uses GW_CHILD on
        /// the desktop to reach the top of the z-order, then GW_HWNDNEXT to step down it.
        /// </summary>
        enum GetWindowCmd : uint
        {
            GW_HWNDFIRST = 0,
            GW_HWNDLAST = 1,
            GW_HWNDNEXT = 2,
            GW_HWNDPREV = 3,
            GW_OWNER = 4,
            GW_CHILD = 5,
            GW_ENABLEDPOPUP = 6,
        }

        public static bool SetScreenCaptureSize(System.Drawing.Rectangle rect)
        {
            // Opens the per-user subkey, creating it if absent; registry failures throw, so a true
            // result only means all five DWORD writes completed.
            RegistryKey captureKey = Registry.CurrentUser.CreateSubKey(@"Software\screen-capture-recorder");
            captureKey.SetValue("start_x",rect.Left, RegistryValueKind.DWord);
            captureKey.SetValue("start_y", rect.Top, RegistryValueKind.DWord);
            captureKey.SetValue("capture_width", rect.Width, RegistryValueKind.DWord);
            captureKey.SetValue("capture_height", rect.Height, RegistryValueKind.DWord);
            captureKey.SetValue("default_max_fps",30, RegistryValueKind.DWord);
            return true;
        }

        public static System.Drawing.Rectangle? GetExScreenArea()
        {
            var screen = GetExtendScreen();
            return screen?.Bounds;
        }

        [DllImport("user32.dll", SetLastError = true)]
        static extern IntPtr GetWindow(IntPtr hWnd, GetWindowCmd uCmd);

        [DllImport("user32.dll", SetLastError = true)]
        static extern IntPtr GetDesktopWindow();

        /// <summary>
        ///     检查是否有程序 窗口在扩展屏幕上面
        /// </summary>
        public static bool CheckExtentHasWindow()
        {
            // With only one monitor there is no extended screen to inspect, so the answer is
            // false.
            var extentScreen = GetExtendScreen();
            if (extentScreen == null)
            {
                return false;
            }
            IntPtr wnd = GetWindow(GetDesktopWindow(), GetWindowCmd.GW_CHILD);
            while (wnd != IntPtr.Zero)
            {
                // Screen.FromHandle picks the monitor holding the largest part of the window, so a
                // window straddling both screens counts only where most of it lies; screens are
                // matched by device name.
                var screen = Screen.FromHandle(wnd);
                if (screen?.DeviceName != extentScreen.DeviceName)
                {
                    // Every skip branch must advance wnd before continue, otherwise the loop would
                    // test the same handle forever.
                    wnd = GetWindow(wnd, GetWindowCmd.GW_HWNDNEXT);
                    continue;
                }
                // The helper returns null for hidden windows and for blank titles, so this single
                // test drops both.
                string title = GetWindowText(wnd);
                if (string.IsNullOrEmpty(title))
                {
                    wnd = GetWindow(wnd, GetWindowCmd.GW_HWNDNEXT);
                    continue;
                }
                if (NativeMethods.HasSomeExtendedWindowsStyles(wnd))
                {
                    wnd = GetWindow(wnd, GetWindowCmd.GW_HWNDNEXT);
                    continue;
                }
                // DWMWA_CLOAKED reports windows that exist but are not drawn; the native value is
                // read into a bool sized by Marshal.SizeOf, which is 4 bytes.
                NativeMethods.DwmGetWindowAttribute(wnd,
                    NativeMethods.DwmWindowAttribute.DWMWA_CLOAKED, out bool result,
                    Marshal.SizeOf(typeof(bool)));
                if (result)
                {
                    wnd = GetWindow(wnd, GetWindowCmd.GW_HWNDNEXT);
                    continue;
                }

                if (NativeMethods.IsIconic(wnd))
                {
                    wnd = GetWindow(wnd, GetWindowCmd.GW_HWNDNEXT);
                    continue;
                }
                // The window with this fixed title is excluded, so it never makes the extended
                // screen look occupied.
                if (title == "扩展屏画板")
                {
                    wnd = GetWindow(wnd, GetWindowCmd.GW_HWNDNEXT);
                    continue;
                }

                // The first window that passes every filter proves the extended screen is in use.
                return true;
            }

            return false;
        }

        [DllImport("user32.dll")]
        static extern bool IsWindowVisible(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern int GetWindowTextLength(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern int GetWindowText(IntPtr hWnd, System.Text.StringBuilder title, int size);

        private static string GetWindowText(IntPtr wnd)
        {
            if (!IsWindowVisible(wnd))
            {
                return null;
            }

            // The +1 leaves room for the terminating null; an untitled window gets a 1-char
            // buffer, yields an empty string and so returns null below.
            int length = GetWindowTextLength(wnd) + 1;
            System.Text.StringBuilder title = new System.Text.StringBuilder(length);
            GetWindowText(wnd, title, length);
            string str = title.ToString();
            if (string.IsNullOrWhiteSpace(str))
            {
                return null;
            }

            return str;
        }

        public static int GetPrimaryTaskBarHeight()
        {
            // Taskbar height is the primary screen's height minus its working-area height, e.g.
            // 1080 - 1040 = 40; a taskbar docked at a side gives 0.
            return Screen.PrimaryScreen.Bounds.Height - Screen.PrimaryScreen.WorkingArea.Height;
        }


        /// <summary>
        ///     获取扩展屏幕相关信息
        /// </summary>
        public static ScreenHelper.Screen GetExtendScreen()
        {
            // Sorting by XPosition first makes the leftmost non-primary monitor the extended
            // screen when several exist; with a single monitor the result is null.
            return ScreenHelper.GetAllScreen().OrderBy(tempScreen => tempScreen.XPosition).FirstOrDefault(m => !m.IsPrimary);
        }

        /// <summary>
        ///     获取主屏幕相关信息
        /// </summary>
        public static ScreenHelper.Screen GetMainScreen()
        {
            return ScreenHelper.GetAllScreen().FirstOrDefault(m => m.IsPrimary);
        }


        /// <summary>
        /// PointToScreen already gives the origin in device pixels, while ActualWidth and
        /// ActualHeight are device-independent and are scaled by the startup DPI; a null element
        /// yields an empty rectangle.
        /// </summary>
        public static System.Drawing.Rectangle GetControlAreaToScreen(this System.Windows.FrameworkElement element)
        {
            if (element == null)
            {
                return new System.Drawing.Rectangle();
            }

            var rt = element.PointToScreen(new System.Windows.Point());
            var parentDpi = GetStartupMainDpi();
            return new System.Drawing.Rectangle((int)rt.X, (int)rt.Y, CalcByDpi(parentDpi, element.ActualWidth), CalcByDpi(parentDpi, element.ActualHeight));
        }

        public static bool GetIsMultiScreen()
        {
            ScreenModelHelper.GetDisplayConfigBufferSizes(
                ScreenModelHelper.QueryDisplayFlags.DatabaseCurrent, out int numPathArrayElements,
                out int numModeInfoArrayElements);
            return numPathArrayElements > 1;
        }

        /// <summary>
        /// Rounds halves away from zero: dpi 144 and 100.5 give 144*100.5/96 = 150.75, so 151. At
        /// exactly 96 the value is truncated instead, so 100.7 gives 100.
        /// </summary>
        public static int CalcByDpi(int dpi, double val)
        {
            if (dpi == DefaultDpi)
            {
                return (int) val;
            }

            return (int)Math.Round(dpi * val / 96, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Pixels back to device-independent units with truncating integer division: 151 at 144 DPI
        /// gives 151*96/144 = 100. The dpi must be nonzero.
        /// </summary>
        public static int CalcByDpiReserve(int dpi, int val)
        {
            if (dpi == DefaultDpi)
            {
                return val;
            }

            return val * DefaultDpi / dpi;
        }

        public static int GetDpi(this ScreenHelper.Screen screen)
        {
            // Stepping one pixel into the top-left corner keeps the point inside this monitor
            // rather than on an edge shared with a neighbour.
            return GetDpi(screen.Bounds.X + 1, screen.Bounds.Y + 1);
        }

        public static int GetDpi(int x, int y)
        {
            // Flag 2 is MONITOR_DEFAULTTONEAREST, so a point off every monitor still resolves to
            // the nearest one; only the horizontal effective DPI is returned.
            NativeMethods.GetDpiForMonitor(NativeMethods.MonitorFromPoint(new System.Drawing.Point(x, y), 2),
                NativeMethods.DpiType.Effective, out uint dpiX, out uint dpiY);
            return (int)dpiX;
        }

        static void InitMainDpi()
        {
            // Per-monitor DPI is queried only when ProcessHelper reports Windows 10; otherwise 96
            // is assumed.
            if (ProcessHelper.GetIsWin10())
            {
               _startMainDpi=GetDpi(GetMainScreen());
            }
            else
            {
                _startMainDpi = DefaultDpi;
            }
        }

        /// <summary>
        /// Runs once before any member is first used, so GetStartupMainDpi sees the initialized
        /// value.
        /// </summary>
        static DoubleScreenHelper()
        {
            InitMainDpi();
        }
    }
}
