// Stand-in for MouseKeyHook's global hook (package not served): a user32 low-level mouse hook (WH_MOUSE_LL) on the
// installing thread, which needs a message loop there; a drag is a button held down and moved past the system drag size.
// Where user32 is missing (Mono) no hook is installed and no drag is reported.
using System;
using System.Runtime.InteropServices;
using global::System.Windows.Forms;

namespace Gma.System.MouseKeyHook
{
    public interface IMouseEvents
    {
        event MouseEventHandler MouseDragStarted;
        event MouseEventHandler MouseDragFinished;
    }

    public static class Hook
    {
        /// <summary>
        /// MouseKeyHook's GlobalEvents gives an IKeyboardMouseEvents that also raises key, click,
        /// move and wheel events and unhooks when disposed; this one offers only the two drag
        /// events and never removes its hook.
        /// </summary>
        public static IMouseEvents GlobalEvents()
        {
            return new GlobalMouseEvents();
        }

        private class GlobalMouseEvents : IMouseEvents
        {
            private const int WH_MOUSE_LL = 14;
            private const int WM_MOUSEMOVE = 0x0200, WM_LBUTTONDOWN = 0x0201, WM_LBUTTONUP = 0x0202, WM_RBUTTONDOWN = 0x0204,
                WM_RBUTTONUP = 0x0205, WM_MBUTTONDOWN = 0x0207, WM_MBUTTONUP = 0x0208, WM_XBUTTONDOWN = 0x020B, WM_XBUTTONUP = 0x020C;

            private delegate IntPtr LowLevelMouseProc(int nCode, IntPtr wParam, IntPtr lParam);

            [StructLayout(LayoutKind.Sequential)]
            private struct MouseLowLevelHookStruct
            {
                public int X, Y, MouseData, Flags, Time;
                public IntPtr ExtraInfo;
            }

            [DllImport("user32.dll", SetLastError = true)]
            private static extern IntPtr SetWindowsHookEx(int idHook, LowLevelMouseProc lpfn, IntPtr hMod, int dwThreadId);

            [DllImport("user32.dll")]
            private static extern IntPtr CallNextHookEx(IntPtr hhk, int nCode, IntPtr wParam, IntPtr lParam);

            /// <summary>Kept in a field so the collector leaves the callback user32 holds.</summary>
            private readonly LowLevelMouseProc _proc;
            private readonly IntPtr _hook;
            private MouseButtons _button = MouseButtons.None;
            private int _downX, _downY;
            private bool _isDragging;

            public event MouseEventHandler MouseDragStarted;
            public event MouseEventHandler MouseDragFinished;

            public GlobalMouseEvents()
            {
                _proc = HookProc;
                try
                {
                    // A failed SetWindowsHookEx leaves a zero handle and raises no error, whereas
                    // MouseKeyHook throws a Win32Exception when it cannot install the hook.
                    _hook = SetWindowsHookEx(WH_MOUSE_LL, _proc, Marshal.GetHINSTANCE(typeof(Hook).Module), 0);
                }
                catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException)
                {
                }
            }

            private IntPtr HookProc(int nCode, IntPtr wParam, IntPtr lParam)
            {
                if (nCode >= 0)
                {
                    var data = Marshal.PtrToStructure<MouseLowLevelHookStruct>(lParam);
                    OnMouse(wParam.ToInt32(), data.X, data.Y, data.MouseData >> 16);
                }
                return CallNextHookEx(_hook, nCode, wParam, lParam);
            }

            private void OnMouse(int message, int x, int y, int xButton)
            {
                switch (message)
                {
                    case WM_LBUTTONDOWN: Down(MouseButtons.Left, x, y); break;
                    case WM_RBUTTONDOWN: Down(MouseButtons.Right, x, y); break;
                    case WM_MBUTTONDOWN: Down(MouseButtons.Middle, x, y); break;
                    case WM_XBUTTONDOWN: Down(xButton == 1 ? MouseButtons.XButton1 : MouseButtons.XButton2, x, y); break;
                    case WM_LBUTTONUP: Up(MouseButtons.Left, x, y); break;
                    case WM_RBUTTONUP: Up(MouseButtons.Right, x, y); break;
                    case WM_MBUTTONUP: Up(MouseButtons.Middle, x, y); break;
                    case WM_XBUTTONUP: Up(xButton == 1 ? MouseButtons.XButton1 : MouseButtons.XButton2, x, y); break;
                    case WM_MOUSEMOVE:
                        if (_button == MouseButtons.None || _isDragging)
                            break;
                        // the drag rectangle (SM_CXDRAG x SM_CYDRAG) is centred on the point the button went down at
                        var dragSize = SystemInformation.DragSize;
                        if (Math.Abs(x - _downX) > dragSize.Width / 2 || Math.Abs(y - _downY) > dragSize.Height / 2)
                        {
                            _isDragging = true;
                            MouseDragStarted?.Invoke(this, new MouseEventArgs(_button, 1, x, y, 0));
                        }
                        break;
                }
            }

            /// <summary>The first button held down starts a possible drag; others pressed meanwhile are left alone.</summary>
            private void Down(MouseButtons button, int x, int y)
            {
                if (_button != MouseButtons.None)
                    return;
                _button = button;
                _downX = x;
                _downY = y;
            }

            private void Up(MouseButtons button, int x, int y)
            {
                if (button != _button)
                    return;
                _button = MouseButtons.None;
                if (!_isDragging)
                    return;
                _isDragging = false;
                MouseDragFinished?.Invoke(this, new MouseEventArgs(button, 1, x, y, 0));
            }
        }
    }
}
