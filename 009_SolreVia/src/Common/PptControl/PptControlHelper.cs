/*
 * Hooks the board window's message loop, takes the ANSI string from every WM_COPYDATA whose wParam
 * is not 1034, and routes it through Receive. A string with three pipe-separated parts and numeric
 * page fields updates PptFilePath, CurrentPage and TotalPage, then raises ReceivePluginMsg. Any
 * other string, including null, goes unchanged to ReceivePptControlMsg. Receive can also be called
 * directly.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace SolreVia.Common.PptControl
{
    /// <summary>
    /// 接收 PPT 插件与翻页笔控制程序发到板书窗口的 WM_COPYDATA 消息：
    /// "文件路径|当前页|总页数" 为插件的翻页消息（ReceivePluginMsg），其余原样交给 ReceivePptControlMsg
    /// </summary>
    public class PptControlHelper
    {
        private const int WM_COPYDATA = 0x004A;

        // 课程设计发来的消息（wParam 1034）由 DragWindow 自己的钩子处理
        private const int CourseDesignMessage = 1034;

        public event Action<PptControlHelper, string> ReceivePptControlMsg;

        public event Action<PptControlHelper> ReceivePluginMsg;

        public string PptFilePath { get; private set; }

        public int CurrentPage { get; private set; }

        public int TotalPage { get; private set; }

        public void RegisterDragWindow(Window window)
        {
            // EnsureHandle creates the HWND if the window has not been shown yet, so the hook can
            // be registered before Show.
            HwndSource.FromHwnd(new WindowInteropHelper(window).EnsureHandle()).AddHook(WndProc);
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_COPYDATA && wParam.ToInt32() != CourseDesignMessage)
            {
                var data = (NativeMethods.CopyDataStruct)Marshal.PtrToStructure(lParam, typeof(NativeMethods.CopyDataStruct));
                Receive(data.lpData);
                // Setting handled keeps later hooks and the default window procedure from seeing
                // the message. The zero return becomes the WM_COPYDATA result.
                handled = true;
            }
            return IntPtr.Zero;
        }

        public void Receive(string msg)
        {
            var parts = msg?.Split('|');
            // For example, 'C:\a.pptx|3|20' records page 3 of 20. 'C:\a.pptx|x|20', or a path that
            // itself contains '|', goes to ReceivePptControlMsg instead.
            if (parts?.Length == 3 && int.TryParse(parts[1], out int current) && int.TryParse(parts[2], out int total))
            {
                PptFilePath = parts[0];
                CurrentPage = current;
                TotalPage = total;
                ReceivePluginMsg?.Invoke(this);
            }
            else
            {
                ReceivePptControlMsg?.Invoke(this, msg);
            }
        }
    }
}
