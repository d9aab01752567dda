/*
 * Adds the service token as an Authorization header to each request whose scheme, host and port
 * match the configured H5 URL or service URL; every other request passes through unchanged. The
 * config is read through the service locator on each request, so it reflects the URLs written at
 * startup.
 */
using System;
using CefSharp;
using CefSharp.Handler;
using CommonServiceLocator;
using CourseDesign.IService;
using CourseDesign.Model.Config;
using ServiceWeb;

namespace CourseDesign.Handler
{
    public class CourseDesignResourceRequestHandler:ResourceRequestHandler
    {
        private  AbstractServiceBase _service;

        public CourseDesignResourceRequestHandler(AbstractServiceBase service)
        {
            _service = service;
        }
        protected override CefReturnValue OnBeforeResourceLoad(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request,
            IRequestCallback callback)
        {
            if (IsApplicationOrigin(request.Url))
            {
                var headers = request.Headers;
                // The token is fetched again for every matching request, and any existing
                // Authorization value is replaced.
                headers["Authorization"] = _service.GetToken();
                // The collection is assigned back so the modified headers reach the request.
                request.Headers = headers;
            }
            return base.OnBeforeResourceLoad(chromiumWebBrowser, browser, frame, request, callback);
        }

        private static bool IsApplicationOrigin(string url)
        {
            Uri target;
            // A relative or unparsable URL never receives the header.
            if (!Uri.TryCreate(url, UriKind.Absolute, out target))
            {
                return false;
            }
            var config = ServiceLocator.Current.GetInstance<IConfigService>().GetConfig();
            return HasSameOrigin(target, config.H5Url) || HasSameOrigin(target, config.ServiceUrl);
        }

        private static bool HasSameOrigin(Uri target, string baseUrl)
        {
            Uri baseUri;
            return !string.IsNullOrEmpty(baseUrl)
                   && Uri.TryCreate(baseUrl, UriKind.Absolute, out baseUri)
                   && Uri.Compare(target, baseUri, UriComponents.SchemeAndServer, UriFormat.Unescaped,
                       StringComparison.OrdinalIgnoreCase) == 0;
        }
    }
}
