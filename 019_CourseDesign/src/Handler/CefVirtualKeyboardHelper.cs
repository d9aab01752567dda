/*
 * Shows or hides the touch keyboard for the embedded browser when the page asks for it. It is
 * active only when the OS version is 6.3 or 10 and later. Start subscribes to two browser events.
 * Initialization creates a TouchKeyboardEventManager bound to the browser's native window handle,
 * and keyboard requests use that manager's input pane. Start must run before the browser finishes
 * initializing, because otherwise the initialization event is missed and no manager exists.
 */
using System;
using System.Windows;
using CefSharp;
using CefSharp.Enums;
using CommonLibrary.CefSharp.IME;
using CefSharp.Wpf;
namespace CourseDesign.Handler
{
    /// <summary>
    /// 呼出虚拟键盘
    /// </summary>
    public class CefVirtualKeyboardHelper
    {
        #region Private Member

        private readonly ChromiumWebBrowser _browser;
        private TouchKeyboardEventManager touchKeyboardEventManager;
        #endregion

        public CefVirtualKeyboardHelper(ChromiumWebBrowser browser)
        {
            _browser = browser;
        }

        /// <summary>
        /// 判断操作系统,win8.1及以上才需要呼出虚拟键盘
        /// </summary>
        public void Start()
        {
            bool isWin7AndLess;
            if (Environment.OSVersion.Version.Major < 10)
            {
                var version = Environment.OSVersion.Version;
                // Despite its name, true means the keyboard is wanted. For example, 6.1 gives
                // false, 6.3 gives true, and 10.0 gives true through the else branch.
                isWin7AndLess = version != null && version.Major == 6 && version.Minor > 2;
            }
            else
            {
                isWin7AndLess = true;
            }
            if (!isWin7AndLess)
            {
                return;
            }
            _browser.IsBrowserInitializedChanged += BrowserIsBrowserInitializedChanged;
            _browser.VirtualKeyboardRequested += BrowserOnVirtualKeyboardRequested;
        }

        private void BrowserIsBrowserInitializedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A true value means the browser host now exists, so its window handle can be taken;
            // on false the manager is disposed.
            if ((bool)e.NewValue)
            {
                var browser = _browser.GetBrowserHost();
                touchKeyboardEventManager = new TouchKeyboardEventManager(browser.GetWindowHandle());
            }
            else
            {
                touchKeyboardEventManager?.Dispose();
            }
        }
        private void BrowserOnVirtualKeyboardRequested(object sender, VirtualKeyboardRequestedEventArgs e)
        {
            // Relies on the manager created during initialization; the pane is fetched anew on
            // each request.
            var keyboard = touchKeyboardEventManager.GetInputPane();
            if (e.TextInputMode == TextInputMode.None)
            {
                keyboard.TryHide();
            }
            else
            {
                keyboard.TryShow();
            }
        }
    }
}
