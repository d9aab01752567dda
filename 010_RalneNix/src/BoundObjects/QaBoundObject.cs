/*
 * Base object exposed to the embedded page through CefSharp, answering the page's calls through
 * IJavascriptCallback. It hands back the login data, opens links in the system browser or asks a
 * subclass to open a native window, and closes the hosting window on the UI thread.
 * CloseWindowCompleted lets the host learn whether the page reported success.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using CefSharp;
using Common.CommonLibrary.Extensions;
using Common.Log;
using Common.Model.Login;
using CommonLibrary.CefSharp;
using CommonLibrary.CefSharp.Model;
using Newtonsoft.Json.Linq;

namespace RalneNix.BoundObjects
{
    public class QaBoundObject : AbstractBoundObject
    {
        public Action<bool> CloseWindowCompleted { get; set; }

        public LoginInfo LoginInfo { get; set; }

        public virtual void GetUserInfo(string options, IJavascriptCallback callback)
        {
            // LoginJson is deserialized into a plain object so the page receives structured data
            // rather than a string.
            callback.NotifySuccess(LoginInfo.LoginJson.JsonDeserializeObject<object>());
        }

        /// <summary>
        /// 打开新窗口
        /// </summary>
        public void OpenWindow(string options, IJavascriptCallback callback)
        {
            var param = options.JsonDeserializeObject<OpenWindowParam>();
            if (param == null)
            {
                callback.NotifyFail(null, "打开失败，参数错误");
                return;
            }

            try
            {
                switch (param.Type)
                {
                    case OpenWindowType.External:
                        // Only absolute http or https addresses reach Process.Start; anything else
                        // throws in GetWebUrl and is reported as a failed open.
                        Process.Start(GetWebUrl(param.Url));
                        break;
                    case OpenWindowType.Native:

                        // The base OpenNativeWindow does nothing; subclasses forward the request
                        // to their OpenWindow action.
                        OpenNativeWindow(param.Data.JsonDeserializeObjectFromObject<OpenWindowData>(), param.Url);
                        break;
                    default:
                        // An undefined Type value throws and is reported as a failure, while a
                        // defined value without its own case still reports success.
                        if (!Enum.IsDefined(typeof(OpenWindowType), param.Type))
                            throw new ArgumentOutOfRangeException();
                        break;
                }

                callback.NotifySuccess(null, "打开成功");
            }
            catch (Exception ex)
            {
                ComLogHelper.Error(ex);
                callback.NotifyFail(null, "打开失败");
            }
        }

        private static string GetWebUrl(string url)
        {
            if (Uri.TryCreate(url, UriKind.Absolute, out var uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                return uri.AbsoluteUri;
            }

            throw new ArgumentException("url");
        }

        /// <summary>
        /// 打开内嵌窗口
        /// </summary>
        protected virtual void OpenNativeWindow(OpenWindowData data, string url)
        {
        }


        /// <summary>
        /// 关闭窗口
        /// </summary>
        public void CloseWindow(string options, IJavascriptCallback callback)
        {
            h5Control.Dispatcher.Invoke(() =>
            {
                GetWindow().Close();

                // Empty options close the window without raising CloseWindowCompleted; otherwise a
                // missing success member counts as false.
                if (!string.IsNullOrEmpty(options))
                {
                    bool? isSuccess = JObject.Parse(options).GetValue("success")?.ToObject<bool>();
                    CloseWindowCompleted?.Invoke(isSuccess != null && isSuccess.Value);
                }

            });
        }
    }
}
