// Stand-in for CefSharp (Chromium browser): evaluating a page function and reading its result; no page runs here, so the call fails.
using System.Threading.Tasks;

namespace CefSharp
{
    public static class WebBrowserEvaluateExtensions
    {
        public static Task<JavascriptResponse> EvaluateScriptAsync(this IWebBrowser browser, string methodName, params object[] args)
        {
            return Task.FromResult(new JavascriptResponse { Success = false, Message = "no page is running" });
        }
    }
}
