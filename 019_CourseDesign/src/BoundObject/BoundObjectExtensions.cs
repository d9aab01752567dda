/*
 * Extension methods that send results back to page script. The callback variants wrap data and
 * message in a CallbackInfo carrying a SendCode, serialise it to JSON and execute the callback
 * with that single string. The browser variant instead runs a page-side triggerEvent function with
 * the event name "updateFileProgress" and the JSON.
 */
using CefSharp;
using CourseDesign.Common.Json;
using CourseDesign.Model.Transfer;

namespace CourseDesign.BoundObject
{
    public static class BoundObjectExtensions
    {
        /// <summary>
        /// The JSON is also written to the console before the script runs.
        /// </summary>
        public static void NotifySuccess(this IWebBrowser browser, object obj)
        {
            var json = obj.JsonToString();
            System.Console.WriteLine(json);
            browser.ExecuteScriptAsync("window.tordenexSdk.triggerEvent", "updateFileProgress", json);
        }

        public static void NotifySuccess(this IJavascriptCallback callback, object obj = null, string msg = null)
        {
            var json = CreateSuccessCallbackInfo(obj, msg).JsonToString();
            callback.ExecuteAsync(json);
        }

        /// <summary>
        /// The code defaults to Fail, but a caller may pass any other SendCode. Data and message
        /// are optional and serialise as null when omitted.
        /// </summary>
        public static void NotifyFail(this IJavascriptCallback callback, object obj = null, string msg = null, SendCode code = SendCode.Fail)
        {
            var callbackInfo = CreateFailCallbackInfo(obj, msg, code);
            callback.ExecuteAsync(callbackInfo.JsonToString());
        }

        private static CallbackInfo<object> CreateFailCallbackInfo(object obj, string msg, SendCode code)
        {
            return new CallbackInfo<object>
                   {
                       Code = code,
                       Data = obj,
                       Msg = msg,
                   };
        }

        private static CallbackInfo<object> CreateSuccessCallbackInfo(object obj, string msg = null)
        {
            return new CallbackInfo<object>
            {
                Code = SendCode.Success,
                Data = obj,
                Msg = msg
            };
        }
    }
}
