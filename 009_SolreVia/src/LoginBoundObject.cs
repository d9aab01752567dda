/*
 * Receives calls from the login web page and turns the first valid login result into an
 * authenticated session. SetUserInfo passes the page's JSON to LoginCompleted. LoginCompleted
 * parses it through TryGetLoginResult, then sets the service token, starts UploadMessageTransfer
 * and raises LoginSuccess. CloseWindow closes the hosting window on the UI thread. The _isLogin
 * flag makes any later login through the same instance do nothing.
 */
using MicroLecturerLive.ViewModel.Upload;
using Autofac;
using CommonLibrary.CefSharp;
using Common.Model.Login;
using Common.ServiceLocator;
using Common.ServiceWeb;
using Common.CommonLibrary.Extensions;
using System;
using System.Windows;
using CefSharp;
using SolreVia.Common;

namespace SolreVia
{
    class LoginBoundObject : AbstractBoundObject
    {
        /// <summary>
        /// This is set only after a result parses, so malformed JSON does not block a later valid
        /// attempt.
        /// </summary>
        private bool _isLogin = false;
        public event LoginSuccessHandel LoginSuccess;

        /// <summary>
        /// The callback argument is not used; only the JSON string is processed.
        /// </summary>
        public void SetUserInfo(String options, IJavascriptCallback callback)
        {
            LoginCompleted(options);
        }

        public void CloseWindow(string options, IJavascriptCallback callback)
        {
            Application.Current.Dispatcher.Invoke(() => {
                // Closing goes through the application dispatcher because a WPF window can only be
                // closed on the thread that owns it.
                this.GetWindow().Close();
            });
        }

        private async void LoginCompleted(string loginJson)
        {
            LoginInfo loginInfo;
            if (!TryGetLoginResult(loginJson, out loginInfo))
            {
                return;
            }
            if (_isLogin)
            {
                return;
            }
            _isLogin = true;
            // The token is set before the upload transfer starts and before subscribers hear of
            // the login. The cast requires the deserialized LoginResultParam to also be a
            // LoginToken; otherwise it throws.
            AutofacLocator.Current.Resolve<AbstractServiceBase>().InitToken(loginInfo.GetId(), ((LoginToken)loginInfo.Param).Token);
            AutofacLocator.Current.Resolve<UploadMessageTransfer>().Start();

            // This is raised on the caller's thread; CefSharpLogin moves it onto the UI thread.
            LoginSuccess?.Invoke((LoginResultParam)loginInfo.Param);
        }
        /// <summary>
        /// 获取登录信息
        /// </summary>
        /// <param name="loginJson"></param>
        /// <param name="loginInfo"></param>
        /// <returns></returns>
        public bool TryGetLoginResult(string loginJson, out LoginInfo loginInfo)
        {
            // loginInfo is null on the empty-input path, but it is a resolved, partly filled
            // instance when parsing fails or yields null.
            loginInfo = null;
            if (string.IsNullOrEmpty(loginJson))
            {
                return false;
            }
            loginInfo = AutofacLocator.Current.Resolve<LoginInfo>();
            try
            {

                loginInfo.LoginJson = loginJson;
                // A null Param gives false; any exception from deserialization is logged below and
                // also gives false.
                loginInfo.Param = loginInfo.LoginJson.JsonDeserializeObject<LoginResultParam>();
                return loginInfo.Param != null;
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
                return false;
            }
        }
    }
}
