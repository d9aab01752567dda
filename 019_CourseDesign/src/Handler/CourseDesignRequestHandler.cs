/*
 * Routes every CefSharp resource request from the page to one injected resource handler.
 */
using CefSharp;
using CefSharp.Handler;

namespace CourseDesign.Handler
{
    /// <summary>
    /// 页面的请求都交给 CourseDesignResourceRequestHandler（加上 Authorization）
    /// </summary>
    public class CourseDesignRequestHandler : RequestHandler
    {
        private readonly IResourceRequestHandler _resourceRequestHandler;

        public CourseDesignRequestHandler(IResourceRequestHandler resourceRequestHandler)
        {
            _resourceRequestHandler = resourceRequestHandler;
        }

        protected override IResourceRequestHandler GetResourceRequestHandler(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame,
            IRequest request, bool isNavigation, bool isDownload, string requestInitiator, ref bool disableDefaultHandling)
        {
            // The same handler instance serves navigations, downloads and subresources alike, and
            // disableDefaultHandling is left at its incoming value.
            return _resourceRequestHandler;
        }
    }
}
