/*
 * Hosts the live lecture and opens its helper windows in response to events from its view model
 * and from the default Messenger. The constructor hooks window events and Messenger registrations,
 * and the view model's LiveDealStatus event is attached only once a LiveViewModel becomes the
 * DataContext. Closing removes both, so neither can call back into the closed window.
 * LiveDealStatusChange moves, minimises or restores the window for layout and speaking events.
 * ReceiveLiveEventInfo routes string-keyed requests to invitation dialogs and child windows. The
 * two fields below keep the speak management window single and track the one open invitation
 * dialog.
 */
using Common.Mvvm.Extensions;
using Common.Mvvm.Model;
using Common.ServiceLocator;
using CefSharp.Wpf;
using MicroLecturerLive.Models.Enums;
using MicroLecturerLive.ViewModel;
using MicroLecturerLive.View.UserControls.LiveUser;
using System;
using System.Threading.Tasks;
using System.Windows;
using DialogView;
using static DialogView.DialogHelper;
using CefSharp;
using Autofac;
using MicroLecturerLive.View.UserControls.LiveCurtain;
using System.Windows.Controls;

namespace MicroLecturerLive.View.Views
{
    /// <summary>
    /// LiveView.xaml 的交互逻辑
    /// </summary>
    public partial class LiveView : Window
    {
        /// <summary>
        /// Stored only to pass on to the join-user window in OpenJoinUserWindow.
        /// </summary>
        private readonly bool _isLive = false;
        private bool _isScreenShareOpen;
        /// <summary>
        /// Non-null while a speak management window is open; its Closed handler sets it back to
        /// null.
        /// </summary>
        private SpeakManageView _speakManageView;
        /// <summary>
        /// Set through the dialog callback while the invitation dialog is showing. Non-null blocks
        /// a second invitation and is what CancelInviteSpeak closes.
        /// </summary>
        private DialogViewModel _inviteModel;

        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="isLive">是否是现场直播</param>
        public LiveView(bool isLive)
        {
            _isLive = isLive;

            InitializeComponent();
            DataContextChanged += LiveView_DataContextChanged;
            Closed += LiveView_Closed;
            StateChanged += LiveView_StateChanged;
            // All registrations use this window as recipient, so the single Unregister(this) in
            // LiveView_Closed removes every one of them.
            RegisterWindowMessenger();
        }

        /// <summary>
        /// 窗口状态变化
        /// </summary>
        private void LiveView_StateChanged(object sender, EventArgs e)
        {
           
            // State changes are ignored until a LiveViewModel is the DataContext.
            if (!(DataContext is LiveViewModel liveVModel))
            {
                return;
            }
            // Any state other than Minimized counts as expanded, including Maximized.
            liveVModel.ClassDealVModel.Expandmain = WindowState != WindowState.Minimized;

            //是否显示问答
            if (liveVModel.QaModel != null)
            {
                // Minimized maps to kVisiblePartner, and Normal or Maximized map to kVisibleScene.
                liveVModel.QaModel.QaDealShowType(
                    WindowState == WindowState.Minimized
                        ? RalneNix.Enums.QaShowType.kVisiblePartner
                        : RalneNix.Enums.QaShowType.kVisibleScene);
            }


            bool istrue = WindowState == WindowState.Minimized;
            // Passes true only while the window is minimised.
            liveVModel.SetCalcMessageCount(istrue);
           
        }

        #region 销毁

        /// <summary>
        /// 窗口关闭事件
        /// </summary>
        private void LiveView_Closed(object sender, EventArgs e)
        {
            var messager = GalaSoft.MvvmLight.Messaging.Messenger.Default;
            messager.Unregister(this);
            if (DataContext is LiveViewModel viewModel)
            {
                // Detaching here stops the view model from driving a window that no longer exists.
                viewModel.LiveDealStatus -= LiveDealStatusChange;
            }
        }
        #endregion

        #region 处理
        /// <summary>
        /// 绑定了窗口父窗口在这边处理
        /// </summary>
        private void LiveView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(DataContext is LiveViewModel viewModel))
            {
                return;
            }
            viewModel.LiveDealStatus += LiveDealStatusChange;
        }

        /// <summary>
        /// 直播处理
        /// </summary>
        private async void LiveDealStatusChange(LiveViewModel viewModel, LiveDealType type)
        {
            //防止异步处理
            await Task.Delay(100);

            // Runs after the 100 ms delay. Unknown types fall through with no effect.
            switch (type)
            {
                case LiveDealType.ChangeScreenLayout:
                    //切换窗口布局
                    //判断两个窗口特殊处理下
                    if (viewModel.ClassDealVModel != null &&
                        viewModel.Liveshowtype != LiveShowType.VerticalScreen)
                    {
                        // ClickExpand is consumed here by resetting it to false, so a later layout
                        // change does not toggle the window a second time.
                        bool flag = false;
                        if (viewModel.ClassDealVModel.ClickExpand)
                        {
                            viewModel.ClassDealVModel.ClickExpand = false;

                            // Toggles the expanded state. For example, true becomes false and the
                            // window is minimised below.
                            viewModel.ClassDealVModel.Expandmain = !viewModel.ClassDealVModel.Expandmain;
                            flag = true;
                        }
                        if (flag)
                        {
                            if (viewModel.ClassDealVModel.Expandmain)
                            {
                                 // The window is set to Normal before RestoreBounds is read, so
                                 // the saved normal-state position can be copied back to Left and
                                 // Top. The resulting StateChanged then sets Expandmain to match
                                 // the window again.
                                 WindowState = WindowState.Normal;
                                 var data = this.RestoreBounds;
                                this.Left = data.Left;
                                this.Top = data.Top;
                                Activate();
                            }
                            else
                            {
                                WindowState = WindowState.Minimized;
                            }

                        }
                    }

                    // Starts from the current Left, so any other layout type leaves the horizontal
                    // position unchanged.
                    double left = Left;
                    switch (viewModel.Liveshowtype)
                    {
                        case LiveShowType.CenterScreen:
                            // Centres horizontally in the work area. For example, Left 0, Width
                            // 1920 and ActualWidth 1200 give (1920 - 1200) / 2 = 360.
                            left = SystemParameters.WorkArea.Left + (SystemParameters.WorkArea.Width - this.ActualWidth) / 2;
                            break;
                        case LiveShowType.RightScreen:
                            // Aligns with the work area's right edge. With the same numbers, 0 +
                            // 1920 - 1200 = 720.
                            left = SystemParameters.WorkArea.Left + SystemParameters.WorkArea.Width - this.ActualWidth;
                            break;
                        case LiveShowType.VerticalScreen:
                            // The vertical layout uses the same centring as CenterScreen.
                            left = SystemParameters.WorkArea.Left + (SystemParameters.WorkArea.Width - this.ActualWidth) / 2;
                            break;
                    }

                    // Only the horizontal position changes; Top is untouched.
                    this.Left = left;
                    break;
                case LiveDealType.InviteSpeak:
                    //邀请发言
                    if (viewModel != null
                        && viewModel.LiveUserModel != null
                        && viewModel.LiveUserModel.UserListModel != null
                        && viewModel.LiveUserModel.UserListModel.SpeakManageViewModel != null)
                    {
                        // Every link in the chain is checked first, and if any is null nothing
                        // opens.
                        OpenSpeakManageView(viewModel.LiveUserModel.UserListModel.SpeakManageViewModel);
                    }
                    break;
                case LiveDealType.SpeakUp:
                    //发言到台上
                    if (WindowState == WindowState.Minimized)
                    {
                        // A window that is only minimised is restored. A maximised window keeps
                        // its state.
                        WindowState = WindowState.Normal;
                    }

                    break;
                case LiveDealType.ConVertFullScreen:
                    //变成全屏显示
                    if (WindowState == WindowState.Minimized)
                    {
                        WindowState = WindowState.Normal;
                    }
                    // Activate runs in every state, so the window is brought forward even when it
                    // was not minimised.
                    Activate();
                    break;
            }
        }

        /// <summary>
        /// 直播自定义接收消息
        /// </summary>
        public void ReceiveLiveEventInfo(LiveEventInfo info)
        {
            // Keys not listed here are ignored.
            switch (info.Key)
            {
                case "InviteSpeak":
                    ShowInviteSpeak(info);
                    break;
                case "CancelInviteSpeak":
                    this.CancelInviteSpeak();
                    break;
                case "OpenSpeakManage":
                    this.OpenSpeakManageView(info.SpeakManageViewModel);
                    break;
                case "OpenJoinUser":
                    this.OpenJoinUserWindow(info.LiveId);
                    break;
                case "GetWindow":
                    // Hands this window to the callback carried in the message.
                    info.GetWindow.Invoke(this);
                    break;
                case "OpenUploadLiveVideo":
                    OpenUploadLiveVideoView(info.UploadLiveVideoModel);
                    break;
            }
        }

        /// <summary>
        /// 打开发言管理界面
        /// </summary>
        private void OpenSpeakManageView(SpeakManageViewModel speakManageViewModel)
        {
            // A repeated request brings the existing window forward instead of opening a second
            // one.
            if (_speakManageView != null)
            {
                _speakManageView.Activate();
                return;
            }

            _speakManageView = new SpeakManageView();
            LiveSdkHelper.SetFunctionEntity(_speakManageView);
            // Events from the view model are forwarded to this particular window instance.
            speakManageViewModel.CustomEvent = _speakManageView.ReceiveLiveEventInfo;
            _speakManageView.Closed += (sender, args) =>
            {
                // Clearing the field lets the next request create a fresh window.
                _speakManageView = null;
            };
            _speakManageView.RegisterDataContext(speakManageViewModel);
            _speakManageView.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // Owner is set before Show so that CenterOwner can place the window over this one.
            _speakManageView.Owner = this;
            _speakManageView.Show();
        }

        /// <summary>
        /// 显示邀请发言
        /// </summary>
        private async void ShowInviteSpeak(LiveEventInfo info)
        {
            // Only one invitation dialog at a time; later invitations are dropped while one is
            // open.
            if (_inviteModel != null)
            {
                return;
            }
            // Dispatcher.Invoke returns the Task from the async lambda, and awaiting that Task
            // waits for the dialog's answer while the dialog is shown on the UI thread.
            var res = await this.Dispatcher.Invoke(async () =>
            {
                return await ShowDialogAsync("主讲邀请您上台发言", ShowButtonFlag.PositiveAndNegative,
                    "拒绝发言", "接收邀请",
                    this, "提示", model => { _inviteModel = model; });
            });
            // Cleared whatever the answer, so the next invitation can be shown.
            _inviteModel = null;
            bool? result;
            // Positive becomes true and Neutral becomes null. Every other result, including
            // Negative, becomes false.
            switch (res)
            {
                case ShowDialogResult.Positive:
                    result = true;
                    break;
                case ShowDialogResult.Neutral:
                    result = null;
                    break;
                default:
                    result = false;
                    break;
            }

            // The answer is reported only if the sender supplied a callback.
            info.InviteSpeakCompleted?.Invoke(result);
        }

        /// <summary>
        /// 取消发言邀请
        /// </summary>
        private void CancelInviteSpeak()
        {
            // Marshalled to the UI thread. If no invitation dialog is open, _inviteModel is null
            // and nothing happens.
            this.Dispatcher.InvokeAsync(() =>
            {
                _inviteModel?.Close();
            });
        }

        /// <summary>
        /// 参加参会人窗口
        /// </summary>
        /// <param name="liveId"></param>
        private void OpenJoinUserWindow(string liveId)
        {
            // Resolved from the Autofac container rather than constructed directly. ShowDialog
            // blocks here until the user closes it.
            var joinUserView = AutofacLocator.Current.Resolve<LiveJoinUserView>();
            LiveSdkHelper.SetFunctionEntity(joinUserView);
            joinUserView.Init(_isLive, liveId);
            joinUserView.Owner = this;
            joinUserView.ShowDialog();
        }
        #endregion

        #region 响应直播窗口请求

        /// <summary>
        /// 注册消息
        /// </summary>
        private void RegisterWindowMessenger()
        {
            var messager = GalaSoft.MvvmLight.Messaging.Messenger.Default;
            // Each handler receives only messages whose payload type and token both match its
            // registration.
            messager.Register<SelectScreenCaptureVModel>(this, MessengerWindowEnums.ScreenCapture_Window,
                OpenSelectScreenCapture);
            messager.Register<SettingDeviceVModel>(this, MessengerWindowEnums.SettingDevice_Window,
                OpenSettingDeviceView);
            messager.Register<DebugAllDeviceVModel>(this, MessengerWindowEnums.DebugDevice_Window,
                OpenDebugAllDeviceView);
            messager.Register<LiveClassDealVModel>(this, MessengerWindowEnums.ScreenShare_Controller,
                OpenScreenShareCtrlView);
            messager.Register<PopTipViewVModel>(this, MessengerWindowEnums.Window_PopTipView,
                OpenPopTipView);
            messager.Register<StartPushCameraViewVModel>(this, MessengerWindowEnums.StartPushCamera_Window,
                OpenStartPushCameraView);
            
        }

        /// <summary>
        /// 打开选择屏幕捕获窗口
        /// </summary>
        private void OpenSelectScreenCapture(SelectScreenCaptureVModel obj)
        {
            // This and the following dialogs are modal and owned by this window, so they block it
            // until closed.
            SelectScreenCaptureView win = new SelectScreenCaptureView();
            LiveSdkHelper.SetFunctionEntity(win);
            win.RegisterDataContext(obj);
            SetWindowOwner(win);
            win.ShowDialog();
        }

        /// <summary>
        /// 打开设备设置界面
        /// </summary>
        private void OpenSettingDeviceView(SettingDeviceVModel obj)
        {
            SettingDeviceView win = new SettingDeviceView();
            LiveSdkHelper.SetFunctionEntity(win);
            win.RegisterDataContext(obj);
            SetWindowOwner(win);
            win.ShowDialog();
        }

        /// <summary>
        /// 打开设备调试界面
        /// </summary>
        private void OpenDebugAllDeviceView(DebugAllDeviceVModel obj)
        {
            DebugAllDeviceView win = new DebugAllDeviceView();
            LiveSdkHelper.SetFunctionEntity(win);
            win.RegisterDataContext(obj);
            SetWindowOwner(win);
            win.ShowDialog();
        }

        /// <summary>
        /// 打开屏幕共享控制窗口
        /// </summary>
        private void OpenScreenShareCtrlView(LiveClassDealVModel obj)
        {
            // Shown modeless with no Owner, so unlike the dialogs it is not minimised along with
            // this window.
            ScreenShareCtrlView win = new ScreenShareCtrlView();
            LiveSdkHelper.SetFunctionEntity(win);
            win.RegisterDataContext(obj);
            win.Show();
        }

        /// <summary>
        /// 打开开启摄像头选项窗口
        /// </summary>
        private void OpenStartPushCameraView(StartPushCameraViewVModel vmodel)
        {
            StartPushCameraView win = new StartPushCameraView();
            LiveSdkHelper.SetFunctionEntity(win);
            win.RegisterDataContext(vmodel);
            SetWindowOwner(win);
            win.ShowDialog();
        }
        /// <summary>
        /// 打开窗口提示语
        /// </summary>
        private void OpenPopTipView(PopTipViewVModel viewModel ) {
            PopTipView win = new PopTipView();
            LiveSdkHelper.SetFunctionEntity(win);
            win.RegisterDataContext(viewModel);
            SetWindowOwner(win);
            win.ShowDialog();

        }

        /// <summary>
        /// 设置本窗口为父窗口
        /// </summary>
        private void SetWindowOwner(Window win)
        {
            win.Owner = this;
        }

        /// <summary>
        /// 打开资源上传窗口
        /// </summary>
        private void OpenUploadLiveVideoView(UploadLiveVideoViewModel model)
        {
            UploadLiveVideoView win = new UploadLiveVideoView();
            LiveSdkHelper.SetFunctionEntity(win);
            win.RegisterDataContext(model);
            win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            // Modeless, centred on the screen and without an owner.
            win.Show();
        }
        #endregion
    }
}
