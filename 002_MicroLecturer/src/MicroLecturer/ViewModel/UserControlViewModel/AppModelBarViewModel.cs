/*
 * Backs the module bar and the tray lists. AppModelBarViewModel tracks the chosen module and the
 * user's name and avatar, and MessageNotifyListViewModel holds the unread-conversation entries
 * that NotifyViewModel fills.
 */
using Common.Mvvm;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using MicroLecturer.Model;
using MicroLecturer.Model.Enums;
using MicroLecturer.Model.Notify;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace MicroLecturer.ViewModel.UserControlViewModel
{
    /// <summary>
    /// 底部应用模块条：当前模块（切换时发送 OpenAppModel）、用户名与头像
    /// </summary>
    public class AppModelBarViewModel : VModelBase
    {
        AppModel currentUseModel;
        string fullUserName;
        object userHeaderImage;
        /// <summary>
        /// Starts true, so the avatar shows gray until the user is reported online.
        /// </summary>
        bool isUserHeaderImageGray = true;

        public AppModelBarViewModel()
        {
            // The command parameter is the module to switch to; it goes through the setter so that
            // the message is sent.
            SwitchAppModelCommand = new RelayCommand<AppModel>(model => CurrentUseModel = model);
        }

        public AppModel CurrentUseModel
        {
            get { return currentUseModel; }
            set
            {
                // The message is sent only when Set reports a real change, so choosing the module
                // already in use sends nothing.
                if (Set("CurrentUseModel", ref currentUseModel, value))
                {
                    Messenger.Default.Send(value, MessengTokenOfUI.OpenAppModel);
                }
            }
        }

        public ICommand SwitchAppModelCommand { get; }

        public string FullUserName { get => fullUserName; set => Set(ref fullUserName, value); }

        /// <summary>头像（ImageSource）</summary>
        public object UserHeaderImage { get => userHeaderImage; set => Set(ref userHeaderImage, value); }

        /// <summary>离线时头像为灰色</summary>
        public bool IsUserHeaderImageGray { get => isUserHeaderImageGray; set => Set(ref isUserHeaderImageGray, value); }

        public void SetUserHeaderImageGray(bool gray)
        {
            IsUserHeaderImageGray = gray;
        }
    }

    /// <summary>消息提示</summary>
    public class MessageNotifyTipViewModel : VModelBase
    {
    }

    /// <summary>托盘上的未读会话列表</summary>
    public class MessageNotifyListViewModel : VModelBase
    {
        NotifyConvItemVo selectedConvVO;

        /// <summary>
        /// NotifyViewModel inserts new entries at index 0, and the tray's left click opens the
        /// first one.
        /// </summary>
        public ObservableCollection<NotifyConvItemVo> DataSource { get; } = new ObservableCollection<NotifyConvItemVo>();

        public NotifyConvItemVo SelectedConvVO { get => selectedConvVO; set => Set(ref selectedConvVO, value); }
    }
}
