/*
 * Runs before every resource request. It sets the Authorization header to the logged-in token, or
 * to an empty string when no login data exists.
 */
using CefSharp;
using CefSharp.Handler;
using CommonLibrary;
using log4net;
using log4net.Repository.Hierarchy;

namespace SolreVia.CefSharpHandler
{
    public class CefResourceRequestHandler : ResourceRequestHandler
    {
        protected override CefReturnValue OnBeforeResourceLoad(IWebBrowser chromiumWebBrowser, IBrowser browser,
            IFrame frame, IRequest request, IRequestCallback callback)
        {
            var headers = request.Headers;
            if (Constant.LoginParam != null)
            {
                headers["Authorization"] = Constant.LoginParam.Token;
            }
            else
            {
                headers["Authorization"] = string.Empty;
            }
            
            // Writes the edited collection back to the request so the changed header is actually
            // sent.
            request.Headers = headers;

            return base.OnBeforeResourceLoad(chromiumWebBrowser, browser, frame, request, callback);
        }
    }
}
