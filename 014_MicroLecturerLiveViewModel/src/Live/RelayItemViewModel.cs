/*
 * Describes one user's video tile in the live room: identity, stream type, audio and video state,
 * size role and volume, all raised to the view through MVVM Light's Set. Clicking the tile hands
 * it to whoever set MaxDisplay, which makes it the large view.
 */
using System;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using ManageLiteAV;
using MicroLecturerLive.Models;

namespace MicroLecturerLive.ViewModel
{
    /// <summary>
    /// 直播间一个用户画面（大画面或小画面）
    /// </summary>
    public class RelayItemViewModel : ViewModelBase
    {
        private string _userId;
        public string UserId { get => _userId; set => Set(ref _userId, value); }

        private string _userName;
        public string UserName { get => _userName; set => Set(ref _userName, value); }

        /// <summary>
        /// Holds which of the user's streams the tile shows, as the TRTC engine's stream type.
        /// </summary>
        private TRTCVideoStreamType _streamType;
        public TRTCVideoStreamType StreamType { get => _streamType; set => Set(ref _streamType, value); }

        private ConversationModelEnum _conversationModelEnum;
        public ConversationModelEnum ConversationModelEnum { get => _conversationModelEnum; set => Set(ref _conversationModelEnum, value); }

        private bool _isOpenVideo;
        public bool IsOpenVideo { get => _isOpenVideo; set => Set(ref _isOpenVideo, value); }

        private bool _isOpenVoice;
        public bool IsOpenVoice { get => _isOpenVoice; set => Set(ref _isOpenVoice, value); }

        /// <summary>是否本人画面</summary>
        private bool _isOneself;
        public bool IsOneself { get => _isOneself; set => Set(ref _isOneself, value); }

        private bool _isDisplayView;
        /// <summary>
        /// Visibility of the tile's view, raised for binding.
        /// </summary>
        public bool IsDisplayView { get => _isDisplayView; set => Set(ref _isDisplayView, value); }

        /// <summary>是否大画面</summary>
        private bool _isMaxDisplay;
        public bool IsMaxDisplay { get => _isMaxDisplay; set => Set(ref _isMaxDisplay, value); }

        /// <summary>音量 0-100</summary>
        private int _volumes;
        public int Volumes { get => _volumes; set => Set(ref _volumes, value); }

        /// <summary>放视频画面的容器</summary>
        public UIElement UIElementFrame { get; set; }

        private ICommand _stopScreenCaptureICommand;
        public ICommand StopScreenCaptureICommand { get => _stopScreenCaptureICommand; set => Set(ref _stopScreenCaptureICommand, value); }

        /// <summary>点击放大：交给所在画面区把这个用户设为大画面</summary>
        public Action<RelayItemViewModel> MaxDisplay { get; set; }

        /// <summary>
        /// The property is expression-bodied, so a new RelayCommand is built on each read, and it
        /// does nothing until MaxDisplay is set.
        /// </summary>
        public ICommand MaxDisplayICommand => new RelayCommand(() => MaxDisplay?.Invoke(this));

        /// <summary>
        /// Drops the reference to the video container, then calls MVVM Light's Cleanup, which
        /// unregisters this instance from its messenger.
        /// </summary>
        public void Dispose()
        {
            UIElementFrame = null;
            Cleanup();
        }
    }
}
