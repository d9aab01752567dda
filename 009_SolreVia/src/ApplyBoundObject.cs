/*
 * Exposes methods to JavaScript in the embedded browser page: GetUserInfo returns the logged-in
 * user's data, and CloseWindow records the page's result and closes the hosting window. IsSuccess
 * keeps that result for the window to read after it has closed.
 */
using Autofac;
using CommonLibrary.CefSharp;
using Common.CommonLibrary.Extensions;
using CefSharp;
using Common.Model.Login;
using Common.ServiceLocator;
using Newtonsoft.Json.Linq;

namespace SolreVia
{
    public class ApplyBoundObject : AbstractBoundObject
    {
        public bool? IsSuccess { get; private set; }

        public ApplyBoundObject()
        {
        }

        public void GetUserInfo(string options, IJavascriptCallback callback)
        {
            // The options argument is ignored; the stored LoginJson string is deserialized and
            // handed to the page's callback.
            var loginInfo = AutofacLocator.Current.Resolve<LoginInfo>();

            callback.NotifySuccess(loginInfo.LoginJson.JsonDeserializeObject<object>());
            return;
        }

        public void CloseWindow(string options, IJavascriptCallback callback)
        {
            var param = JObject.Parse(options);
            //申请结果
            IsSuccess = param.GetValue("success")?.ToObject<bool>();
            // IsSuccess stays null when options has no "success" key; name and phone number are
            // copied only when it is true and UserInfo exists.
            if (IsSuccess.HasValue && IsSuccess.Value && Constant.LoginParam.UserInfo != null)
            {
                Constant.LoginParam.UserInfo.Name = param.GetValue("name").ToString();
                Constant.LoginParam.UserInfo.PhoneNumber = param.GetValue("phoneNumber").ToString();
            }
            var wnd = GetWindow();
            // The close goes through the window's Dispatcher because the page calls in from the
            // browser's side rather than on the window's thread.
            wnd.Dispatcher.Invoke(() =>
            {
                wnd.Close();
            });
        }
    }
}
