/*
 * Registers one system-wide hotkey on a window and raises OnHotKey when it is pressed. Each
 * instance takes its own id from a static counter, and a hook on the window's HwndSource filters
 * WM_HOTKEY for that id. removeHotHey removes the hook and unregisters the key.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;

namespace SolreVia.Common
{
    /// <summary>
    /// 全局快捷键：向窗口注册（RegisterHotKey），按下时触发 OnHotKey；注册失败（被占用）时抛出异常
    /// </summary>
    public class HotKey
    {
        [Flags]
        public enum KeyFlags
        {
            MOD_NONE = 0x0,
            MOD_ALT = 0x1,
            MOD_CONTROL = 0x2,
            MOD_SHIFT = 0x4
        }

        public delegate void OnHotKeyEventHandler(object hot, uint control, uint key);

        public event OnHotKeyEventHandler OnHotKey;

        private const int WM_HOTKEY = 0x0312;
        /// <summary>
        /// Ids start at 0x3000 and increase for each instance in the process, so several hotkeys on
        /// one window don't collide.
        /// </summary>
        private static int _nextId = 0x3000;
        private readonly IntPtr _handle;
        private readonly HwndSource _source;
        private readonly int _id;
        private readonly uint _control, _key;

        [DllImport("user32.dll")]
        private static extern bool RegisterHotKey(IntPtr hWnd, int id, uint fsModifiers, uint vk);

        [DllImport("user32.dll")]
        private static extern bool UnregisterHotKey(IntPtr hWnd, int id);

        public HotKey(Window window, KeyFlags control, Key key, ref bool isInstallHotHook)
        {
            // EnsureHandle creates the window handle if the window hasn't been shown yet.
            _handle = new WindowInteropHelper(window).EnsureHandle();
            _control = (uint)control;
            _key = (uint)KeyInterop.VirtualKeyFromKey(key);
            _id = _nextId++;
            // If registration fails the constructor throws before hooking, and isInstallHotHook is
            // left as it was.
            if (!RegisterHotKey(_handle, _id, _control, _key))
            {
                throw new Exception("快捷键已被占用：" + control + "+" + key);
            }
            _source = HwndSource.FromHwnd(_handle);
            _source.AddHook(WndProc);
            isInstallHotHook = true;
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_HOTKEY && wParam.ToInt32() == _id)
            {
                OnHotKey?.Invoke(this, _control, _key);
                // Marking the message handled stops later hooks from seeing it.
                handled = true;
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// 注销快捷键
        /// </summary>
        public void removeHotHey()
        {
            _source?.RemoveHook(WndProc);
            UnregisterHotKey(_handle, _id);
        }
    }
}
