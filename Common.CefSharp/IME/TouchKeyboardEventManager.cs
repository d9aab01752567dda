/*
 * Shows and hides the Windows touch keyboard for a window. TouchKeyboardEventManager only holds
 * the handle and hands out InputPane objects. InputPane looks up the keyboard's window to learn
 * whether it is visible, and otherwise calls a COM toggle. Because that call only flips the state,
 * TryShow and TryHide check visibility first and toggle only when the state differs.
 */
using System;
using System.Runtime.InteropServices;

namespace CommonLibrary.CefSharp.IME
{
    /// <summary>
    /// 浏览器窗口的触摸键盘（Windows 的 TabTip）
    /// </summary>
    public class TouchKeyboardEventManager : IDisposable
    {
        private readonly IntPtr _windowHandle;

        public TouchKeyboardEventManager(IntPtr windowHandle)
        {
            _windowHandle = windowHandle;
        }

        public InputPane GetInputPane()
        {
            return new InputPane(_windowHandle);
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// 显示、隐藏触摸键盘
    /// </summary>
    public class InputPane
    {
        private readonly IntPtr _windowHandle;

        public InputPane(IntPtr windowHandle)
        {
            _windowHandle = windowHandle;
        }

        public bool TryShow()
        {
            // Returns true when the keyboard is already visible; otherwise it returns Toggle's
            // result, which means only that the COM call did not throw.
            return IsVisible() || Toggle();
        }

        public bool TryHide()
        {
            return !IsVisible() || Toggle();
        }

        private static bool IsVisible()
        {
            var keyboard = FindWindow("IPTip_Main_Window", null);
            // A missing keyboard window counts as hidden.
            return keyboard != IntPtr.Zero && IsWindowVisible(keyboard);
        }

        private bool Toggle()
        {
            try
            {
                var tip = (ITipInvocation)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("4ce576fa-83dc-4F88-951c-9d0782b4e376")));
                // A zero handle falls back to the desktop window.
                tip.Toggle(_windowHandle == IntPtr.Zero ? GetDesktopWindow() : _windowHandle);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        [ComImport, Guid("37c994e7-432b-4834-a2f7-dce1f13b834b"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface ITipInvocation
        {
            void Toggle(IntPtr hwnd);
        }

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll")]
        private static extern bool IsWindowVisible(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern IntPtr GetDesktopWindow();
    }
}
