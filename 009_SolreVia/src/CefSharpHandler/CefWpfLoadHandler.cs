/*
 * Switches a loading overlay and an error overlay according to the browser's load events. It
 * reacts only to events whose URL equals the browser's current Address. It begins with loading
 * shown and error hidden; load start shows loading, load end hides both, and a load error shows
 * only the error.
 */
using System;
using System.Windows;
using CefSharp;
using CefSharp.Wpf;

namespace SolreVia.CefSharpHandler
{
    /// <summary>
    /// The true argument turns every reference to this class into a compile error.
    /// </summary>
    [Obsolete("使用common.cefsharp", true)]
    internal class CefWpfLoadHandler : ILoadHandler
    {
        private readonly ChromiumWebBrowser _browser;
        private readonly FrameworkElement _loadElement;
        private readonly FrameworkElement _loadErrorElement;

        public CefWpfLoadHandler(ChromiumWebBrowser browser, FrameworkElement loadElement, FrameworkElement loadErrorElement)
        {
            _browser = browser;
            _loadElement = loadElement;
            _loadErrorElement = loadErrorElement;

            // Sets the initial state before any load event arrives.
            loadErrorElement.Visibility = Visibility.Collapsed;
            loadElement.Visibility = Visibility.Visible;
        }

        public void OnLoadingStateChange(IWebBrowser chromiumWebBrowser, LoadingStateChangedEventArgs loadingStateChangedArgs)
        {
        }

        public void OnFrameLoadStart(IWebBrowser chromiumWebBrowser, FrameLoadStartEventArgs frameLoadStartArgs)
        {
            // Dispatcher.Invoke runs the visibility changes on the WPF thread that owns the
            // elements, since load callbacks can arrive on another thread.
            _browser.Dispatcher.Invoke(() =>
            {
                if (frameLoadStartArgs.Url != _browser.Address) return;
                _loadErrorElement.Visibility = Visibility.Collapsed;
                _loadElement.Visibility = Visibility.Visible;
            });
        }

        public void OnFrameLoadEnd(IWebBrowser chromiumWebBrowser, FrameLoadEndEventArgs frameLoadEndArgs)
        {
            _browser.Dispatcher.Invoke(() =>
            {
                if (frameLoadEndArgs.Url != _browser.Address) return;
                _loadErrorElement.Visibility = Visibility.Collapsed;
                _loadElement.Visibility = Visibility.Collapsed;
            });
        }

        public void OnLoadError(IWebBrowser chromiumWebBrowser, LoadErrorEventArgs loadErrorArgs)
        {
            _browser.Dispatcher.Invoke(() =>
            {
                // If FailedUrl differs from Address, for example a subframe failing, the overlays
                // are left unchanged.
                if (loadErrorArgs.FailedUrl != _browser.Address) return;
                _loadErrorElement.Visibility = Visibility.Visible;
                _loadElement.Visibility = Visibility.Collapsed;
            });
        }
    }
}
