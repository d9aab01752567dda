/*
 * Wires the IM connection manager's login and logout events to the IM client, and reacts when the
 * account is signed in elsewhere. Start must run before anything happens, since it subscribes the
 * manager's LoginIM and LogoutIM events and the client's OtherPlaceLogin event. Login runs as a
 * chain: end any existing session, fetch the IM config, request a user sign for the current IM id,
 * initialise IMManager with the config's SdkAppId, then log in. The chain returns false at the
 * first step that fails. Every service is resolved from AutofacLocator when it is needed.
 */
using System.Threading.Tasks;
using Autofac;
using Common.CommonLibrary.Extensions;
using Common.CommonLibrary.FunctionControl;
using Common.IM;
using Common.Model.Login;
using Common.ServiceLocator;

namespace SolreVia.Common.IMLoginManager
{
    public class IMFunctionManger
    {
        private readonly FunctionEntityManager _functionEntityManager;
        private readonly IMConnectEntityManager _manger;

        public IMFunctionManger(FunctionEntityManager functionEntityManager, IMConnectEntityManager manger)
        {
            _functionEntityManager = functionEntityManager;
            _manger = manger;
        }

        /// <summary>
        /// Each call adds another set of subscriptions, so calling it twice would run every handler
        /// twice.
        /// </summary>
        public void Start(System.Func<DragWindow> getWindow)
        {
            _manger.LoginIM += MangerOnLoginIM;
            _manger.LogoutIM += MangerOnLogoutIM;

            var imClient = AutofacLocator.Current.Resolve<IMClient>();
            // getWindow is called when the event fires, not here, so the window that exists at
            // that moment is the one used.
            imClient.OtherPlaceLogin += () => ImClientOnOtherPlaceLogin(getWindow);
        }

        private Task<bool> MangerOnLogoutIM()
        {
            return LogoutIm();
        }

        private Task<bool> MangerOnLoginIM()
        {
            return LoginIm();
        }

        private void ImClientOnOtherPlaceLogin(System.Func<DragWindow> getWindow)
        {
            var window = getWindow();
            // UserLogout and the dialog touch WPF objects that belong to the window's thread, so
            // this work is queued onto its dispatcher.
            window.Dispatcher.InvokeAsync(async () =>
            {
                window.UserLogout(false);
                DialogHelper.ShowDialog("你的帐号已在其他微讲师产品登录，已被迫下线。若非本人操作，请尽快修改密码。", "下线提示", true, false, okText: "确定", cancelText: "取消", window: window);
            });
        }
        private static async Task<bool> LoginIm()
        {
            IMClient imClient = AutofacLocator.Current.Resolve<IMClient>();
            // Any existing session is ended first, so the new login starts from a logged-out
            // client.
            if (imClient.IsLogin)
            {
                await imClient.Logout();
            }

            var imService = AutofacLocator.Current.Resolve<global::Common.IM.IService.IIMService>();
            var imConfigInfo = await imService.GetConfigInfo();
            if (imConfigInfo is null)
            {
                return false;
            }

            var loginInfo = AutofacLocator.Current.Resolve<LoginInfo>();
            // The same GetIMId value is used both to get the sign and to log in.
            var userSign = await imService.GetUserSign(loginInfo.GetIMId());

            if (userSign.IsNullOrEmpty())
            {
                return false;
            }

            var isInit = IMManager.Init(imConfigInfo.SdkAppId);
            if (!isInit)
            {
                return false;
            }

            var isLogin = await imClient.Login(loginInfo.GetIMId(), userSign);
            if (!isLogin)
            {
                return false;
            }
            return true;
        }

        private static async Task<bool> LogoutIm()
        {
            IMClient imClient = AutofacLocator.Current.Resolve<IMClient>();
            return await imClient.Logout();
        }
    }
}
