/*
 * Drives the tray: its online and offline icon, the current user's name, the tray commands, and
 * the unread-conversation list shown from the tray. Incoming messages add or update entries in the
 * list owned by a MessageNotifyListViewModel, which is attached with SetNotifyListViewModel. Until
 * it is attached, and whenever IsNotify is false, messages are ignored; with no entries, tray
 * clicks just show the main window.
 */
using Common.IM.TIMEntity.Message;
using Common.IM.TIMEntity.Message.Elem;
using Common.Model.Login;
using Common.Mvvm;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using MicroLecturer.Model;
using MicroLecturer.Model.Common.Enum;
using MicroLecturer.Model.Notify;
using MicroLecturer.ViewModel.UserControlViewModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace MicroLecturer.ViewModel
{
    /// <summary>
    /// 托盘通知：图标、提示的用户、未读会话列表与托盘命令
    /// </summary>
    public class NotifyViewModel : VModelBase
    {
        const string OnlineIcon = "pack://application:,,,/MicroLecturer.Views;component/Images/notify_online.ico";
        const string OfflineIcon = "pack://application:,,,/MicroLecturer.Views;component/Images/notify_offline.ico";

        private readonly LoginInfo _loginInfo;
        private MessageNotifyListViewModel _notifyListViewModel;
        bool isNotify;
        /// <summary>
        /// Starts with the offline icon until SetNotifyOnLineStatus reports online.
        /// </summary>
        string notifyIcon = OfflineIcon;

        public NotifyViewModel(LoginInfo loginInfo)
        {
            _loginInfo = loginInfo;
            ShowWindowCommand = new RelayCommand(ShowWindow);
            // Single and double left clicks do the same thing.
            LeftClickCommand = new RelayCommand(OpenFirstConv);
            DoubleClickCommand = new RelayCommand(OpenFirstConv);
            ExitApplicationCommand = new RelayCommand(ExitApplication);
        }

        /// <summary>是否提示新消息</summary>
        public bool IsNotify { get => isNotify; set => Set(ref isNotify, value); }

        public string NotifyIcon { get => notifyIcon; set => Set(ref notifyIcon, value); }

        public string CurrentUser => _loginInfo?.Param?.UserInfo?.Name;

        public ICommand LeftClickCommand { get; }
        public ICommand DoubleClickCommand { get; }
        public ICommand ShowWindowCommand { get; }
        public ICommand ExitApplicationCommand { get; }

        public void SetNotifyListViewModel(MessageNotifyListViewModel notifyListViewModel)
        {
            _notifyListViewModel = notifyListViewModel;
        }

        /// <summary>收到群消息：需要提示时记入未读会话</summary>
        public void SetMessage(Message msg)
        {
            if (!IsNotify || _notifyListViewModel == null)
            {
                return;
            }
            DispatcherHelper.Invoke(() =>
            {
                var list = _notifyListViewModel.DataSource;
                var item = list.FirstOrDefault(c => c.ConvId == msg.ConvId);
                if (item == null)
                {
                    item = new NotifyConvItemVo { ConvId = msg.ConvId, Name = CommonDataHelper.GetNameTarget(msg.ConvId)?.Name ?? msg.ConvId };
                    list.Insert(0, item);
                }
                item.UnReadCount++;
                // Only text is previewed; any other first element clears the preview to an empty
                // string.
                item.LastMessage = (msg.Elems?.FirstOrDefault() as TextElem)?.Content ?? "";
            });
        }

        /// <summary>会话已读：移出未读列表</summary>
        public void HasReadConv(string convId)
        {
            // Does nothing when no list is attached or the conversation has no entry; only the
            // removal itself is dispatched.
            var list = _notifyListViewModel?.DataSource;
            var item = list?.FirstOrDefault(c => c.ConvId == convId);
            if (item != null)
            {
                DispatcherHelper.Invoke(() => list.Remove(item));
            }
        }

        public void SetNotifyOnLineStatus(bool online)
        {
            NotifyIcon = online ? OnlineIcon : OfflineIcon;
        }

        public void Unregister()
        {
            Messenger.Default.Unregister(this);
        }

        void ShowWindow()
        {
            Messenger.Default.Send(WindowsStatus.Show, MessengTokenOfUI.TokenOfUI_Windows_Status);
        }

        /// <summary>有未读会话时打开第一个，否则显示主窗口</summary>
        void OpenFirstConv()
        {
            // The first entry is the conversation most recently added to the list, since new
            // entries go to index 0 and existing ones are never moved.
            var first = _notifyListViewModel?.DataSource.FirstOrDefault();
            if (first != null)
            {
                Messenger.Default.Send(first.ConvId, MessengTokenOfUI.OpenConv);
            }
            else
            {
                ShowWindow();
            }
        }

        /// <summary>客户端模式退出程序；web 模式（板书内）只关闭聊呗，同注销</summary>
        void ExitApplication()
        {
            // In Web mode the application is not shut down; the "exitapp" message on ExitMain
            // leaves the closing to whoever listens for it.
            if (CommonDataHelper.IMUseType == IMUseType.Web)
            {
                Messenger.Default.Send<object>("exitapp", MessengTokenOfUI.ExitMain);
                return;
            }
            Shutdown();
        }

        static void Shutdown() => Application.Current.Shutdown();
    }
}
