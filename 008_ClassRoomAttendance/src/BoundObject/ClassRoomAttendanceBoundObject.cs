/*
 * Exposes methods that the embedded attendance web page calls through CefSharp, and raises .NET
 * actions that the hosting window supplies. ClassRoomAttendanceBoundObject gives the page the
 * selected course and class info. It turns page requests into the OpenScan, OpenHistoryRecord and
 * EditClassed actions. Through IsChangeStatus it tracks whether attendance changed since the page
 * last fetched the selection or was refreshed. Its base NormalBoundObject closes the hosting
 * window, opens http/https links in the system browser and returns the login JSON.
 * ScanSignInBoundObject subscribes to IM client messages in its constructor and forwards scan
 * sign-in commands to its page until ClosedCompleted unsubscribes it.
 */
using System;
using CommonLibrary.CefSharp;
using Common.CommonLibrary.FunctionControl;
using Common.CommonLibrary.Extensions;
using Autofac;
using CefSharp;
using Common.IM;
using Common.IM.Enums;
using Common.IM.TIMEnum;
using Common.IM.TIMEntity.Message;
using Common.IM.TIMEntity.Message.Elem;
using Common.IM.TIMEntity.SysMsg;
using Common.Log;
using Common.Model.Login;
using Common.ServiceLocator;
using Newtonsoft.Json.Linq;
using System.Diagnostics;
using System.Windows;
using CommonLibrary.CefSharp.Model;
using RalneNix.Models;

namespace ClassRoomAttendance.BoundObject
{
    /// <summary>
    /// 课堂考勤
    /// </summary>
    class ClassRoomAttendanceBoundObject : NormalBoundObject
    {
        /// <summary>
        /// Set by the view before the page loads and replaced after a course/class modification;
        /// GetSelectedCourseAndClassInfo hands it to the page unchanged.
        /// </summary>
        public SelectCourseClassInfo SelectInfo { get; set; }

        public Action<string> OpenScan { get; set; }

        public Action<string> OpenHistoryRecord { get; set; }

        public Action EditClassed { get; set; }


        /// <summary>
        /// 考勤状态是否已改变（改变课程班级后还原初始状态）
        /// </summary>
        public bool IsChangeStatus { get; private set; }

        /// <summary>
        /// The page passes JSON such as {"url":"/path"}; only the url property is forwarded to the
        /// view, and the callback argument is not used.
        /// </summary>
        public void OpenScanSignInWindow(string url, IJavascriptCallback callback)
        {
            OpenScan?.Invoke(GetUrl(url));
        }

        public void OpenHistoryRecordWindow(string url, IJavascriptCallback callback)
        {
            OpenHistoryRecord?.Invoke(GetUrl(url));
        }

        /// <summary>
        /// Only raises the flag; the view reads it to decide whether to warn that changing the
        /// course or class clears attendance results.
        /// </summary>
        public void ChangeAttendanceStatus(string options, IJavascriptCallback callback)
        {
            IsChangeStatus = true;
        }

        /// <summary>
        /// 编辑班级
        /// </summary>
        public void EditClass(string options, IJavascriptCallback callback)
        {
            EditClassed?.Invoke();
        }

        /// <summary>
        /// Parses the JSON and reads its url property dynamically; a missing property yields null,
        /// and text that is not valid JSON makes JObject.Parse throw.
        /// </summary>
        private string GetUrl(string urlJson)
        {
            dynamic obj = JObject.Parse(urlJson);
            return (string)obj.url;
        }

        /// <summary>
        /// Replies with the current selection and then clears IsChangeStatus, so a page that has
        /// just fetched the selection counts as unchanged.
        /// </summary>
        public void GetSelectedCourseAndClassInfo(string options, IJavascriptCallback callback)
        {
            callback.NotifySuccess(SelectInfo);
            InitChangeAttendanceStatus();
        }

        /// <summary>
        /// 刷新扫码签到状态
        /// </summary>
        public void RefreshScanSignInStatus()
        {
            // Tells the page to re-read scan sign-in results; the flag is reset as it is after a
            // fresh fetch.
            h5Control.Browser.NotifyEvent("refreshScanSignInStatus");
            InitChangeAttendanceStatus();
        }

        private void InitChangeAttendanceStatus()
        {
            IsChangeStatus = false;
        }


    }

    class NormalBoundObject : AbstractBoundObject
    {
        /// <summary>
        /// Receives the page's "success" value, or null when the page sent none, just before the
        /// window closes; being a public delegate field, handlers are combined with +=.
        /// </summary>
        public Action<bool?> CloseWindowed;
        public void CloseWindow(string options, IJavascriptCallback callback)
        {
            // For options such as {"success":true}; a missing key gives null rather than false.
            var isSuccess = JObject.Parse(options).GetValue("success")?.ToObject<bool>();
            CloseWindowed?.Invoke(isSuccess);
            CloseWindow();
        }

        protected void CloseWindow()
        {
            // Page calls can arrive off the UI thread, so the close is marshalled through the
            // control's Dispatcher.
            h5Control.Dispatcher.Invoke(() =>
            {
                this.GetWindow().Close();
            });
        }

        public void OpenWindow(string options, IJavascriptCallback callback)
        {
            var h5Param = options.JsonDeserializeObject<OpenWindowParam>();
            // A null deserialization result is reported to the page as a parameter error.
            if (h5Param == null)
            {
                callback.NotifyFail(null, "打开失败，参数错误");
                return;
            }
            try
            {
                // Only the System type launches anything; every other type reports success without
                // opening a window.
                if ((OpenWindowType)h5Param.Type == OpenWindowType.System)
                {
                    // Only absolute http or https URLs reach Process.Start, so file paths and
                    // other schemes are refused with a parameter error.
                    if (!IsWebUrl(h5Param.Url))
                    {
                        callback.NotifyFail(null, "打开失败，参数错误");
                        return;
                    }
                    Process.Start(h5Param.Url);
                }
                callback.NotifySuccess(null, "打开成功");
            }
            catch (Exception exception)
            {
                ComLogHelper.Error(exception);
                callback.NotifyFail(null, "打开失败");
            }
        }

        private static bool IsWebUrl(string url)
        {
            Uri uri;
            return Uri.TryCreate(url, UriKind.Absolute, out uri)
                   && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }

        public virtual void GetUserInfo(string options, IJavascriptCallback callback)
        {
            // Resolves the login info from the container on each call and sends LoginJson
            // deserialized to an object, so the page receives a JSON structure rather than a
            // string.
            var loginInfo = AutofacLocator.Current.Resolve<LoginInfo>();
            callback.NotifySuccess(loginInfo.LoginJson.JsonDeserializeObject<object>());
        }


    }

    class ScanSignInBoundObject : NormalBoundObject, IFunctionEntity
    {
        private readonly IMClient _imClient;

        /// <summary>
        /// The IM client keeps a reference to this object through the event until ClosedCompleted
        /// removes the handler.
        /// </summary>
        public ScanSignInBoundObject()
        {
            _imClient = AutofacLocator.Current.Resolve<IMClient>();
            _imClient.ReceiveMessage += ImClientOnReceiveMessage;
        }

        /// <summary>
        /// Checks every element of the message; only custom elements whose data is Validation with
        /// the OpenScanSignIn command are forwarded, each as its own page event.
        /// </summary>
        private void ImClientOnReceiveMessage(Message msg)
        {
            foreach (var elem in msg.Elems)
            {
                if (elem.Type != TIMElemType.Custom) continue;
                var data = (elem as CustomElem).GetData();
                if (data?.Type == CustomDataType.Validation)
                {
                    IMSysCustomMsg body = data.GetBody<IMSysCustomMsg>();
                    if (body.CommandType == ServerCommandType.OpenScanSignIn)
                    {
                        NotifyMessage(body.CustomContent);
                    }
                }
            }
            
        }

        private void NotifyMessage(string msg)
        {
            h5Control.Browser.NotifyEvent("receiveSignInMessage", msg.JsonSerializeObject());
        }

        public void NotifyCloseMessage()
        {
            // Asks the page to finish and close; the view's Closing handler keeps the window open
            // while it waits for the page to call CloseWindow.
            h5Control.Browser.NotifyEvent("receiveCloseWindowMessage");
        }

        public void ClosedCompleted()
        {
            _imClient.ReceiveMessage -= ImClientOnReceiveMessage;
        }

        /// <summary>
        /// Reports success through CloseWindowed before closing, so the view's Closing handler has
        /// already marked the close as real and does not cancel it.
        /// </summary>
        public void CloseEntity()
        {
            CloseWindowed(true);
            CloseWindow();
        }
    }
}
