/*
 * Declares the Win32 structures, constants and P/Invoke signatures used to find, measure, move,
 * show and activate windows, to query monitor DPI and DWM cloaking, and to carry WM_COPYDATA
 * payloads. Most imports are public and called directly by other code. GetWindowLong and
 * SetForegroundWindow are private, so they are reached only through the two helper methods at the
 * bottom. Those helpers combine the imports with the private style and show-command constants.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace SolreVia.Common
{
    /// <summary>
    /// user32 / dwmapi / shcore 调用
    /// </summary>
    public static class NativeMethods
    {
        /// <summary>
        /// Sequential layout matches the native RECT, so GetWindowRect can fill it through the ref
        /// parameter.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct Rect
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        //用来做参数传递的结构
        public struct CopyDataStruct
        {
            public IntPtr dwData;
            public int cbData;
            /// <summary>
            /// Marshalled as an ANSI, null-terminated string, so reading it back with
            /// PtrToStructure stops at the first null byte and never looks at cbData.
            /// </summary>
            [MarshalAs(UnmanagedType.LPStr)]
            public string lpData;
        }

        public enum DpiType
        {
            Effective = 0,
            Angular = 1,
            Raw = 2
        }

        public enum DwmWindowAttribute
        {
            DWMWA_CLOAKED = 14
        }

        private const int GWL_EXSTYLE = -20;
        private const int WS_EX_TOOLWINDOW = 0x80;
        private const int WS_EX_NOACTIVATE = 0x08000000;
        private const int SW_RESTORE = 9;

        [DllImport("user32.dll")]
        public static extern bool GetWindowRect(IntPtr hWnd, ref Rect rect);

        [DllImport("user32.dll")]
        public static extern bool IsWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern bool IsIconic(IntPtr hWnd);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll")]
        public static extern int PostMessage(IntPtr hWnd, int msg, int wParam, ref CopyDataStruct lParam);

        [DllImport("user32.dll")]
        public static extern int SendMessage(IntPtr hWnd, int msg, int wParam, ref CopyDataStruct lParam);

        [DllImport("user32.dll")]
        public static extern bool MoveWindow(IntPtr hWnd, int x, int y, int width, int height, bool repaint);

        [DllImport("user32.dll")]
        public static extern IntPtr MonitorFromPoint(System.Drawing.Point pt, int flags);

        [DllImport("shcore.dll")]
        public static extern IntPtr GetDpiForMonitor(IntPtr hmonitor, DpiType dpiType, out uint dpiX, out uint dpiY);

        /// <summary>
        /// Returns an HRESULT, where 0 means success. A bool out parameter marshals as a 4-byte
        /// Win32 BOOL by default, so size should be 4.
        /// </summary>
        [DllImport("dwmapi.dll")]
        public static extern int DwmGetWindowAttribute(IntPtr hwnd, DwmWindowAttribute attribute, out bool value, int size);

        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hWnd, int index);

        [DllImport("user32.dll")]
        public static extern bool ShowWindow(IntPtr hWnd, int cmdShow);

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// 工具窗口或不可激活的窗口
        /// </summary>
        public static bool HasSomeExtendedWindowsStyles(IntPtr hwnd)
        {
            // With GWL_EXSTYLE, GetWindowLong returns the window's extended style bits.
            int style = GetWindowLong(hwnd, GWL_EXSTYLE);
            // Each flag is tested on its own, so a window with either flag counts. For example, a
            // style of 0x08000080 matches on both flags.
            return (style & WS_EX_TOOLWINDOW) != 0 || (style & WS_EX_NOACTIVATE) != 0;
        }

        /// <summary>
        /// 还原并激活窗口
        /// </summary>
        public static void ActivateWindow(Window window)
        {
            if (window == null)
            {
                return;
            }
            // Handle stays IntPtr.Zero until the window's HWND has been created.
            var hwnd = new WindowInteropHelper(window).Handle;
            // A minimised window is restored first, because activating it while it is iconic would
            // leave it minimised.
            if (IsIconic(hwnd))
            {
                ShowWindow(hwnd, SW_RESTORE);
            }
            window.Activate();
            // Called after Activate, this asks the system to bring the window in front of other
            // processes' windows as well. Its boolean result is ignored.
            SetForegroundWindow(hwnd);
        }
    }
}
