/*
 * Switches a loading view and an error view for a ChromiumWebBrowser as CefSharp reports progress.
 * A frame start shows loading, a frame end hides both views, and a load error shows the error
 * view, whose refresh button reloads the page. CefSharp calls these methods on its own threads, so
 * Show marshals to the browser's Dispatcher.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using CefSharp;
using CefSharp.Wpf;

namespace CommonLibrary.CefSharp.Handler
{
    /// <summary>
    /// Wpf加载状态：加载中/加载失败的界面切换，失败界面的刷新按钮重新加载页面
    /// </summary>
    public class CefWpfLoadHandler : ILoadHandler
    {
        private readonly ChromiumWebBrowser _browser;
        private readonly FrameworkElement _loadElement;
        private readonly FrameworkElement _loadErrorElement;

        public CefWpfLoadHandler(ChromiumWebBrowser browser, FrameworkElement loadElement, FrameworkElement loadErrorElement, ButtonBase refreshButton = null)
        {
            _browser = browser;
            _loadElement = loadElement;
            _loadErrorElement = loadErrorElement;
            // The handler starts in the loading state until the first callback arrives.
            loadErrorElement.Visibility = Visibility.Collapsed;
            loadElement.Visibility = Visibility.Visible;
            // Reload requests the current Address again, so the next OnFrameLoadStart hides the
            // error view.
            if (refreshButton != null) refreshButton.Click += (s, e) => _browser.Reload();
        }

        /// <summary>
        /// Loading-state changes are not used; only the frame and error callbacks drive the two
        /// views.
        /// </summary>
        public void OnLoadingStateChange(IWebBrowser chromiumWebBrowser, LoadingStateChangedEventArgs loadingStateChangedArgs)
        {
        }

        public void OnFrameLoadStart(IWebBrowser chromiumWebBrowser, FrameLoadStartEventArgs frameLoadStartArgs)
        {
            Show(frameLoadStartArgs.Url, Visibility.Collapsed, Visibility.Visible);
        }

        public void OnFrameLoadEnd(IWebBrowser chromiumWebBrowser, FrameLoadEndEventArgs frameLoadEndArgs)
        {
            Show(frameLoadEndArgs.Url, Visibility.Collapsed, Visibility.Collapsed);
        }

        public void OnLoadError(IWebBrowser chromiumWebBrowser, LoadErrorEventArgs loadErrorArgs)
        {
            Show(loadErrorArgs.FailedUrl, Visibility.Visible, Visibility.Collapsed);
        }

        private void Show(string url, Visibility error, Visibility loading)
        {
            _browser.Dispatcher.Invoke(() =>
            {
                // Address is a dependency property, so it is read inside Invoke on the UI thread.
                // A URL other than the current address, such as a subframe's or a page already
                // navigated away from, leaves both views unchanged.
                if (url != _browser.Address) return;
                _loadErrorElement.Visibility = error;
                _loadElement.Visibility = loading;
            });
        }
    }
}
