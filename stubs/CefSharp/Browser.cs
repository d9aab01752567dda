// Stand-in for CefSharp (Chromium browser): the browser, page and JavaScript-bridge types the suite calls; nothing is rendered.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Threading.Tasks;

namespace CefSharp
{
    public interface IWebBrowser : IDisposable
    {
        string Address { get; }
        bool IsBrowserInitialized { get; }
        IJavascriptObjectRepository JavascriptObjectRepository { get; }
        event EventHandler<FrameLoadStartEventArgs> FrameLoadStart;
        event EventHandler<FrameLoadEndEventArgs> FrameLoadEnd;
        event EventHandler<LoadErrorEventArgs> LoadError;
        event EventHandler<LoadingStateChangedEventArgs> LoadingStateChanged;
        void Load(string url);
    }

    public interface IBrowser
    {
        void Reload(bool ignoreCache = false);
        void ShowDevTools();
    }

    public interface IBrowserHost
    {
        IntPtr GetWindowHandle();
    }

    public interface IFrame
    {
    }

    public interface IRequest
    {
        string Url { get; }
        NameValueCollection Headers { get; set; }
    }

    public interface IDragData
    {
        IList<string> FileNames { get; }
    }

    public class DraggableRegion
    {
    }

    public interface IJavascriptCallback : IDisposable
    {
        Task<JavascriptResponse> ExecuteAsync(params object[] parms);
    }

    public class JavascriptResponse
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public object Result { get; set; }
    }

    public interface IJavascriptObjectRepository
    {
        void Register(string name, object objectToBind, bool isAsync = false, BindingOptions options = null);
    }

    public class BindingOptions
    {
        /// <summary>
        /// Gives a bare options object here; CefSharp's DefaultBinder also sets a default binder on
        /// the options it returns.
        /// </summary>
        public static BindingOptions DefaultBinder => new BindingOptions();
    }

    public class FrameLoadStartEventArgs : EventArgs
    {
        public FrameLoadStartEventArgs(string url) => Url = url;
        public string Url { get; }
    }

    public class FrameLoadEndEventArgs : EventArgs
    {
        public FrameLoadEndEventArgs(string url) => Url = url;
        public string Url { get; }
    }

    public class LoadErrorEventArgs : EventArgs
    {
        public LoadErrorEventArgs(string failedUrl, string errorText)
        {
            FailedUrl = failedUrl;
            ErrorText = errorText;
        }

        public string FailedUrl { get; }
        public string ErrorText { get; }
    }

    public class LoadingStateChangedEventArgs : EventArgs
    {
        public LoadingStateChangedEventArgs(bool isLoading) => IsLoading = isLoading;
        public bool IsLoading { get; }
    }

    public static class WebBrowserExtensions
    {
        /// <summary>Runs <paramref name="methodName"/> (with <paramref name="args"/>) in the page: no page runs here, so nothing happens.</summary>
        public static void ExecuteScriptAsync(this IWebBrowser browser, string methodName, params object[] args)
        {
        }

        /// <summary>Reloads the page: no page runs here, so nothing happens.</summary>
        public static void Reload(this IWebBrowser browser, bool ignoreCache = false)
        {
        }
    }
}
