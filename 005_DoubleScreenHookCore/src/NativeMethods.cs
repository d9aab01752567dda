/*
 * Declares native entry points for finding, inspecting and placing windows, copying screen pixels,
 * and receiving or injecting touch, plus managed wrappers for the extended-style check and for
 * window titles. The pointer functions belong together. RegisterPointerInputTarget redirects one
 * pointer type to a window, and the resulting WM_POINTER messages are read frame by frame with
 * GetPointerFrameTouchInfo. InitializeTouchInjection has to precede InjectTouchInput.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace DoubleScreenHookCore
{
    /// <summary>
    /// user32、gdi32、dwmapi 调用
    /// </summary>
    public static class NativeMethods
    {
        /// <summary>
        /// Values combine with bitwise OR, matching the SWP_ flags of SetWindowPos.
        /// </summary>
        [Flags]
        public enum SetWindowPosFlags : uint
        {
            IgnoreResize = 0x0001,
            IgnoreMove = 0x0002,
            DoNotActivate = 0x0010
        }

        public enum DwmWindowAttribute
        {
            /// <summary>
            /// Passed to DwmGetWindowAttribute to ask whether DWM keeps the window cloaked, that
            /// is, present but not drawn.
            /// </summary>
            DWMWA_CLOAKED = 14
        }

        /// <summary>
        /// EnumWindows keeps calling the callback while it returns true and stops at the first
        /// false.
        /// </summary>
        public delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);

        private const int GWL_EXSTYLE = -20;
        private const int WS_EX_TOOLWINDOW = 0x00000080;
        private const int WS_EX_NOACTIVATE = 0x08000000;

        [DllImport("user32.dll")]
        public static extern IntPtr WindowFromPoint(System.Drawing.Point point);

        [DllImport("user32.dll")]
        public static extern IntPtr GetParent(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern bool GetWindowRect(IntPtr hWnd, ref Rect rect);

        [DllImport("user32.dll")]
        public static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern bool ShowWindowAsync(IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll")]
        public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, SetWindowPosFlags flags);

        [DllImport("user32.dll")]
        public static extern IntPtr GetShellWindow();

        [DllImport("user32.dll")]
        public static extern bool EnumWindows(EnumWindowsProc proc, int lParam);

        [DllImport("user32.dll")]
        public static extern bool IsIconic(IntPtr hWnd);

        /// <summary>
        /// Returns the creating thread's id; the owning process id comes back through processId.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern int GetWindowThreadProcessId(IntPtr hWnd, out int processId);

        [DllImport("user32.dll")]
        public static extern IntPtr GetWindowDC(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern IntPtr GetDesktopWindow();

        [DllImport("gdi32.dll")]
        public static extern bool BitBlt(IntPtr hdc, int x, int y, int cx, int cy, IntPtr hdcSrc, int x1, int y1, int rop);

        [DllImport("dwmapi.dll")]
        public static extern int DwmGetWindowAttribute(IntPtr hWnd, DwmWindowAttribute attribute, out bool value, int size);

        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hWnd, int index);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetWindowTextLength(IntPtr hWnd);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetWindowText(IntPtr hWnd, StringBuilder text, int count);

        /// <summary>
        /// 工具窗口或不激活的窗口
        /// </summary>
        public static bool HasSomeExtendedWindowsStyles(IntPtr hWnd)
        {
            // True if either extended style bit is set, for example a tool window that can still
            // be activated.
            return (GetWindowLong(hWnd, GWL_EXSTYLE) & (WS_EX_TOOLWINDOW | WS_EX_NOACTIVATE)) != 0;
        }

        /// <summary>
        /// 窗口标题，没有标题时为null
        /// </summary>
        public static string GetWindowText(IntPtr hWnd)
        {
            var length = GetWindowTextLength(hWnd);
            // Zero covers both an empty title and a failed call, and either one gives null rather
            // than an empty string.
            if (length == 0)
                return null;
            // One extra slot for the terminating null, since the count passed to the native call
            // includes it.
            var builder = new StringBuilder(length + 1);
            GetWindowText(hWnd, builder, builder.Capacity);
            return builder.ToString();
        }

        #region 触摸

        public const int WM_POINTERUPDATE = 0x0245;
        public const int WM_POINTERDOWN = 0x0246;
        public const int WM_POINTERUP = 0x0247;

        /// <summary>
        /// SetLastError lets a failure of these calls be read with Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool RegisterPointerInputTarget(IntPtr hWnd, PointerInputType type);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool UnregisterPointerInputTarget(IntPtr hWnd, PointerInputType type);

        /// <summary>
        /// pointerCount goes in as the array length and comes back as the number of contacts in the
        /// frame.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool GetPointerFrameTouchInfo(int pointerId, ref int pointerCount, [In, Out] PointerTouchInfo[] touchInfo);

        /// <summary>
        /// Discards the remaining queued messages of this pointer's current frame, once the frame
        /// has been handled as a whole.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool SkipPointerFrameMessages(int pointerId);

        /// <summary>
        /// Must succeed before InjectTouchInput; maxCount caps how many contacts one injection may
        /// carry.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool InitializeTouchInjection(int maxCount, TouchFeedback feedbackMode);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool InjectTouchInput(int count, [In] PointerTouchInfo[] contacts);

        #endregion
    }
}
