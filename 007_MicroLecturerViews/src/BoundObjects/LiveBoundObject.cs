/*
 * Object the live/learn page calls through CefSharp: it hands back the login data and passes the
 * page's requests for native windows (the live rooms) to OpenNativeWindow.
 */
using System;
using CefSharp;
using Common.CommonLibrary.Extensions;
using Common.Log;
using Common.Model.Login;
using CommonLibrary.CefSharp;
using CommonLibrary.CefSharp.Model;

namespace MicroLecturer.Views.BoundObjects
{
    public class LiveBoundObject : AbstractBoundObject
    {
        /// <summary>页面请求打开内嵌窗口（数据，地址）</summary>
        public event Action<OpenWindowData, string> OpenNativeWindow;

        public LoginInfo LoginInfo { get; set; }

        /// <summary>
        /// Sends the login JSON back as an object; with no LoginInfo or LoginJson the page still
        /// gets success, with null.
        /// </summary>
        public void GetUserInfo(string options, IJavascriptCallback callback)
        {
            callback.NotifySuccess(LoginInfo?.LoginJson?.JsonDeserializeObject<object>());
        }

        /// <summary>
        /// options must deserialize to a param of type Native; anything else, including null, fails
        /// at once without raising the event.
        /// </summary>
        public void OpenWindow(string options, IJavascriptCallback callback)
        {
            var param = options.JsonDeserializeObject<OpenWindowParam>();
            if (param == null || param.Type != OpenWindowType.Native)
            {
                callback.NotifyFail(null, "打开失败，参数错误");
                return;
            }
            try
            {
                // Success is reported even when no handler is subscribed; an exception from
                // converting Data or from a handler is logged and reported as failure.
                OpenNativeWindow?.Invoke(param.Data.JsonDeserializeObjectFromObject<OpenWindowData>(), param.Url);
                callback.NotifySuccess(null, "打开成功");
            }
            catch (Exception ex)
            {
                ComLogHelper.Error(ex);
                callback.NotifyFail(null, "打开失败");
            }
        }
    }
}
