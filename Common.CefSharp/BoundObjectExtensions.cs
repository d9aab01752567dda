/*
 * Replies to the page: NotifySuccess and NotifyFail send a JSON object with code 0 or 1 to a page
 * callback, and NotifyEvent calls a page-side triggerEvent function with an event name and JSON
 * text.
 */
using CefSharp;
using Newtonsoft.Json;

namespace CommonLibrary.CefSharp
{
    public static class BoundObjectExtensions
    {
        /// <summary>
        /// 回复页面成功：{code:0, data, msg}
        /// </summary>
        public static void NotifySuccess(this IJavascriptCallback callback, object data = null, string msg = null)
        {
            // Newtonsoft writes null properties by default, so NotifySuccess(new { id = 1 }) sends
            // {"code":0,"data":{"id":1},"msg":null}.
            callback.ExecuteAsync(JsonConvert.SerializeObject(new { code = 0, data, msg }));
        }

        /// <summary>
        /// 回复页面失败：{code:1, data, msg}
        /// </summary>
        public static void NotifyFail(this IJavascriptCallback callback, object data = null, string msg = null)
        {
            callback.ExecuteAsync(JsonConvert.SerializeObject(new { code = 1, data, msg }));
        }

        /// <summary>
        /// 触发页面事件：window.tordenexSdk.triggerEvent(name, json)
        /// </summary>
        public static void NotifyEvent(this IWebBrowser browser, string name, string json = null)
        {
            browser.ExecuteScriptAsync("window.tordenexSdk.triggerEvent", name, json);
        }
    }
}
