using Autofac;
using Common.ServiceLocator;
using MicroLecturerLive.Common;
using System;
using System.Windows.Input;
using MicroLecturerLive.Models.Enums;
using MicroLecturerLive.Models.Live;
using global::Common.Model.Login;
using System.Windows.Media.Imaging;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

namespace MicroLecturerLive.ViewModel.LiveUser
{
    public class LiveUserItem:ViewModelBase,IGetIMId, IComparable
    {
        private string _name;
        private bool _isOpenCamera;
        private bool _isOpenMicrophone;
        private bool _isPresenter;
        private BitmapFrame _customHead;
        private bool _isCustomHead;
        private bool _isForbid;
        private LiveUserOnlineStatus _onlineStatus;
        private readonly LiveUserInfo _userInfo;
        private readonly UserListControlModel _listModel;
        private bool _isSelf;
        private bool _isInviteSpeaking;
        private string _workAddress;
        public int Index { get; set; }
        public UserItemType ItemType { get; set; }
        /// <summary>单位地址
        /// </summary>
        public string WorkAddress
        {
            get => _workAddress;
            set => Set(ref _workAddress, value);
        }
        /// <summary> 是否正在邀请发言中
        /// </summary>
        public bool IsInviteSpeaking
        {
            get => _isInviteSpeaking;
            set => Set(ref _isInviteSpeaking, value);
        }
        public bool IsSelf
        {
            get => _isSelf;
            set { Set(ref _isSelf, value); }
        }

        public SpeakInfo SpeakInfo { get; set; }

        public LiveUserOnlineStatus OnlineStatus
        {
            get => _onlineStatus;
            set
            {
                Set(ref _onlineStatus, value)  ;
            }
        }

        public bool IsForbid
        {
            get => _isForbid;
            set
            {
                Set(ref _isForbid, value) ;
            }
        }

        public bool IsCustomHead
        {
            get => _isCustomHead;
            set
            {
                Set(ref _isCustomHead, value);
            }
        }

        public BitmapFrame CustomHead
        {
            get
            {
                if (!IsCustomHead)
                    return null;
                if (_customHead == null)
                    DownloadUserHeadHelper.GetUserHeadPath(_userInfo.ImagePath);
                return _customHead;
            }
            set
            {
                Set(ref _customHead, value) ;
            }
        }

        public bool IsPresenter
        {
            get => _isPresenter;
            set { Set(ref _isPresenter, value); }
        }
        public bool IsOpenMicrophone
        {
            get => _isOpenMicrophone;
            set
            {
                Set(ref _isOpenMicrophone, value);
            }
        }
        public bool IsOpenCamera
        {
            get => _isOpenCamera;
            set
            {
                Set(ref _isOpenCamera, value);
            }
        }
        public string Name
        {
            get => _name;
            set
            {
                Set(ref _name, value) ;
            }
        }
        public ICommand InviteSpeakCommand { get; set; }
        public ICommand CancelInviteSpeakCommand { get; set; }
        public ICommand StopSpeakCommand { get; set; }
        public ICommand OpenCameraCommand { get; set; }
        public ICommand CloseCameraCommand { get; set; }
        public ICommand OpenMicrophoneCommand { get; set; }
        public ICommand CloseMicrophoneCommand { get; set; }
        public ICommand OpenForbidCommand { get; set; }
        public ICommand CancelForbidCommand { get; set; }
        public ICommand AgreeSpeakCommand { get; set; }
        public LiveUserItem(LiveUserInfo userInfo,UserListControlModel listModel,bool isSelf)
        {
            IsSelf = isSelf;
            _userInfo = userInfo;
            _listModel = listModel;
            Name = userInfo.UserName;
            OnlineStatus = userInfo.OnlineStatus??LiveUserOnlineStatus.Online;
            WorkAddress = userInfo.WorkAddress;
            InitCommand();
            SetUserHead();
        }
        /// <summary>检查并修改在线状态
        /// </summary>
        /// <param name="onlineStatus"></param>
        /// <returns>在线状态是否已改变</returns>
        public bool UpdateOnlineStatus(LiveUserOnlineStatus onlineStatus)
        {
            var item = GetUserInfo();
            var isChanged = item.OnlineStatus != onlineStatus;
            if (isChanged)
            {
                item.OnlineStatus = onlineStatus;
                OnlineStatus = onlineStatus;
            }
            return isChanged;
        }
        private void InitCommand()
        {
            InviteSpeakCommand = new RelayCommand(() =>
            {
                _listModel.InviteSpeak(this);
            });
            CancelInviteSpeakCommand = new RelayCommand(() =>
            {
                _listModel.CancelInviteSpeak(this);
            });
            StopSpeakCommand = new RelayCommand(() =>
            {
                _listModel.StopSpeak(this);
            });
            OpenCameraCommand=new RelayCommand(()=>
            {
                _listModel.OpenCamera(this);
            });
            CloseCameraCommand=new RelayCommand(()=>
            {
                _listModel.CloseCamera(this);
            });
            OpenMicrophoneCommand=new RelayCommand(()=>
            {
                _listModel.OpenMicrophone(this);
            });
            CloseMicrophoneCommand = new RelayCommand(()=>
            {
                _listModel.CloseMicrophone(this);
            });
            OpenForbidCommand = new RelayCommand(()=>
            {
                _listModel.OpenForbid(this);
            });
            CancelForbidCommand = new RelayCommand(()=>
            {
                _listModel.CancelForbid(this);
            });
            AgreeSpeakCommand=new RelayCommand(()=>
            {
                _listModel.AgreeSpeak(this);
            });
        }
        public LiveUserInfo GetUserInfo()
        {
            return _userInfo;
        }

        public void SetSpeakInfos(SpeakInfo speakInfo)
        {
            SpeakInfo = speakInfo;
            IsOpenCamera = speakInfo.IsOpenCamera;
            IsOpenMicrophone = speakInfo.IsOpenMicrophone;
            IsPresenter = speakInfo.IsPresenter;
            ItemType = UserItemType.Speaker;
        }

        public void SetUserInfo()
        {
            ItemType = UserItemType.Normal;
        }
        public void SetOtherInfo()
        {
            ItemType = UserItemType.NotJoin;
        }
        private void SetUserHead()
        {
            IsCustomHead = false;
        }
        public override bool Equals(object obj)
        {
            var item = obj as LiveUserItem;
            return _userInfo.Equals(item?._userInfo);
        }

        public override int GetHashCode()
        {
            return _userInfo.GetHashCode();
        }

        public int CompareTo(object obj)
        {
            var item = obj as LiveUserItem;
            return DefaultLiveUserComparer.Default.Compare(_userInfo,item?._userInfo);
        }

        public string GetIMId()
        {
            return _userInfo.GetIMId();
        }
        /// <summary>用户头像下载完毕
        /// </summary>
        /// <param name="isDownloadSuccess"></param>
        private void OnUserHeadDownloaded(bool isDownloadSuccess)
        {
            if (!isDownloadSuccess)
                return;
            IsCustomHead = true;
            RaisePropertyChanged("CustomHead");
        }
    }
}
