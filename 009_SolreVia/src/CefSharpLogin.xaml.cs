/*
 * Hosts the HTML login page in a CefSharp browser control and passes a successful login on to its
 * own subscribers on the UI thread. A LoginBoundObject taken from the Autofac container drives the
 * page: it is given the browser control and the login URL, and it reports success back through
 * LoginBoundOnLoginSuccess.
 */
using System.Windows;
using System.Windows.Controls;
using CommonLibrary.CefSharp.Controls;
using Common.Model.Login;
using Common.CommonLibrary;
using Common.ServiceLocator;
using Autofac;
using SolreVia.Common;
using Mvvm.Common.WindowExtensions;

namespace SolreVia
{
    /// <summary>
    /// CefSharpLogin.xaml 的交互逻辑
    /// </summary>
    public partial class CefSharpLogin : Window
    {
        public event LoginSuccessHandel LoginSuccess;

        public CefSharpLogin()
        {
            InitializeComponent();
            this.RegisterTitle("BrTitle");
            this.RegisterCloseButton("BtnClose");
            // The bound object comes from the container, so whether each window gets a fresh
            // instance depends on how it is registered there.
            var loginBoundObject = AutofacLocator.Current.Resolve<LoginBoundObject>();  
            loginBoundObject.Init(H5Control , GetLoginUrl());
            loginBoundObject.LoginSuccess += LoginBoundOnLoginSuccess;
        }

        private void LoginBoundOnLoginSuccess(LoginResultParam param)
        {
            // Invoke runs the handlers on the application's UI thread, whatever thread the bound
            // object raised the event on.
            App.Current.Dispatcher.Invoke(() => {
                LoginSuccess?.Invoke(param);
            });
        }

        private string GetLoginUrl()
        {
            // The page address is Constant.H5Url followed by the fixed login path.
            return Constant.H5Url + "/login/index.html";
        }

        public void ShowWindow()
        {
            this.Show();
        }
    }

}
