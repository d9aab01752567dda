/*
 * Request handler that gives the same caller-supplied ResourceRequestHandler for every request,
 * navigations and downloads included.
 */
using CefSharp;
using CefSharp.Handler;

namespace SolreVia.CefSharpHandler
{
    /// <summary>
    /// 让页面的每个资源请求都经过给定的资源处理（加登录令牌）
    /// </summary>
    public class CefRequestHandler : RequestHandler
    {
        private readonly ResourceRequestHandler _resourceRequestHandler;

        public CefRequestHandler(ResourceRequestHandler resourceRequestHandler)
        {
            _resourceRequestHandler = resourceRequestHandler;
        }

        protected override IResourceRequestHandler GetResourceRequestHandler(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame,
            IRequest request, bool isNavigation, bool isDownload, string requestInitiator, ref bool disableDefaultHandling)
        {
            // A non-null handler for each request means every resource passes through it;
            // disableDefaultHandling is left unchanged.
            return _resourceRequestHandler;
        }
    }
}
