/*
 * Shows and hides the touch input pane for a WPF browser. Start subscribes to two browser events,
 * and only on OS version 10 or later, or 6.x with a minor version above 2. Initialization creates
 * the pane manager from the browser's window handle, and de-initialization disposes it. Keyboard
 * requests then show or hide the pane using that manager, so Start must run before the browser
 * initializes.
 */
using System;
using System.Windows;
using CefSharp;
using CefSharp.Wpf;
using CommonLibrary.CefSharp.IME;

namespace SolreVia.CefSharpHandler
{
    public class CefVirtualKeyboardHelper
    {
        private readonly ChromiumWebBrowser _browser;
        /// <summary>
        /// Created when the browser initializes and disposed when it de-initializes.
        /// </summary>
        private TouchKeyboardEventManager _touchKeyboardEventManager;

        public CefVirtualKeyboardHelper(ChromiumWebBrowser browser)
        {
            _browser = browser;
        }

        /// <summary>
        /// 打开虚拟键盘功能
        /// </summary>
        public void Start()
        {
            // For example, version 6.3 passes this check, while 6.2 subscribes to nothing and gets
            // no pane handling.
            if (Environment.OSVersion.Version.Major >= 10 || Environment.OSVersion.Version is Version osVersion && osVersion.Major == 6 && osVersion.Minor > 2)
            {
                _browser.IsBrowserInitializedChanged += BrowserIsBrowserInitializedChanged;
                _browser.VirtualKeyboardRequested += BrowserOnVirtualKeyboardRequested;
            }
        }

        private void BrowserIsBrowserInitializedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // NewValue true means the browser host exists, so its window handle can be read.
            if ((bool)e.NewValue)
            {
                var host = _browser.GetBrowserHost();
                _touchKeyboardEventManager = new TouchKeyboardEventManager(host.GetWindowHandle());
            }
            else
            {
                _touchKeyboardEventManager?.Dispose();
            }
        }

        private void BrowserOnVirtualKeyboardRequested(object sender, VirtualKeyboardRequestedEventArgs e)
        {
            var pane = _touchKeyboardEventManager.GetInputPane();
            if (e.TextInputMode == CefSharp.Enums.TextInputMode.None)
            {
                pane.TryHide();
            }
            else
            {
                pane.TryShow();
            }
        }
    }
}
