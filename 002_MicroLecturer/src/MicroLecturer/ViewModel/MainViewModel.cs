/*
 * Runs the main window of a messaging client. On load it fetches configuration, initializes the IM
 * SDK and logs in, then reads course groups and local chats into child view models. Incoming SDK
 * messages are moved onto the UI dispatcher and filtered by HandPlatformMessage; the rest go to
 * the course, conversation, user-group and notify view models. Requests from the UI, such as
 * opening a module or conversation, changing online status or reloading, arrive as Messenger
 * tokens registered in RegisterEvent. CloseCompleted removes the Messenger and SDK subscriptions
 * and unregisters the child models.
 */
using Autofac;
using Common.CommonLibrary.Utils;
using Common.IM.IService;
using Common.IM.Model;
using Common.IM.TIMEntity.Message;
using Common.IM.TIMEntity.Message.Elem;
using Common.IM.TIMEntity.UserProfile;
using Common.IM.TIMEnum;
using Common.Log;
using Common.Mvvm;
using Common.Mvvm.Model;
using Common.ServiceLocator;
using DialogView;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using IMControl.Helper;
using IMControl.Model;
using MicroLecturer.Model;
using MicroLecturer.Model.Enums;
using MicroLecturer.ViewModel.UserControlViewModel;
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using MicroLecturer.IServices;
using Common.Model.Login;
using RalneNix;
using RalneNix.Enums;
using RalneNix.ViewModels;

namespace MicroLecturer.ViewModel
{
    /// <summary>
    /// MainView的模型
    /// </summary>
    public class MainViewModel : VModelBase, IViewLoaded, IViewClose, IViewCloseCompleted
    {
        /// <summary>
        /// Provides IMBase (SDK events, login state, logout), SDK initialization, login and the
        /// current user's profile.
        /// </summary>
        private readonly ITIMServercs _iIMServercs;
        /// <summary>
        /// Used for server-side data: the configuration info and the user signatures needed for SDK
        /// and REST logins.
        /// </summary>
        private readonly IIMService _iTestIMServercs;
        /// <summary>
        /// Resolved from the container the first time CombinConvList runs; message handling reaches
        /// it afterwards.
        /// </summary>
        private CourseListViewModel courseGroupModel;
        private MessageConvListViewModel convModel;
        private UserGroupViewModel groupModel;
        private SysMessageListViewModel sysMessageModel;
        private AppModelBarViewModel _appModelViewModel;
        /// <summary>
        /// Backs IsMessageModel; true while the chat module is the current app module.
        /// </summary>
        private bool _isMessageModel = false;//是否为聊天主界面
        /// <summary>
        /// Three states exposed through IsInitComplted: null before any login attempt, false while
        /// a login and data load are running, true once CombinConvList has finished.
        /// </summary>
        private bool? isInitCompleted = null;

        public MainViewModel(ITIMServercs iIMServercs, IIMService iTestIMServercs)
        {
            _iIMServercs = iIMServercs;
            _iTestIMServercs = iTestIMServercs;
            // The SDK events are subscribed at construction, before the view loads; CloseCompleted
            // detaches the same three handlers.
            RegistIMEvent();
        }

        /// <summary>
        /// 问答模型
        /// </summary>
        public QaAnswerModel QaModel
        {
            get
            {
                return qaModel;
            }

            set
            {
                // The name passed to Set must match the property name so that bindings refresh;
                // the other properties follow the same pattern.
                Set("QaModel", ref qaModel, value);
            }
        }


        /// <summary>
        /// 是否是聊天页面
        /// </summary>
        public bool IsMessageModel
        {
            get
            {
                return _isMessageModel;
            }

            set
            {
                Set("IsMessageModel", ref _isMessageModel, value);
            }
        }

        /// <summary>
        /// 应用模块条模型
        /// </summary>
        public AppModelBarViewModel AppModelBarViewModel
        {
            get
            {
                return _appModelViewModel;
            }

            set
            {
                Set("AppModelBarViewModel", ref _appModelViewModel, value);
            }
        }
        /// <summary>
        /// 群组实体模型
        /// </summary>
        public MessageConvListViewModel MessageConvListViewModel
        {
            get
            {
                return convModel;
            }

            set
            {
                Set("MessageConvListViewModel", ref convModel, value);
            }
        }

        /// <summary>
        /// 所有人
        /// </summary>
        public UserGroupViewModel GroupAllViewModel
        {
            get
            {
                return groupModel;
            }

            set
            {
                Set("GroupAllViewModel", ref groupModel, value);
            }
        }

        public SysMessageListViewModel SysMessageViewModel
        {
            get
            {
                return sysMessageModel;
            }

            set
            {
                Set("SysMessageViewModel", ref sysMessageModel, value);
            }
        }

        /// <summary>
        /// 提醒模型
        /// </summary>
        public NotifyViewModel NotifyViewModel
        {
            get
            {
                return _notifyViewModel;
            }

            set
            {
                Set("NotifyViewModel", ref _notifyViewModel, value);
            }
        }




        #region interface IViewClose
        /// <summary>
        /// Implemented explicitly, so it is reachable only through an IViewClose reference.
        /// </summary>
        IViewCloseModel IViewClose.CloseModel { get; set; }
        public ICommand MaxCommand { get; set; }
        public ICommand MinCommand { get; set; }
        public ICommand HideCommand { get; set; }
        private QaAnswerModel qaModel;
        private NotifyViewModel _notifyViewModel;

        /// <summary>
        /// 设置提醒模型
        /// </summary>
        /// <param name="notifyModel"></param>
        public void SetNotifyViewModel(NotifyViewModel notifyModel)
        {
            // Assigns the backing field directly, so unlike the NotifyViewModel setter it raises
            // no property-change notification.
            _notifyViewModel = notifyModel;
        }
        #endregion

        #region protect interface method

        protected override void RegisterEvent()
        {
            base.RegisterEvent();
            // Each window command ignores its parameter and goes through SetMainWinStatus, which
            // broadcasts a WindowsStatus on the SetMainWindowsStatus token.
            this.MaxCommand = new RelayCommand<object>(SetMainWinMax);
            this.MinCommand = new RelayCommand<object>(SetMainWinMin);
            this.HideCommand = new RelayCommand<object>(SetMainWinHide);

            // Created here so that QaModel is non-null before LoadedAsync, OpenAppModel and
            // HandPlatformMessage use it.
            this.QaModel = new QaAnswerModel();

            //设置应用模块
            Messenger.Default.Register<AppModel>(this, MessengTokenOfUI.OpenAppModel, OpenAppModel);
            //设置在线状态
            Messenger.Default.Register<UserNetStatus>(this, MessengTokenOfUI.SetUserNetStatus, SetUserNetStatus);
            //重新加载消息
            Messenger.Default.Register<string>(this, MessengTokenOfUI.ReLoadData, str => LoadedAsync());

            //打开会话
            Messenger.Default.Register<string>(this, MessengTokenOfUI.OpenConv, convid =>
            {
                // Opening a conversation selects it, marks it read in the notifications, and
                // switches the module bar to MyMessage only when the chat view is not already
                // showing.
                this.MessageConvListViewModel.ConvChangedById(convid);
                this.NotifyViewModel?.HasReadConv(convid);
                if (IsMessageModel == false)
                {
                    this.AppModelBarViewModel.CurrentUseModel = AppModel.MyMessage;
                    this.IsMessageModel = true;
                }
            });

        }

        protected override void Initialize()
        {
            base.Initialize();
            //初始化目录
            string pData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\elletia" + "\\WJSmessenger" + "\\";
            // Builds the on-disk layout under roaming AppData: a root folder, images\ with
            // thumbimgs\ below it, headers\ for avatars, and files\.
            CommonDataHelper.UserDataSaveDir = pData;
            CommonDataHelper.ImageSaveDir = pData + "images\\";
            string thumbPath = CommonDataHelper.ImageSaveDir + "thumbimgs\\";
            string headerDir = pData + "headers\\";
            HeaderHelper.Instance.SetFileUrl(headerDir);
            IoHelper.CreateDirectory(thumbPath);
            IoHelper.CreateDirectory(headerDir);
            IoHelper.CreateDirectory(pData + "files\\");
        }

        #endregion

        #region private method
        //注册IM事件
        private void RegistIMEvent()
        {
            // Without the service or its IMBase, no handlers are attached; CloseCompleted checks
            // the same condition before detaching.
            if (_iIMServercs == null || _iIMServercs.IMBase == null)
            {
                return;
            }
            _iIMServercs.IMBase.ReceiveMessage += IMBase_ReceiveMessage;
            _iIMServercs.IMBase.NetworkStatusChanged += IMBase_NetworkStatusChanged;
            this._iIMServercs.IMBase.ConvEvent += IMBase_ConvChanged;
        }

        /// <summary>
        /// 加载服务器群组数据
        /// </summary>
        public async void LoadedAsync()
        {
            // Used for the first load and again for every ReLoadData message, whose string payload
            // is ignored. The order is fixed: configuration, then TimInit with its SdkAppId, then
            // Login, then the admin REST setup, then the QA refresh.
            this.ShowLoader("正在加载数据...");
            ComLogHelper.Debug($"#194# LoadedAsync IMUseType={CommonDataHelper.IMUseType}", null);
            var configInfo = await _iTestIMServercs.GetConfigInfo();
            // A missing configuration stops the load before SDK initialization and hides the
            // loader.
            if (configInfo == null)
            {
                ComLogHelper.Info(this.GetType(), "从WJS获取 配置失败....");
                HideLoader();
                return;
            }
            var appid = configInfo.SdkAppId;
            // Login runs only if SDK initialization with this app id succeeds.
            var isinit = _iIMServercs.TimInit(appid);
            ComLogHelper.Info(this.GetType(), $"#登录开始....isInit={isinit}");
            if (isinit)
            {

                try
                {
                    bool loginsr = await Login();
                    // A failed login is treated as fatal: a dialog is shown, then "exitapp" is
                    // sent on ExitMain to close the application.
                    if (!loginsr)
                    {
                        HideLoader();
                        DialogHelper.ShowDialog("获取用户信息失败，请重新登录。");
                        //退出APP
                        Messenger.Default.Send<object>("exitapp", MessengTokenOfUI.ExitMain);
                        return;
                    }
                    // The admin REST service is set up after the user login, using a signature
                    // fetched for its own AdminUserId and the app id as a string.
                    var servicereset = AutofacLocator.Current.Resolve<ITimRestAPI>();
                    var sign = await _iTestIMServercs.GetUserSign(servicereset.AdminUserId);
                    servicereset.Init(appid.ToString(), sign);
                    // After login the QA model is pointed at the TORDENEX source and refreshed.
                    if (this.QaModel != null)
                    {
                        this.QaModel.Soursetype = QaSourceType.TORDENEX;
                        this.QaModel.UpdateData();
                    }

                }
                catch (Exception ex)
                {
                    ComLogHelper.Error("#243#login failed#", ex);
                }
            }
            else
            {
                // When initialization fails, the loader stays up and its text is replaced by the
                // failure message.
                ShowLoader("IM初始化失败");
            }
        }

        /// <summary>
        /// 窗口激活状态改变
        /// </summary>
        /// <param name="active"></param>
        public void WindowActiveed(bool active = true)
        {
            // The ID is null when no conversation is selected, so there is nothing to mark as
            // read.
            string convid = MessageConvListViewModel.SelectedConvVO?.ID;
            if (convid == null)
            {
                return;
            }
            // On window activation the selected conversation is marked read again and reselected,
            // so messages that arrived while the window was inactive count as seen.
            this.NotifyViewModel?.HasReadConv(convid);
            this.MessageConvListViewModel.ConvChangedById(convid);
        }

        private void OpenAppModel(AppModel appModel)
        {
            // Choosing MyMessage reloads the conversation list through CombinConvList without
            // awaiting it; other modules clear IsMessageModel.
            IsMessageModel = appModel == AppModel.MyMessage;
            if (IsMessageModel)
            {
                CombinConvList();
                return;
            }
            switch (appModel)
            {
                case AppModel.MyFace:
                    {
                        // The QA dialog opens only when MyFace is chosen while Ctrl is held. Ctrl
                        // plus MyFace refreshes QaModel and shows the dialog; a plain MyFace
                        // selection does nothing here.
                        if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                        {
                            QaModel.UpdateData();
                            RalneNixHelper.ShowQaAnswerViewDialog(QaModel);
                        }
                        break;
                    }
                case AppModel.USER_OperationLog:
                case AppModel.SetApp:
                case AppModel.None:
                default:
                    break;
            }
        }

        /// <summary>
        /// 设置用户网络状态
        /// </summary>
        /// <param name="userNetStatus"></param>
        private async void SetUserNetStatus(UserNetStatus userNetStatus)
        {
            // Online repeats the whole Login flow and ignores its result. Offline logs out of the
            // SDK and calls OffLineUI only when the logout returns SUCC.
            switch (userNetStatus)
            {
                case UserNetStatus.Online:
                    await Login();
                    break;
                case UserNetStatus.Offline:
                    CommResultInfo logout = await _iIMServercs.IMBase.Logout();
                    if (logout.ErrCode == TIMErrCode.SUCC)
                    {
                        OffLineUI();
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 离线状态下
        /// </summary>
        private void OffLineUI()
        {
        }

        /// <summary>
        /// 在线状态
        /// </summary>
        private void OnLineUI()
        {
            // Reached from the SDK OnConnect status. It restores the notifier's online state,
            // removes the grey header image and marks the conversation list online.
            _notifyViewModel.SetNotifyOnLineStatus(true);
            AppModelBarViewModel.SetUserHeaderImageGray(false);
            this.MessageConvListViewModel.SetOnlineStatus(UserNetStatus.Online);
        }

        
        /// <summary>
        /// 处理平台消息
        /// </summary>
        /// <param name="msg"></param>
        /// <returns>true:处理过了,false:不需要处理</returns>
        private bool HandPlatformMessage(Message msg)
        {
            // Returning true means the message is consumed and IMBase_ReceiveMessage stops. Only
            // the first element of the message decides this.
            var firstElem = msg.Elems.FirstOrDefault();
            bool isHandOver = false;
            // Custom messages with empty data are passed on, returning false. Custom messages in
            // the "command_admin" conversation are always consumed.
            if (firstElem.Type == TIMElemType.Custom)
            {
                //自定义
                CustomElem customElem = firstElem as CustomElem;
                if (customElem.Data == null || customElem.Data.Length < 1)
                {
                    return false;
                }
                if (msg.ConvId.Equals("command_admin"))
                {
                    //后台消息通知
                    //问答提问
                    try
                    {
                        // A classQA payload is dropped while a live session is open. Otherwise it
                        // is inserted, and if insertion succeeds and activation is pending, the
                        // main window is activated once and the flag is cleared.
                        if (this.qaModel != null && customElem.Data.Contains("classQA"))
                        {
                            if (CommonDataHelper.IsOpenLive)
                            {
                                return true;
                            }
                            isHandOver = QaModel.InsertItem(customElem.Data);
                            if (isHandOver && this.QaModel.IsNeedActiveWindow)
                            {
                                Messenger.Default.Send(WindowsStatus.Active, MessengTokenOfUI.SetMainWindowsStatus);
                                this.QaModel.IsNeedActiveWindow = false;
                            }
                        }
                        // Any other command_admin payload, and any exception raised while handling
                        // one, is also consumed so it never reaches the chat lists.
                        isHandOver = true;
                    }
                    catch (Exception ex)
                    {
                        ComLogHelper.Error("#340#qa error#", ex);
                        isHandOver = true;
                    }
                }
            }
            else if (firstElem.Type != TIMElemType.Sound &&
                   firstElem.Type != TIMElemType.AppVideo)
            {
                //中间变量消息不处理
                if (msg.ConvId.StartsWith("Teach_") ||
                    msg.ConvId.StartsWith("Double_") ||
                    msg.ConvId.StartsWith("Imitate") ||
                    msg.ConvId.StartsWith("WS_"))
                {
                    isHandOver = true;
                }
                else if (msg.ConvType == TIMConvType.Group)
                {
                    //检查是否课程消息
                    string convid = msg.ConvId;
                    // Group messages continue only when the course list knows the group.
                    var item = this.courseGroupModel.GetCourseInfoBy(convid);
                    if(item == null)
                    {
                        isHandOver = true;
                    }
                }
            }
            return isHandOver;
        }
        /// <summary>
        /// 收到消息
        /// </summary>
        /// <param name="msg"></param>
        private void IMBase_ReceiveMessage(Message msg)
        {
            // SDK callbacks can arrive off the UI thread, so all view model updates are queued on
            // the dispatcher; exceptions are logged inside the queued action.
            DispatcherHelper.InvokeAsync(() =>
            {
                try
                {
                    ComLogHelper.Debug(this.GetType(), "#322#receive msg#" + msg);
                    if (HandPlatformMessage(msg))
                    {
                        return;
                    }
                    // Messages sent by this user skip the course and conversation updates but
                    // still reach the user-group list.
                    if (!msg.IsFromSelf)
                    {
                        this.courseGroupModel?.SetMessage(msg);
                        //处理会话列表
                        convModel.SetMessage(msg);
                    }

                    //处理用户列表
                    groupModel.SetMessage(msg);



                    //如果不是自己发的消息，并且消息类型为群组 进行提示
                    if (msg.IsFromSelf == false)
                    {
                        if (msg.ConvType == TIMConvType.Group)
                        {
                            // The notification shows unless the chat view is open on this very
                            // conversation with the window visible. Chat open on group A, message
                            // from A, window shown: false; the same while minimized: true.
                            NotifyViewModel.IsNotify = !(IsMessageModel && convModel.SelectedConvVO?.ID == msg.ConvId) || CommonDataHelper.MainViewIsMinOrHide;
                            _notifyViewModel.SetMessage(msg);
                        }
                    }

                    // While the main window is minimized or hidden, the total unread count is
                    // broadcast after every message that passes the filter.
                    if (CommonDataHelper.MainViewIsMinOrHide)
                    {
                        //最小化并且隐藏，需要提示数
                        int tCount = MessageConvListViewModel.UnReadTotalCount;
                        Messenger.Default.Send<int>(tCount, MessengTokenOfUI.NotifyUnReadMsgCount);
                    }

                }
                catch (Exception ex)
                {
                    ComLogHelper.Error(ex);
                }
            });

        }

        /// <summary>
        /// 会话发送变更的回调
        /// </summary>
        /// <param name="evt"></param>
        /// <param name="conv"></param>
        private void IMBase_ConvChanged(TIMConvEvent evt, ConvInfo conv)
        {
            // Conversation events are forwarded only once the conversation list model exists.
            if (convModel != null)
            {
                convModel.IMConvCallback(evt, conv);
            }
        }

        /// <summary>
        /// 设置主窗口最大化
        /// </summary>
        /// <param name="obj"></param>
        private void SetMainWinMax(object obj)
        {
            SetMainWinStatus(WindowsStatus.Max);
        }

        /// <summary>
        /// 设置主窗口最小化
        /// </summary>
        /// <param name="obj"></param>
        private void SetMainWinMin(object obj)
        {
            SetMainWinStatus(WindowsStatus.Min);
        }
        /// <summary>
        /// 设置主窗口隐藏
        /// </summary>
        /// <param name="obj"></param>
        private void SetMainWinHide(object obj)
        {
            SetMainWinStatus(WindowsStatus.Hide);
        }
        /// <summary>
        /// 平台网络状态监听
        /// </summary>
        /// <param name="obj"></param>
        private void IMBase_NetworkStatusChanged(TIMNetworkStatus obj)
        {
            // Only OnConnect counts as online; every other status goes to OffLineUI.
            ComLogHelper.Debug(GetType(), $"#NetworkStatusChanged## status={obj}");
            switch (obj)
            {
                case TIMNetworkStatus.OnConnect:
                    OnLineUI();
                    break;
                default:
                    OffLineUI();
                    break;
            }

        }


        /// <summary>
        /// 登录IM
        /// </summary>
        /// <returns></returns>
        private async Task<bool> Login()
        {
            // The flag is set to false at the start of each login and only becomes true when
            // LoginOK reaches CombinConvList. An already logged-in SDK skips signing and goes
            // straight to LoginOK.
            isInitCompleted = false;
            LoginInfo logininfo = Common.ServiceLocator.AutofacLocator.Current.Resolve<LoginInfo>();
            if (_iIMServercs.IMBase.IsLogin)
            {
                await LoginOK(logininfo);
                return true;
            }
            bool IsSuccess = true;
            try
            {
                string uid = logininfo.GetIMId();
                ComLogHelper.Info(this.GetType(), $"#登录IM开始#1....imuid={uid},platformId={logininfo.GetId()}");
                // An empty IM id returns false without contacting the server; LoadedAsync then
                // shows its failure dialog and exits.
                if (string.IsNullOrEmpty(uid))
                {
                    ComLogHelper.Info(this.GetType(), $"#此用户的TIM-ID为空了#platformid={logininfo.GetId()}");
                    return false;
                }
                // The signature fetch and the SDK login are timed separately for the debug logs.
                Stopwatch watch = new Stopwatch();
                watch.Start();
                var sign = await _iTestIMServercs.GetUserSign(uid);
                watch.Stop();
                ComLogHelper.Debug($"#Tencent IM 获取签名,time(msg)={watch.ElapsedMilliseconds}#");

                watch.Restart();
                var login = await _iIMServercs.TimLoginAsync(uid, sign);

                watch.Stop();
                ComLogHelper.Debug($"#Tencent IM 登录结果,code={login.ErrCode},desc={login.ErrDesc},time(msg)={watch.ElapsedMilliseconds}#");

                // LoginOK's own result is not used, so the return value reflects only the SDK
                // login code.
                if (login.ErrCode == TIMErrCode.SUCC)
                {
                    await LoginOK(logininfo);
                }
                else
                {
                    IsSuccess = false;
                    ComLogHelper.Info(this.GetType(), "#登录出错了#");
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the signature fetch, the login or LoginOK all become a false
                // result.
                IsSuccess = false;
                ComLogHelper.Error("#568#im login error#", ex);
            }

            return IsSuccess;
        }


        /// <summary>
        /// 登录成功后
        /// </summary>
        private async Task<bool> LoginOK(LoginInfo loginInfo)
        {
            // Requires _notifyViewModel to have been assigned before login, through
            // SetNotifyViewModel or the property.
            _notifyViewModel.SetNotifyOnLineStatus(true);
            UserProfile userInfo = this._iIMServercs.CurrentUser;
            Stopwatch watch1 = new Stopwatch();
            watch1.Start();
            if (userInfo != null)
            {
                // A profile without a face URL takes the image path from the login parameters so
                // that the header can render.
                if (string.IsNullOrEmpty(userInfo.FaceUrl))
                {
                    userInfo.FaceUrl = loginInfo.Param.UserInfo.ImagePath;
                }

                // The platform login name wins; the IM nickname is used only when GetUserName
                // returns null, so an empty name is kept.
                AppModelBarViewModel.FullUserName = loginInfo.GetUserName() ?? userInfo.NickName;
                AppModelBarViewModel.UserHeaderImage = HeaderHelper.Instance.GetUserImageSource(userInfo, UserIconInfo.UserState.Online, UserIconInfo.ImageSize.UId, false);
                watch1.Stop();
                ComLogHelper.Debug($"#594-1###load user info# useTime(ms)={watch1.ElapsedMilliseconds}");
            }
            watch1.Restart();
            //读取会话列表
            bool loadSuccessed = await this.CombinConvList();
            watch1.Stop();
            ComLogHelper.Debug($"#594-2###load user data complete# useTime(ms)={watch1.ElapsedMilliseconds}");
            return loadSuccessed;
        }

        private async Task<bool> CombinConvList()
        {
            // Resolved once and reused for later reloads and for message filtering.
            if (courseGroupModel == null)
            {
                courseGroupModel = AutofacLocator.Current.Resolve<CourseListViewModel>();
            }

            try
            {
                // Course groups are read first because the local chat reader takes the resulting
                // list as input.
                var convlist = await this.courseGroupModel.ReadGroup();
                await this.convModel.ReadLocalChat(convlist);
            }
            catch (Exception ex)
            {
                ComLogHelper.Error("#622#CombinConvList#", ex);
            }
            // Reached even when reading failed, so the init flag turns true and the loader hides
            // in either case; the method returns true regardless.
            isInitCompleted = true;
            ComLogHelper.Debug("##Load Data Complete ##611#");
            //隐藏加载框
            HideLoader();
            return true;
        }

        /// <summary>
        /// 设置主窗口状态
        /// </summary>
        /// <param name="windowsStatus"></param>
        private void SetMainWinStatus(WindowsStatus windowsStatus)
        {
            // The window itself listens on this token and applies the state.
            Messenger.Default.Send(windowsStatus, MessengTokenOfUI.SetMainWindowsStatus);
        }
        #endregion

        #region public method

        

        /// <summary>
        /// Teardown order: this object's Messenger registrations, then the SDK event handlers, then
        /// the child models' registrations, and finally the shared header helper.
        /// </summary>
        public void CloseCompleted()
        {
            //清空消息
            Messenger.Default.Unregister(this);
            if (_iIMServercs != null && _iIMServercs.IMBase != null)
            {
                _iIMServercs.IMBase.ReceiveMessage -= IMBase_ReceiveMessage;
                _iIMServercs.IMBase.NetworkStatusChanged -= IMBase_NetworkStatusChanged;
                _iIMServercs.IMBase.ConvEvent -= IMBase_ConvChanged;
            }
            this.groupModel.UnregisterMessenger();
            this.sysMessageModel.UnregisterMessenger();
            this.convModel.UnregisterMessenger();
            this._notifyViewModel.Unregister();
            // HeaderHelper is a process-wide instance, so header images are unavailable to
            // anything that runs after this.
            IMControl.Helper.HeaderHelper.Instance.Dispose();
        }

        #endregion

        /// <summary>
        /// 是否初始化完成
        /// </summary>
        public bool? IsInitComplted
        {
            // Read-only view of isInitCompleted: null means no login attempted yet, false means
            // loading, true means the lists are loaded.
            get
            {
                return isInitCompleted;
            }
        }
    }
}
