/*
 * Main window of the client: it links the notify, notify-list and main view models, sets up the
 * tray icon, and reacts to Messenger messages from elsewhere in the app. The messages cover window
 * state, the unread count, opening a live room, hint popups, logout and restart. Handlers can run
 * on any thread, so UI changes go through the Dispatcher. State is shared with the rest of the app
 * through CommonDataHelper: IMUseType (set by RunMode) decides whether closing hides to the tray
 * or exits. MainViewIsMinOrHide tracks whether the window is minimized or hidden, and IsOpenLive
 * records whether a live room is open.
 */
using Autofac;
using Common.CommonLibrary.Extensions;
using Common.IM.Service;
using Common.Log;
using Common.Mvvm.Extensions;
using Common.ServiceLocator;
using DialogView;
using GalaSoft.MvvmLight.Messaging;
using H.NotifyIcon;
using MicroLecturer.Model;
using MicroLecturer.Model.Base;
using MicroLecturer.Model.Common.Enum;
using MicroLecturer.Model.Enums;
using MicroLecturer.Model.Notify;
using MicroLecturer.ViewModel;
using MicroLecturer.ViewModel.UserControlViewModel;
using MicroLecturer.Views.UserControls;
using MicroLecturerLive.IServices;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media.Animation;
using RalneNix.Enums;
using System.Windows.Interop;
/// <summary>
/// 主窗体
/// </summary>
namespace MicroLecturer.Views
{
    /// <summary>
    /// MsgMainView.xaml 的交互逻辑
    /// </summary>
    public partial class IMMsgMainView : Window
    {
        #region 私有成员

        private readonly NotifyViewModel _notifyViewModel;
        private readonly MessageNotifyListViewModel _notifyListViewModel;
        private readonly MainViewModel _mainViewModel;
        /// <summary>
        /// This field is not readonly because logout and ExitApp dispose the icon and set it to
        /// null. That is why most uses go through ?.
        /// </summary>
        private TaskbarIcon taskbarIcon;
        #endregion
        /// <summary>
        /// 构造函数
        /// </summary>
        public IMMsgMainView(NotifyViewModel notifyViewModel, MessageNotifyListViewModel notifyListViewModel, MainViewModel mainViewModel, TaskbarIcon taskbarIcon)
        {
            this.taskbarIcon = taskbarIcon;
            this._notifyViewModel = notifyViewModel;
            this._notifyListViewModel = notifyListViewModel;
            //通知视图模型 绑定 会话列表视图模型
            this._notifyViewModel.SetNotifyListViewModel(notifyListViewModel);
            this._mainViewModel = mainViewModel;
            //主视图模型 绑定 通知视图模型
            this._mainViewModel.SetNotifyViewModel(notifyViewModel);

            // This creates the named XAML elements (mainTaskBarInfo, appModelBar, liveH5control)
            // that later handlers use.
            InitializeComponent();

            //设置通知控件
            InitNotify();

            //极大化无效时不遮挡任务栏
            this.MaxCoverTaskbarNot();

            //窗口状态改变事件
            this.StateChanged += IMMsgMainView_StateChanged;
            // This sets the DataContext to the main view model, which the StateChanged handler
            // reads back.
            RegistEvent();
            CommonDataHelper.MainViewIsMinOrHide = false;

            Closing += IMMsgMainView_Closing;
        }
        /// <summary>
        /// 窗口关闭事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void IMMsgMainView_Closing(object sender, CancelEventArgs e)
        {
            // The use type comes from RunMode. Until RunMode runs, the close behaviour depends on
            // whatever value CommonDataHelper already holds.
            switch (CommonDataHelper.IMUseType)
            {
                case IMUseType.Client:
                    // After a client-mode logout the icon is null, so the close is not cancelled
                    // and the window really closes.
                    if (this.taskbarIcon != null)
                    {
                        //阻止窗口关闭
                        e.Cancel = true;
                        //托盘化，并最小化
                        SetMainWinStatus(WindowsStatus.Hide);
                    }
                    break;
                case IMUseType.Web:
                // Web mode, and any other value, cleans up messaging and the tray icon and lets
                // the close go ahead.
                default:
                    ExitApp();
                    break;
            }
        }
        /// <summary>
        /// 打开直播间
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        private async Task OpenLiveView(OpenLiveViewParam param)
        {
            // This runs on a thread-pool task started by the live-view message handler. Work on
            // the window is therefore marshalled through the Dispatcher.
            ComLogHelper.Debug($"#OpenLiveView #1-1##");
            var liveinfo = await AutofacLocator.Current.Resolve<ILiveService>().GetLiveInfo(param.LiveId);
            if (liveinfo != null)
            {
                //直播状态0旧版本为结束状态，单暂不不能进入 1表示正在直播中 2表示未开始3表示直播暂停中4表示结束
                if ((liveinfo.LiveStatus == MicroLecturerLive.Models.Enums.LiveStatusEnum.Doing) ||
                   (liveinfo.LiveStatus == MicroLecturerLive.Models.Enums.LiveStatusEnum.NotStart))
                {
                    // The deleted check applies only to a class that has not started. A deleted
                    // class that is in progress still opens.
                    if (liveinfo.LiveStatus == MicroLecturerLive.Models.Enums.LiveStatusEnum.NotStart && liveinfo.IsDelete == true)
                    {
                        await DialogView.DialogHelper.ShowDialogAsync("该直播已删除，无法进入", DialogView.ShowButtonFlag.OK, "确定", "确定", this, "提示", null);
                        return;
                    }
                    this.Dispatcher.Invoke(() =>
                    {
                        ComLogHelper.Debug($"#OpenLiveView #1-2# type={liveinfo.LiveType},isOpenLive={CommonDataHelper.IsOpenLive}#");
                        // The second argument is true only for Tencent-type classes. The callback
                        // stores whether the room actually opened in CommonDataHelper.IsOpenLive.
                        MicroLecturerLive.View.LiveSdkHelper.OpenLiveView(liveinfo, liveinfo.LiveType == MicroLecturerLive.Models.Enums.LiveType.Tencent, null, this, (isOpenLive) =>
                        {
                            CommonDataHelper.IsOpenLive = isOpenLive;
                        }, param.TrainId);
                    });
                }
                else if (liveinfo.LiveStatus == MicroLecturerLive.Models.Enums.LiveStatusEnum.End &&
                    !string.IsNullOrEmpty(liveinfo.VideoUrl))
                {
                    // An ended class with a replay URL opens the replay instead of the live room.
                    ComLogHelper.Debug($"#OpenLiveView #1-3##url={liveinfo.VideoUrl}");
                    //存在回放链接，进入回放
                    OpenVideoPlayer(liveinfo.VideoUrl, liveinfo.Name, liveinfo);

                }
                else if (liveinfo.LiveStatus == MicroLecturerLive.Models.Enums.LiveStatusEnum.Pause ||
                    liveinfo.LiveStatus == MicroLecturerLive.Models.Enums.LiveStatusEnum.End)
                {

                    // This is reached for a paused class, or an ended one without a replay URL.
                    // Any other status does nothing.
                    await this.Dispatcher.InvokeAsync(async () =>
                                  await DialogView.DialogHelper.ShowDialogAsync("该直播已结束，无法进入", DialogView.ShowButtonFlag.OK, "关闭", "确定", this, "提示", null)
                                  );
                }
            }
            else
            {
                //获取直播间失败，请重新进入
                await DialogView.DialogHelper.ShowDialogAsync("获取直播间信息失败,请重新进入!", DialogView.ShowButtonFlag.OK, "关闭", "确定", null, "提示", null);
                ComLogHelper.Error("进入直播间获取信息失败");
            }
        }
        #region 视频回播
        /// <summary>
        /// 视频回播
        /// </summary>
        /// <param name="url"></param>
        /// <param name="title"></param>
        private void OpenVideoPlayer(string url, string title, MicroLecturerLive.Models.Live.LiveInfo liveInfo)
        {
            MicroLecturerLive.View.LiveSdkHelper.OpenVideoPlayer(url, title, liveInfo);
        }
        #endregion

        /// <summary>
        /// 注册消息
        /// </summary>
        private void RegistEvent()
        {
            //改变视图的数据源
            this.RegisterDataContext(_mainViewModel);

            // SetMainWinStatus marshals to the UI thread itself, so senders on any thread can use
            // this message.
            Messenger.Default.Register<WindowsStatus>(this, MessengTokenOfUI.TokenOfUI_Windows_Status, SetMainWinStatus);

            Messenger.Default.Register<int>(this, MessengTokenOfUI.TokenOfUI_Windows_UnReadCount
                , (unreadcount) =>
                {
                    // Any positive count marks the taskbar button, and zero or less clears it.
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        SetMainToolbarInfo(unreadcount > 0);
                    }));
                });
            Messenger.Default.Register<string>(this, MessengTokenOfUI.TokenOfUI_Windows_CovToTop, (convid) =>
            {
                SetMainWinStatus(WindowsStatus.Show);
                // If the window is still minimized or hidden, the tray balloon is closed.
                if (this.WindowState == WindowState.Minimized || this.Visibility == Visibility.Hidden)
                {
                    taskbarIcon?.CloseBalloon();
                }
            });
            //进入直播间
            Messenger.Default.Register<OpenLiveViewParam>(this, MessengTokenOfUI.TokenOfUI_Windows_LiveView, (param) =>
            {
                // The live info is fetched on a background task, so the sender of the message does
                // not wait for the network call.
                Task.Run(async () =>
                {
                    await OpenLiveView(param);
                });
            });

            Messenger.Default.Register<object>(this, MessengTokenOfUI.TokenOfUI_AddHint_DialogView, (winName) =>
            {
                this.Dispatcher.InvokeAsync(new Action(() =>
                {
                    // Only DialogViewModel payloads that need interaction get a popup. Other
                    // payloads are ignored.
                    if (winName is DialogViewModel model && model.InteractiveType != DailogInteractiveType.NoInterActive)
                    {
                        this.ShowMessageHintView(model);
                    }
                }), System.Windows.Threading.DispatcherPriority.Normal);//Normal 任务优先级 常规
            });

            Messenger.Default.Register<AppModel>(this, MessengTokenOfUI.TokenOfUI_Switch_AppModel, (adata) =>
            {
                // Only the Live and Project modules initialise the embedded page control. Other
                // modules leave it as it is.
                if (adata == AppModel.Live || adata == AppModel.Project)
                    liveH5control.Init(adata);
            });

            //注销登出事件
            Messenger.Default.Register<object>(this, MessengTokenOfUI.TokenOfUI_Logout, (obj) =>
            {
                try
                {
                    taskbarIcon?.CloseBalloon();
                    // In client mode only the tray icon goes away, and the window and its message
                    // registrations stay alive for the next login. In web mode everything is
                    // unregistered and the window closes.
                    if (CommonDataHelper.IMUseType == IMUseType.Client)
                    {
                        taskbarIcon?.Dispose();
                        taskbarIcon = null;
                    }
                    else
                    {
                        taskbarIcon?.Dispose();
                        Messenger.Default.Unregister(this);
                        this._notifyViewModel.Unregister();
                        Close();
                    }

                }
                catch (Exception ex)
                {

                }
            });
            //打开托盘物户消息框
            Messenger.Default.Register<object>(this, MessengTokenOfUI.TokenOfUI_OpenTips, (obj) =>
            {
                taskbarIcon?.CloseBalloon();
            });

            // This restarts the executable and shuts the current process down.
            Messenger.Default.Register<object>(this, MessengTokenOfUI.TokenOfUI_KillMeAndRestart, obj =>
            {
                KillMeAndRestartLogin(obj);
            });
        }
        /// <summary>
        /// 退出应用程序
        /// </summary>
        public void ExitApp()
        {
            //退出之前先反注册消息，也可以在窗体关闭后做这件事
            Messenger.Default.Unregister(this);
            // Message registrations are removed first, so no late message reaches the tray icon
            // while it is being disposed.
            _notifyViewModel.Unregister();
            taskbarIcon?.CloseBalloon();
            taskbarIcon?.Dispose();
            taskbarIcon = null;
        }
        /// <summary>
        /// 显示他人登陆窗口
        /// </summary>
        public void ShowOtherLogin()
        {

            // Invoke is synchronous, so a caller on another thread waits until the modal warning
            // is dismissed.
            this.Dispatcher.Invoke(new Action(() =>
            {
                // LoginWarn has no lifetime set in the container, so every call shows a fresh
                // window.
                var otherLogin = AutofacLocator.Current.Resolve<LoginWarn>();
                otherLogin.Owner = this;
                otherLogin.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                otherLogin.ShowDialog();
            }));
        }
        /// <summary>
        /// 设置运行方式
        /// </summary>
        /// <param name="mode"></param>
        public void RunMode(int mode)
        {
            //运行方式 0是客户端模式 1是web
            CommonDataHelper.IMUseType = mode == 0 ? IMUseType.Client : IMUseType.Web;
            // Mode 0 maps to Client and every other value maps to Web. The buttons are touched
            // only if the module bar has been built.
            if (this.appModelBar?.BtnClientLive != null)
            {
                if (CommonDataHelper.IMUseType == IMUseType.Web)
                {
                    this.appModelBar.BtnClientLive.Visibility = Visibility.Collapsed;
                    this.appModelBar.BtnClientStudy.Visibility = Visibility.Collapsed;
                }
                _notifyViewModel.SetNotifyOnLineStatus(false);
            }
            // The tray icon is hidden until a run mode has been chosen.
            this.taskbarIcon.Visibility = Visibility.Visible;
            if (_mainViewModel.IsInitComplted == true)
            {
                // The load task is not awaited, so RunMode returns before the main view model
                // finishes loading.
                System.Threading.Tasks.Task.Factory.StartNew(async () =>
                {
                    //调用主视图模型 加载方法
                    _mainViewModel.LoadedAsync();
                });
            }
        }

        #region 私有成员
        /// <summary>
        /// 窗口状态改变事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void IMMsgMainView_StateChanged(object sender, EventArgs e)
        {
            MainViewModel root = this.DataContext as MainViewModel;
            if (root != null)
            {
                if (root.QaModel != null)
                {
                    // Minimizing tells the Q&A part to use its minimized display. Every other
                    // state change makes it use the mask display.
                    root.QaModel.QaDealShowType(this.WindowState == WindowState.Minimized
                    ? QaShowType.MainFormMin : QaShowType.MainFormMask);
                }

                // Going back to Normal or Maximized counts as being visible again. It clears the
                // hidden flag, reports activation and removes the unread marker. Minimizing here
                // does not set the flag; only SetMainWinStatus does.
                if (this.WindowState == WindowState.Normal || this.WindowState == WindowState.Maximized)
                {
                    CommonDataHelper.MainViewIsMinOrHide = false;
                    root.WindowActiveed(true);
                    SetMainToolbarInfo(false);
                }
            }
        }
        /// <summary>
        /// 设置主窗体状态
        /// </summary>
        /// <param name="status"></param>
        private void SetMainWinStatus(WindowsStatus status)
        {

            // The switch runs synchronously on the UI thread, so callers see the new state when
            // the call returns.
            this.Dispatcher.Invoke(new Action(() =>
            {
                switch (status)
                {
                    case WindowsStatus.Activated:
                        this.Activate();
                        //有新消息时，关闭时，打开窗体后，窗体闪动
                        SetMainToolbarInfo(false);
                        break;
                    case WindowsStatus.Maximize:
                        // Maximize toggles, so sending it twice returns the window to Normal.
                        this.WindowState = (this.WindowState == WindowState.Maximized) ? WindowState.Normal : WindowState.Maximized;
                        break;
                    case WindowsStatus.Mini:
                        CommonDataHelper.MainViewIsMinOrHide = true;
                        this.WindowState = WindowState.Minimized;
                        break;
                    case WindowsStatus.Hide:
                        CommonDataHelper.MainViewIsMinOrHide = true;
                        this.Hide();
                        break;
                    case WindowsStatus.Normal:
                        this.WindowState = WindowState.Normal;
                        break;
                    case WindowsStatus.Show:
                        // Show makes a hidden window visible before it is activated, restored and
                        // focused. Activated and Normal leave MainViewIsMinOrHide unchanged.
                        CommonDataHelper.MainViewIsMinOrHide = false;
                        this.Show();

                        this.Activate();
                        this.WindowState = WindowState.Normal;
                        SetMainToolbarInfo(false);
                        this.Focus();
                        break;
                }
            }));

        }

        /// <summary>
        /// 设置会话列表数据源
        /// </summary>
        private void InitNotify()
        {
            var model = _notifyViewModel;

            // The icon binds to the notify view model: NotifyIcon supplies the tray image and
            // CurrentUser the tooltip text.
            taskbarIcon.DataContext = model;
            taskbarIcon.TrayToolTipOpen += NotifyIcon_TrayToolTipOpen;

            taskbarIcon.SetBinding(TaskbarIcon.IconSourceProperty, new Binding("NotifyIcon")
            {
                Source = model
            });

            taskbarIcon.SetBinding(TaskbarIcon.ToolTipTextProperty, new Binding("CurrentUser")
            {
                Source = model
            });
            // TrayToolTipOpen (the unread pop-up) is raised only for an icon with a TrayToolTip: it shows the same text.
            var toolTipText = new TextBlock();
            toolTipText.SetBinding(TextBlock.TextProperty, new Binding("CurrentUser")
            {
                Source = model
            });
            taskbarIcon.TrayToolTip = new Border { Background = System.Windows.Media.Brushes.White, Padding = new Thickness(6, 3, 6, 3), Child = toolTipText };

            taskbarIcon.LeftClickCommand = model.LeftClickCommand;
            taskbarIcon.DoubleClickCommand = model.DoubleClickCommand;

            // The right-click menu has two entries, "打开主窗口" and "退出", and both run commands on the
            // notify view model.
            System.Windows.Controls.ContextMenu menu = new System.Windows.Controls.ContextMenu();
            var itemOpen = new System.Windows.Controls.MenuItem
            {
                Header = "打开主窗口"
            };
            var itemExit = new System.Windows.Controls.MenuItem
            {
                Header = "退出"
            };
            menu.Items.Add(itemOpen);
            menu.Items.Add(itemExit);

            taskbarIcon.ContextMenu = menu;
            itemOpen.Command = model.ShowWindowCommand;
            itemExit.Command = model.ExitApplicationCommand;

            // H.NotifyIcon creates the tray icon only when the control is loaded into a tree; this
            // one is never placed in one, so it is created here (without Efficiency Mode: the window shows).
            taskbarIcon.ForceCreate(false);
        }
        /// <summary>
        /// 弹出未读会话提示框
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NotifyIcon_TrayToolTipOpen(object sender, RoutedEventArgs e)
        {
            // The balloon appears only when there are unread conversations. The selection is
            // cleared first so the list opens with nothing selected.
            if (_notifyListViewModel.DataSource.Count > 0)
            {
                MessageNotifyListControl view = new MessageNotifyListControl();
                _notifyListViewModel.SelectedConvVO = null;
                view.DataContext = _notifyListViewModel;
                var icon = sender as TaskbarIcon;
                // 1000 * 5 means the balloon stays for 5000 ms, which is 5 seconds, unless a
                // logout or an open-tips message closes it sooner.
                icon.ShowCustomBalloon(view, PopupAnimation.Slide, 1000 * 5);
                this.Activate();
            }
        }
        /// <summary>
        /// 闪动任务窗口
        /// </summary>
        /// <param name="ishsow"></param>
        private void SetMainToolbarInfo(bool ishsow)
        {

            if (ishsow)
            {
                this.mainTaskBarInfo.Description = "您有新的未读消息，请及时查看。";
                // A paused progress state at 0.95 shows as an almost-full bar on the taskbar
                // button, and that bar is the unread marker. Setting the state back to None
                // removes it.
                this.mainTaskBarInfo.ProgressValue = 0.95;
                this.mainTaskBarInfo.ProgressState = System.Windows.Shell.TaskbarItemProgressState.Paused;
            }
            else
            {
                this.mainTaskBarInfo.Description = "";
                this.mainTaskBarInfo.ProgressState = System.Windows.Shell.TaskbarItemProgressState.None;
            }

        }
        /// <summary>
        /// 结束应用程序，然后重起登陆
        /// </summary>
        /// <param name="obj"></param>
        private void KillMeAndRestartLogin(object obj)
        {
            try
            {
                // A new instance of the same executable is started, with the application base
                // directory as its working folder, before this one shuts down.
                var fileName = Process.GetCurrentProcess().MainModule.FileName;
                Process process = new Process();
                process.StartInfo.FileName = fileName;
                process.StartInfo.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;
                process.Start();
                // The tray icon is disposed before shutdown so its icon does not stay in the
                // notification area. If starting the new process fails, the exception is caught
                // and the current app keeps running.
                this.taskbarIcon?.Dispose();
                System.Windows.Application.Current.Shutdown();
            }
            catch (Exception ex)
            {

            }

        }
        #endregion

        public void CloseEntity()
        {
            // ExitApp nulls the tray icon, so the Closing handler that Close triggers does not
            // cancel in client mode.
            ExitApp();
            this.Close();
        }

        private void ShowMessageHintView(DialogViewModel model)
        {
            var window = new MessageHintView();

            window.RegisterDataContext(model);
            window.ShowInTaskbar = false;
            window.WindowStartupLocation = WindowStartupLocation.Manual;
            // The work-area edge is read once, when the popup is created, and is the starting
            // point of the slide.
            var right = SystemParameters.WorkArea.Right;
            window.Loaded += (sender, argsload) =>
            {
                // Position and animation wait for Loaded because ActualHeight and ActualWidth are
                // only known after layout. The popup sits 10 px above the bottom of the work area.
                window.Top = SystemParameters.WorkArea.Bottom - window.ActualHeight - 10;
                window.Topmost = true;
                DoubleAnimation animation = new DoubleAnimation();
                animation.Duration = new Duration(TimeSpan.FromMilliseconds(500));
                // Left slides in over 500 ms from the right edge of the work area to 10 px inside
                // it. For example, with the right edge at 1920 and a 300 px wide popup, Left goes
                // from 1920 to 1610.
                animation.From = right;
                animation.To = right - window.ActualWidth - 10;
                window.BeginAnimation(LeftProperty, animation);
            };

            window.Show();
        }
    }
}
