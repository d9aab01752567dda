/*
 * Runs a classroom inside a live video room. It enters the room through TXTRTCHelper, keeps a pool
 * of small user tiles in RelayMinFrameViewModels and one large tile in MaxFrameControl, and moves
 * users between them as SDK callbacks report joins, camera and microphone changes, screen shares,
 * volume and network quality. While the local user is presenter, each change is mirrored into
 * MixStreamVideoMeta and pushed as a mixed-stream layout through the shared IMixTranCodeBuilder.
 * In playback mode (LiveType.RECORDE) no room is entered; two FFME media elements play the
 * recording, and their events feed the study record sent to ILiveService.
 */
using ManageLiteAV;
using MicroLecturerLive.Common;
using MicroLecturerLive.IServices;
using MicroLecturerLive.Models;
using MicroLecturerLive.Models.Enums;
using MicroLecturerLive.Models.Live;
using MicroLecturerLive.ViewModel.DebugAllDevice;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Unosquare.FFME;
using Unosquare.FFME.Common;
using GalaSoft.MvvmLight;
using FluentScheduler;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using Common.Log;
using Common.Model;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Common.ServiceLocator;
using Autofac;
using MediaElement = Unosquare.FFME.MediaElement;

namespace MicroLecturerLive.ViewModel
{
    /// <summary>
    /// 直播课堂基础ViewModel
    /// </summary>
    public class LiveClassRoomVModel : TRTCCloudCallbackVModel
    {
        #region 参数初始化

        /// <summary>
        /// 是否开启了录像
        /// </summary>
        private bool isrecord = true;

        /// <summary>
        /// 是否正在搜索屏幕识别
        /// </summary>
        private bool isSeachScreenCapture;
        /// <summary>
        /// Label bound to the network indicator; it starts as the good-network text and is
        /// rewritten by SetNetworkSignalTip.
        /// </summary>
        private string networkText = "网络良好";

        /// <summary>
        /// Resolved from the Autofac container when the class is first initialised and shared by
        /// every instance. All classrooms in the process therefore build their mixed-stream layout
        /// through one builder object, whose room, output and encode settings carry over between
        /// calls.
        /// </summary>
        private static readonly IMixTranCodeBuilder _instance = new Lazy<IMixTranCodeBuilder>(() => AutofacLocator.Current.Resolve<IMixTranCodeBuilder>()).Value;

        /// <summary>
        /// 信令服务（混流专用）
        /// </summary>
        protected static IMixTranCodeBuilder MixTranCodeService => _instance;

        /// <summary>
        /// 学习记录
        /// </summary>
        private StudentStudyRecord studentStudyRecord { get;  set; }

        /// <summary>
        /// 多人房间是否初始化
        /// </summary>
        protected bool InitTrtcClass { get; set; }

        /// <summary>
        /// 放小画面ViewModel集合
        /// </summary>
        public List<RelayItemViewModel> RelayMinFrameViewModels { get; set; }
        /// <summary>
        /// Static one-slot gate taken by UpdateMixTranCodeInfo, so mixed-stream updates from any
        /// instance run one at a time. A pending call waits asynchronously instead of being
        /// dropped.
        /// </summary>
        private static readonly SemaphoreSlim _mutex = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Static lock held by SetMaxFrame while it swaps the large tile; it is shared by all
        /// instances.
        /// </summary>
        private static object mixFrameLock = new object();

        #region 腾讯房间配置

        /// <summary>
        /// 进入房间配置参数
        /// </summary>
        TRTCVideoEncParam videoEncParams { get; set; }

        /// <summary>
        /// 腾讯质量配置参数
        /// </summary>
        TRTCNetworkQosParam qosParams { get; set; }

        /// <summary>
        /// 腾讯应用场景
        /// </summary>
        TRTCAppScene appScene { get; set; }
        #endregion

        /// <summary>
        /// 是否播放大画面
        /// </summary>
        private bool playSmallVideo { get; set; }

        /// <summary>
        /// Set by InitFFmePlayer so the playback event handlers are attached only once per
        /// instance.
        /// </summary>
        private bool IsInitFFmeDll { get; set; } = false;

        protected bool IsExitRoom { get; set; }

        /// <summary>
        /// True while a seek is under way. The seek and MediaReady handlers set it and SeekingEnded
        /// clears it; while it is true, MediaStateChanged ignores state changes, so a seek does not
        /// log a pause.
        /// </summary>
        public bool LoadSeekStart = false;

        #endregion

        #region 绑定命令

        /// <summary>
        /// 放小画面切换用户命令
        /// </summary>
        public System.Windows.Input.ICommand SelectUserFrameICommand { get; set; }

        /// <summary>
        /// 语音和视频切换命令
        /// </summary>
        public System.Windows.Input.ICommand SwitchoverVoiceICommand { get; private set; }

        /// <summary>
        /// 网络信号不好时关闭显示提示
        /// </summary>
        public System.Windows.Input.ICommand CloseNetworkSignalICommand { get; private set; }

        #endregion

        #region VMmodel 对象
        /// <summary>
        /// 直播课堂处理VModel（主持人发起，助教）
        /// </summary>
        private LiveClassDealVModel classDealVModel;

        /// <summary>
        /// 用户播放器ViewModel
        /// </summary>
        private UserPlayerVMdoel userPlayer;

        #endregion

        #region 绑定动作
        /// <summary>
        /// 添加用户画面Action
        /// </summary>
        public Action<RelayItemViewModel> AddUserFrameAction { get; set; }

        /// <summary>
        /// 移除用户画面Action
        /// </summary>
        public Action<RelayItemViewModel> RemoveUserFrameAction { get; set; }

        /// <summary>
        /// 设置最大大的画面位置
        /// </summary>
        public Action<RelayItemViewModel> SetMaxFrameLayoutAction { get; set; }

        #endregion

        /// <summary>
        /// 是否可以搜索屏幕识别
        /// </summary>
        public bool IsSeachScreenCapture { get => isSeachScreenCapture; set => isSeachScreenCapture = value; }
        /// <summary>
        /// Serialises UpdateStudvRecord so overlapping position and state events cannot interleave
        /// their reads and writes of studentStudyRecord and SysLikeStudyTime.
        /// </summary>
        private object mLock = new object();
        private object mixTranCodeLock = new object();

        /// <summary>
        /// 学习时间
        /// </summary>
        TimeSpan SysLikeStudyTime { get; set; }

        #region 绑定参数

        /// <summary>
        /// 是否显示全部用户画面
        /// </summary>
        private bool isDisplayAllUserFrame;

        /// <summary>
        /// 是否显示全部用户画面
        /// </summary>
        public bool IsDisplayAllUserFrame { get => isDisplayAllUserFrame; set => isDisplayAllUserFrame = value; }

        /// <summary>
        /// 主要控件的内容
        /// </summary>
        private RelayItemViewModel maxFrameControl;

        /// <summary>
        /// 主要控件的内容
        /// </summary>
        public RelayItemViewModel MaxFrameControl
        {
            get => maxFrameControl;
            // MVVM Light's Set raises PropertyChanged only when a different object is assigned;
            // most code below changes the members of the existing object instead of replacing it.
            set => Set(ref maxFrameControl, value);
        }

        /// <summary>
        /// 直播课堂处理VModel（主持人发起，助教）
        /// </summary>
        public LiveClassDealVModel ClassDealVModel { get => classDealVModel; set => classDealVModel = value; }

        /// <summary>
        /// 网络信号值
        /// </summary>
        private int networkSignalValue;

        /// <summary>
        /// 小图层的图层时候显示
        /// </summary>
        private bool isDislayMinFrame;

        /// <summary>
        /// 是否有主播正在播放屏幕识别
        /// </summary>
        private bool isAvailableScreenCapture;

        /// <summary>
        /// 回播播放器
        /// </summary>
        private MediaElement _Trtc_FFmeMediaElement;

        private MediaElement _User_FFmeMediaElement;
        private MediaPlaybackState _MediaPlaybackState;

        /// <summary>
        /// 是否开启录像
        /// </summary>
        public bool Isrecord { get => isrecord; set => Set("Isrecord", ref isrecord, value); }

        /// <summary>
        /// 是否显示小图层
        /// </summary>
        public bool IsDislayMinControl { get => isDislayMinFrame; set => Set(ref isDislayMinFrame, value); }

        /// <summary>
        /// 是否有主播正在播放有视屏分享
        /// </summary>
        public bool IsAvailableScreenCapture { get => isAvailableScreenCapture; set => Set(ref isAvailableScreenCapture, value); }

        /// <summary>
        /// 网络信号值
        /// </summary>
        public int NetworkSignalValue { get => networkSignalValue; set => Set(ref networkSignalValue, value); }

        /// <summary>
        /// FFmpeg录像
        /// </summary>
        protected FFmpegRecordHelper FFmpegRec { get; set; }

        /// <summary>
        /// 是否开启网络信号提示
        /// </summary>
        private bool isOpenNetworkSignal;

        /// <summary>
        /// 网络信号提示内容
        /// </summary>
        private string networkSignalTipContent;

        /// <summary>
        /// 是否显示网络切换语音按钮
        /// </summary>
        private bool isDisplaySwitchover;

        /// <summary>
        /// 是否开启网络信号提示
        /// </summary>
        public bool IsOpenNetworkSignal { get => isOpenNetworkSignal; set => Set(ref isOpenNetworkSignal, value); }

        /// <summary>
        /// 网络信号提示内容
        /// </summary>
        public string NetworkSignalTipContent { get => networkSignalTipContent; set => Set(ref networkSignalTipContent, value); }

        /// <summary>
        /// 是否显示网络切换语音按钮
        /// </summary>
        public bool IsDisplaySwitchover { get => isDisplaySwitchover; set => Set(ref isDisplaySwitchover, value); }

        /// <summary>
        /// 网络状态
        /// </summary>
        public string NetworkText { get => networkText; set => Set(ref networkText, value); }

        /// <summary>
        /// 网络是否正常
        /// </summary>
        public bool NetworkIsNormal { get => networkIsNormal; set => Set(ref networkIsNormal, value); }
        private bool networkIsNormal;

        /// <summary>
        /// Playback element used when the local user is spokesman; in that case InitFFmePlayer
        /// attaches its events here, otherwise to User_FFmeMediaElement.
        /// </summary>
        public MediaElement Trtc_FFmeMediaElement { get => _Trtc_FFmeMediaElement; set => Set(ref _Trtc_FFmeMediaElement, value); }

        public MediaElement User_FFmeMediaElement { get => _User_FFmeMediaElement; set => Set(ref _User_FFmeMediaElement, value); }
        public UserPlayerVMdoel UserPlayer { get => userPlayer; set => Set(ref userPlayer, value); }
        /// <summary>
        /// Mirrors the last playback state reported while not seeking; once it becomes Manual,
        /// MediaStateChanged no longer overwrites it.
        /// </summary>
        public MediaPlaybackState MediaPlaybackState { get => _MediaPlaybackState; set => Set(ref _MediaPlaybackState, value); }
        /// <summary>
        /// True while playback is paused or in Manual state and false once it plays; it starts true
        /// before the first Play event.
        /// </summary>
        public bool IsLoadFFmePlay { get => _IsLoadPlay; set => Set(ref _IsLoadPlay, value); }
        private bool _IsLoadPlay = true;

        #endregion

        /// <summary>
        /// When non-empty, SetLikeStudyParameter records study against this id instead of the
        /// course or live.
        /// </summary>
        public string TrainId { get; set; }
        /// <summary>
        /// Playback position where the current study segment started. MediaReady seeks to it when
        /// it is non-zero, and non-playing study updates move it to the reported position.
        /// </summary>
        public TimeSpan LikePlayStartTimeSpan { get; set; }
        public TimeSpan PlayerSeekTime { get; set; }

        /// <summary>
        /// 初始化绑定事件
        /// </summary>
        protected override void RegisterEvent()
        {
            base.RegisterEvent();
            SelectUserFrameICommand = new RelayCommand<RelayItemViewModel>(SelectUserFrameCommand);
            // Switching to voice reuses ClassDealVModel's camera command, so ClassDealVModel must
            // be set (Initialize does this) before the command runs.
            SwitchoverVoiceICommand = new RelayCommand(() => { ClassDealVModel.StartCameraShareICommand.Execute(null); });
            // Only hides the tip; NetworkSignalTipContent keeps its text until the next quality
            // report rewrites it.
            CloseNetworkSignalICommand = new RelayCommand((() => { IsOpenNetworkSignal = false; }));
        }

        /// <summary>
        /// 设置学习进度参数
        /// </summary>
        protected void SetLikeStudyParameter()
        {
            // A new record is built on each call, so the first report afterwards has First true;
            // UpdateStudvRecord clears First once a non-zero position has been reported.
            studentStudyRecord = new StudentStudyRecord();
            studentStudyRecord.Operate = "playing";
            studentStudyRecord.First = true;
            studentStudyRecord.Source = "client";

            //type 1课程训练 2直播 3回放 4学习计划训练 
            if (string.IsNullOrEmpty(TrainId))
            {
                // Example: with no TrainId and LiveSource 3 the record becomes Type 1 keyed by
                // CourseId; any other LiveSource gives Type 2 keyed by the live Id. A non-empty
                // TrainId gives Type 4 keyed by TrainId. All three cases keep LastNodeId as
                // LastLevelId.
                if (LiveInfo.LiveSource == 3)
                {
                    studentStudyRecord.Type = 1;
                    studentStudyRecord.DataId = LiveInfo.CourseId;
                    studentStudyRecord.LastLevelId = LiveInfo.LastNodeId;
                }
                else if (LiveInfo.LiveSource != 3) //直播
                {
                    studentStudyRecord.Type = 2;
                    studentStudyRecord.DataId = LiveInfo.Id;
                    studentStudyRecord.LastLevelId = LiveInfo.LastNodeId;
                }
            }
            else
            {
                studentStudyRecord.Type = 4;
                studentStudyRecord.DataId = TrainId;
                studentStudyRecord.LastLevelId = LiveInfo.LastNodeId;
            }
        }

        /// <summary>
        /// Runs when the camera list changes. It re-enumerates cameras, then either restores the
        /// local user's camera tile or clears it, depending on whether any camera remains.
        /// </summary>
        protected override void CameraChange()
        {
            base.CameraChange();
            SearchCamera();
            // The local user's camera tile, matched on any stream type except the screen-share sub
            // stream; it is null if the user has no tile yet.
            var item = RelayMinFrameViewModels.FirstOrDefault(M => M.UserId != null && M.UserId.Equals(GetIMUserId()) && M.StreamType != TRTCVideoStreamType.TRTCVideoStreamTypeSub);
            if (!CameraIsNull)
            {
                SetSelectedCamera(SelectedCamera.Key);
                // Only a spokesman publishes video, so for other users a newly found camera is
                // selected but neither previewed nor shown.
                if (IsSpokesman)
                {
                    if (!CameraIsNull)
                    {
                        TXTRTCHelper.Instance.startLocalPreview(IntPtr.Zero);
                    }

                    if (item != null)
                    {
                        item.ConversationModelEnum = ConversationModelEnum.LocalVoiceIn;
                        item.IsOpenVideo = true;
                    }
                    // When the large tile already shows the local camera it is marked as well, so
                    // both views agree before SetMaxFrame swaps them.
                    if (maxFrameControl.UserId != null && maxFrameControl.UserId.Equals(GetIMUserId()) && maxFrameControl.StreamType != TRTCVideoStreamType.TRTCVideoStreamTypeSub)
                    {
                        maxFrameControl.ConversationModelEnum = ConversationModelEnum.LocalVoiceIn;
                    }
                    // SetMaxFrame first returns whoever is shown large to their tile, then
                    // enlarges the local camera.
                    SetMaxFrame(GetIMUserId());
                    // Runs synchronously on the application dispatcher; if there is no Application
                    // or dispatcher, the null checks skip the call.
                    Application.Current?.Dispatcher?.Invoke(() =>//ui线程操作
                    {
                        ClassDealVModel.UpdateDeviceState(true);
                    });
                }
            }
            else
            {
                if (item != null)
                {
                    item.IsOpenVideo = false;
                }
                // Without a camera, the preview is stopped for everyone except the presenter.
                if (!IsPresenter)
                {
                    TXTRTCHelper.Instance.stopLocalPreview();
                }
                // Detaches the local big-stream video view but keeps the tile; the third argument
                // true prevents disposal.
                RemoveUserFrameByUserId(GetIMUserId(), false, true);
                if (item != null)
                {
                    // Recomputes the tile state from its flags, and copies it to the large tile
                    // when that tile shows the same stream.
                    SetSpokesmanUserStatus(item, false);
                }
            }
            // Device state is pushed to ClassDealVModel and its LiveViewModel in both branches,
            // after the tile changes above.
            if (ClassDealVModel != null)
            {
                ClassDealVModel.UpdateDeviceState(CameraIsNull);
                if (ClassDealVModel.LiveViewModel != null)
                {
                    ClassDealVModel.LiveViewModel.UpdateDeviceState();
                    if (ClassDealVModel.LiveViewModel != null)
                    {
                        ClassDealVModel.LiveViewModel.UpdateDeviceState();
                    }
                }
            }
            // Sent after the tile changes so the mixed layout reflects the new camera state; only
            // the presenter actually pushes it.
            UpdateMixTranCodeInfo();
        }

        /// <summary>
        /// Re-enumerates the Audios list and reselects the chosen entry, reports availability to
        /// ClassDealVModel, then marks the local tile as voice-on and recomputes its state.
        /// </summary>
        protected override void AudioChange()
        {
            base.AudioChange();
            SearchAudios();

            if (!AudiosIsNull)
            {
                SetSelctedAudio(SelectedAudio.Key);
            }

            if (ClassDealVModel != null)
            {
                ClassDealVModel.UpdateDeviceState(null, !AudiosIsNull);
            }

            var item = RelayMinFrameViewModels.FirstOrDefault(M => M.UserId != null && M.UserId.Equals(GetIMUserId()) && M.StreamType != TRTCVideoStreamType.TRTCVideoStreamTypeSub);

            if (item != null)
            {
                // Set to true whenever the tile exists, regardless of AudiosIsNull; SetRelayView
                // below derives the display state from IsOpenVoice and IsOpenVideo.
                item.IsOpenVoice = true;
            }
            // SetRelayView accepts a null item and then changes nothing.
            SetRelayView(item, false, false);
        }

        /// <summary>
        /// Same pattern for the Voices list, without touching any tile.
        /// </summary>
        protected override void VoiceChange()
        {
            base.VoiceChange();
            SearchVoices();

            if (!VoicesIsNull)
            {
                SetSelectVoice(SelectedVoice.Key);
            }
        }

        /// <summary>
        /// 主持人打开或关闭视频
        /// </summary>
        /// <param name="isStart">是否开启</param>
        protected override void VideoStatusChangeCommand(bool isStart)
        {
            base.VideoStatusChangeCommand(isStart);
            // After the base toggles the presenter's video, ClassDealVModel re-evaluates its
            // device controls; false is passed through to DealDevice.
            classDealVModel.DealDevice(false);
        }

        /// <summary>
        /// SDK callback for an ended screen capture, with reason only forwarded to the base. It
        /// removes the local sub-stream tile and mix entry, clears the searching flag, closes the
        /// share dialog and re-evaluates whether small tiles are shown.
        /// </summary>
        protected override void StopScreenCaptureEvent(int reason)
        {
            base.StopScreenCaptureEvent(reason);
            SubStreamAvailableChange(GetIMUserId(), false, true);
            IsSeachScreenCapture = false;
            ClassDealVModel?.CloseModel.Close();
            SetViewFrameStatus();
        }

        protected override void SubStreamAvailableChange(string userid, bool available, bool local = false)
        {
            // The base always receives local as false; the local flag here only selects the tile
            // state below.
            base.SubStreamAvailableChange(userid, available, false);
            // One flag for the whole room: any sub stream becoming available sets it and any
            // ending clears it. StartScreenCaptureCommand checks it to refuse a second share.
            this.IsAvailableScreenCapture = available;//设置是否有人识别
            ClassDealVModel.IsAvailableScreenCapture = available;
            if (available)
            {
                // The sub stream is recorded at 1280x720 for mixing. This entry is added for every
                // user, but UpdateMixTranCodeInfo only reads the list when the local user is
                // presenter.
                MixStreamVideoMeta.Add(new UserVideoMetaModel()
                {
                    userId = userid,
                    streamType = TRTCVideoStreamType.TRTCVideoStreamTypeSub,
                    width = 1280,
                    height = 720,
                });
                if (!local)
                {
                    // A remote share gets a ScreenOpen tile, and UserFrameChange attaches its
                    // sub-stream video. The local share only gets a LocalVoiceOut tile, because
                    // SetMaxFrame handles the local sub stream separately.
                    AddUserFrame(ConversationModelEnum.ScreenOpen, userid, TRTCVideoStreamType.TRTCVideoStreamTypeSub);
                    UserFrameChange(userid, available, true);
                }
                else
                {
                    AddUserFrame(ConversationModelEnum.LocalVoiceOut, userid, TRTCVideoStreamType.TRTCVideoStreamTypeSub);//屏幕识别要显示出来
                }

                // The share is enlarged at once; for the local share SetMaxFrame sets the large
                // tile to ScreenOpen without attaching a video view.
                SetMaxFrame(userid, TRTCVideoStreamType.TRTCVideoStreamTypeSub);
            }
            else
            {
                // Removes only this user's sub-stream entry; the camera entry stays.
                var item = MixStreamVideoMeta.FirstOrDefault(M => M.userId.Equals(userid) && M.streamType == TRTCVideoStreamType.TRTCVideoStreamTypeSub);
                if (item != null)
                {
                    MixStreamVideoMeta.Remove(item);
                }

                RemoveUserFrameByUserId(userid, true, false);

                // After a share ends, the large tile falls back to the teacher. Hyphens are
                // removed from TeacherUserId so it matches tile user ids.
                SetMaxFrame(LiveInfo.TeacherUserId.Replace("-", ""));
            }
            UpdateMixTranCodeInfo();
        }

        /// <summary>
        /// Handles room enter and exit events. Another user's arrival gets a tile, plus a mix entry
        /// for the presenter; a departure clears that user's tiles and mix entries; an event about
        /// the local user clears every tile.
        /// </summary>
        protected override void UserEnterRoom(string userId, bool isEnter)
        {
            base.UserEnterRoom(userId, isEnter);

            if (!GetIMUserId().Equals(userId))
            {
                if (isEnter)
                {
                    if (IsPresenter)
                    {
                        // The mix entry starts with default values; UserFrameChange and
                        // UserVoiceChange set its camera and audio flags later.
                        MixStreamVideoMeta.Add(new UserVideoMetaModel() { userId = userId });
                    }
                    AddUserFrame(ConversationModelEnum.OtherVoiceOut, userId);
                }
                else
                {
                    UserExitRoom(userId);

                    if (IsPresenter)
                    {
                        // Index loop with i-- after each removal, so the element shifted into slot
                        // i is checked too. This removes both the camera entry and the sub-stream
                        // entry of the user.
                        for (int i = 0; i < MixStreamVideoMeta.Count; i++)
                        {
                            if (MixStreamVideoMeta[i].userId.Equals(userId))
                            {
                                MixStreamVideoMeta.Remove(MixStreamVideoMeta[i]);
                                i--;
                            }
                        }
                    }

                    SetViewFrameStatus();

                }
            }
            else
            {
                // An event about the local user passes null, which makes UserExitRoom dispose
                // every tile.
                UserExitRoom(null);
            }
            // Runs for every event; only the presenter actually sends a layout.
            UpdateMixTranCodeInfo();
        }

        protected override void NetworkQualityChange(int value)
        {
            base.NetworkQualityChange(value);
            // Bound properties are set on the UI thread; when there is no Application or
            // dispatcher, nothing happens.
            Application.Current?.Dispatcher?.Invoke(() =>//ui线程操作
            {
                SetNetworkSignalTip(value);
            });
        }

        /// <summary>
        /// 选择用户画面命令
        /// </summary>
        /// <param name="model"></param>
        private void SelectUserFrameCommand(RelayItemViewModel model)
        {

        }

        protected override void Initialize()
        {
            base.Initialize();
            // Created empty. AddUserFrame only fills tiles already in this list, so no user is
            // shown until tiles are added to it.
            RelayMinFrameViewModels = new List<RelayItemViewModel>();
            videoEncParams = new TRTCVideoEncParam();
            qosParams = new TRTCNetworkQosParam();
            appScene = TRTCAppScene.TRTCAppSceneVideoCall;

            // The large tile starts on the local user's big stream, so early calls to SetMaxFrame
            // and ResetFrameLayout have a user to compare against.
            MaxFrameControl = new RelayItemViewModel();

            MaxFrameControl.StreamType = TRTCVideoStreamType.TRTCVideoStreamTypeBig;
            MaxFrameControl.IsDisplayView = true;
            MaxFrameControl.IsMaxDisplay = true;
            MaxFrameControl.UserId = GetIMUserId();//先赋值默认值
            maxFrameControl.UserName = GetUserName();
            maxFrameControl.StopScreenCaptureICommand = new RelayCommand(StopScreenCaptureCommand);
            mVideoViews = new Dictionary<string, TXLiteAVVideoView>();

            ClassDealVModel = new LiveClassDealVModel();
            // ClassDealVModel reports local device toggles and screen-share start and stop back
            // through these two callbacks.
            ClassDealVModel.UserDeviceStatusChangeAction = UserDeviceStatusChange;
            ClassDealVModel.StartScreenCaptureAction = StartScreenCaptureChange;
            UserPlayer = new UserPlayerVMdoel();
            // Volume reports arrive through VolumeFunc and are copied onto tiles by VolumeChange.
            VolumeFunc = VolumeChange;
        }

        /// <summary>
        /// Copies the live type and presenter flag; ClassDealVModel must already exist, which
        /// Initialize ensures.
        /// </summary>
        protected void SetClassDealData()
        {
            ClassDealVModel.LiveType = LiveType;
            ClassDealVModel.IsPresenter = IsPresenter;
        }

        /// <summary>
        /// 处理音频变化
        /// </summary>
        /// <param name="userVolumes"> 混音时的用户音量列表，数组中的每一个成员包含了音量大小，
        /// volume = 0，静音 ； volume = 100，音量峰值。
        /// 混音时的用户音量列表，数组中的每一个成员包含了以下三个信息：
        /// TRTCVolumeInfo.userId：用户ID；
        /// TRTCVolumeInfo.volume：音量大小，取值范围0 - 100；
        /// TRTCVolumeInfo.vad: 检测live。</param>
        private void VolumeChange(IEnumerable<TRTCVolumeInfo> userVolumes)
        {
            // CurrentDispatcher is the dispatcher of the calling thread, so the update is queued
            // on whichever thread delivers the report, which is not necessarily the UI thread.
            System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
            {
                foreach (var info in userVolumes)
                {
                    // An empty userId is treated as the local user and written back into the
                    // report item.
                    if (string.IsNullOrEmpty(info.userId))
                    {
                        info.userId = GetIMUserId();
                    }
                    // Every tile of the user is updated, so camera and screen-share tiles show the
                    // same volume; the large tile follows when it shows that user.
                    foreach (var item in RelayMinFrameViewModels.FindAll(M => M.UserId != null && M.UserId.Equals(info.userId)))
                    {
                        item.Volumes = (int)info.volume;
                        if (maxFrameControl.UserId != null && maxFrameControl.UserId.Equals(item.UserId))
                        {
                            maxFrameControl.Volumes = (int)info.volume;
                        }
                    }
                }
            }));
        }

        /// <summary>
        /// 结束屏幕识别命令
        /// </summary>
        private void StopScreenCaptureCommand()
        {
            // Acts only while ClassDealVModel reports a share in progress, so the stop button
            // cannot start a share.
            if (classDealVModel.Scrshare)
            {
                classDealVModel.StartScrShareICommand?.Execute(null);
            }
        }

        /// <summary>
        /// Gives every small tile the same stop-share command that Initialize gives the large tile;
        /// it only reaches tiles already in RelayMinFrameViewModels.
        /// </summary>
        public void SetStopScreenCaptureICommand()
        {
            foreach (var item in RelayMinFrameViewModels)
            {
                item.StopScreenCaptureICommand = new RelayCommand(StopScreenCaptureCommand);
            }
        }

        /// <summary>
        /// 设置网络信号提示
        /// </summary>
        protected void SetNetworkSignalTip(int value = 100)
        {
            // Playback sessions have no room, so quality reports are ignored.
            if (LiveType == LiveType.RECORDE)
            {
                return;
            }
            // Thresholds: 0–5 no connection, 6–26 poor, 27–51 fair, above 51 good. Example: 30
            // gives the fair label, and for a presenter or spokesman it opens the tip with the
            // switch-to-voice button. A plain listener only sees the label and value change, and
            // earlier tip flags stay as they were.
            if (value <= 51)
            {
                if (value <= 5)
                {
                    NetworkText = "无网络连接";
                    SetNetworkSignalTipContent("当前网络不可用，建议您更换网络。");
                    NetworkIsNormal = false;
                    IsDisplaySwitchover = false;
                    IsOpenNetworkSignal = true;
                    // With no connection the reported value is 0 rather than the raw value, and
                    // the method returns before the assignment at the end.
                    NetworkSignalValue = 0;
                    return;
                }
                NetworkText = value <= 26 ? "网络差" : "网络一般";
                if (IsPresenter || IsSpokesman)
                {
                    SetNetworkSignalTipContent("您当前的网络环境较差，可能会影响您的通话质量，建议您更换网络或切换为语音通话");
                    IsDisplaySwitchover = true;
                    IsOpenNetworkSignal = true;
                    NetworkIsNormal = false;
                }
            }
            else
            {
                SetNetworkSignalTipContent("网络和系统正常");
                NetworkText = "网络良好";
                IsDisplaySwitchover = false;
                IsOpenNetworkSignal = false;
                NetworkIsNormal = true;
            }
            // Values of 6 and above are shown as received.
            NetworkSignalValue = value;
        }

        /// <summary>
        /// 屏幕播放改变
        /// </summary>
        /// <param name="arg1">是否开启</param>
        /// <param name="arg2">参数对象</param>
        private void StartScreenCaptureChange(bool arg1, ScreenCaptureInfo arg2)
        {
            // Callback from ClassDealVModel: true starts a share with the given source, false
            // stops the current one.
            if (arg1)
            {
                StartScreenCaptureCommand(arg2);
            }
            else
            {
                StopScreenCapture();
            }
        }

        /// <summary>
        /// 停止屏幕识别
        /// </summary>
        protected void StopScreenCapture()
        {
            ComLogHelper.Info("结束屏幕分享");
            // Loopback is stopped only outside winToBorad mode, the same condition under which
            // StartScreenCaptureCommand starts it.
            if (ClassDealVModel.Playmusictype != PlayMusicType.winToBorad)
            {
                TXTRTCHelper.Instance.stopSystemAudioLoopback();
            }
            // An empty source and rect with highlighting off are selected before stopping, so
            // highlighting is no longer enabled on the target when capture ends.
            RECT rect = new RECT();
            TRTCScreenCaptureSourceInfo tRTCScreenCaptureSourceInfo = new TRTCScreenCaptureSourceInfo();
            ManageLiteAV.TRTCScreenCaptureProperty prop = new ManageLiteAV.TRTCScreenCaptureProperty();
            prop.enableHighLight = false;
            TXTRTCHelper.Instance.selectScreenCaptureTarget(ref tRTCScreenCaptureSourceInfo, ref rect, ref prop);
            // Only the SDK capture stops here; the tile and mix entry are cleared in
            // StopScreenCaptureEvent.
            TXTRTCHelper.Instance.stopScreenCapture();
        }

        /// <summary>
        /// 开启屏幕播放命令
        /// </summary>
        /// <param name="model">屏幕播放参数</param>
        protected void StartScreenCaptureCommand(ScreenCaptureInfo model)
        {
            // Guards, in order: only a spokesman may share, only one share may run in the room,
            // and a source must be given.
            if (!IsSpokesman)
            {
                return;
            }
            if (IsAvailableScreenCapture)
            {
                // Shows a warning bubble and leaves all state unchanged.
                ShowBubble("当前有其他用户正在屏幕分享!", 3, 3000);
                return;
            }
            if (model == null)
            {
                return;
            }
            ComLogHelper.Info("开启屏幕分享");

            // Set before any SDK call so UpdateMixTranCodeInfo treats the share as in progress;
            // the catch below resets it if setup throws.
            IsSeachScreenCapture = true; //设置本地变量为正在搜索
            ComLogHelper.Info(GetType(), "进行屏幕广播-通知页面幕布");
            try
            {
                RECT sourceRect1 = new RECT();
                sourceRect1.left = 0;
                sourceRect1.top = 0;
                sourceRect1.right = 0;
                sourceRect1.bottom = 0;
                // Sub-stream encoder settings: 1280x720 landscape at 10 fps and 800 kbps, separate
                // from the 640x360 camera settings in SetVideoEncParams.
                TRTCVideoEncParam param = new TRTCVideoEncParam();
                param.videoBitrate = 800;
                param.videoFps = 10;
                param.resMode = TRTCVideoResolutionMode.TRTCVideoResolutionModeLandscape;
                param.videoResolution = TRTCVideoResolution.TRTCVideoResolution_1280_720;
                param.videoBitrate = 800;
                TRTCScreenCaptureSourceInfo source = model.SourseInfo;
                ManageLiteAV.TRTCScreenCaptureProperty prop = new ManageLiteAV.TRTCScreenCaptureProperty();
                prop.enableHighLight = true;
                TXTRTCHelper.Instance.selectScreenCaptureTarget(ref source, ref sourceRect1, ref prop);

                // Capture goes out on the sub stream and leaves the camera on the big stream; no
                // local render window is given.
                TXTRTCHelper.Instance.startScreenCapture(IntPtr.Zero, TRTCVideoStreamType.TRTCVideoStreamTypeSub, param);

                // Outside winToBorad mode, background music is stopped and system audio is
                // captured instead.
                if (TXTRTCHelper.Instance != null && ClassDealVModel.Playmusictype != PlayMusicType.winToBorad)
                {
                    TXTRTCHelper.Instance.stopBGM();
                    TXTRTCHelper.Instance.startSystemAudioLoopback(null);
                }

                // The screen-share controller window receives ClassDealVModel before the local sub
                // stream is registered.
                Messenger.Default.Send(ClassDealVModel, MessengerWindowEnums.ScreenShare_Controller);
                // Registers the local share as a sub stream: adds the mix entry and tile, enlarges
                // it and updates the mix.
                SubStreamAvailableChange(GetIMUserId(), true, true);
            }
            catch (Exception ex)
            {
                // Only the searching flag is reset; the error is logged and not rethrown.
                IsSeachScreenCapture = false; //设置失败了
                ComLogHelper.Error(GetType(), "屏幕广播出错！", ex);
            }
        }

        /// <summary>
        /// 初始化腾讯云操作对象
        /// </summary>
        private void InitTRTC()
        {
            try
            {
                // InitTrtcClass guards this so callbacks are registered only once per instance.
                if (InitTrtcClass)
                {
                    return;
                }
                TXTRTCHelper.Instance.setConsoleEnabled(true);
                // This instance receives both SDK events and SDK log lines.
                TXTRTCHelper.Instance.addCallback(this);
                TXTRTCHelper.Instance.setLogCallback(this);
                TXTRTCHelper.Instance.setLogLevel(TRTCLogLevel.TRTCLogLevelVerbose);
                // Set before InitDevices, so if device setup throws, later calls still skip
                // initialisation.
                InitTrtcClass = true;
                InitDevices();
            }
            catch (Exception ex)
            {
                // Errors are logged and the version print below is skipped.
                ComLogHelper.Error(GetType(), "初始化腾讯接口出错", ex);
                return;
            }
            Console.WriteLine("腾讯SDKAPP版本号：" + TXTRTCHelper.Instance.getSDKVersion());
        }


        /// <summary>
        /// 初始化设备
        /// </summary>
        public void InitDevices(bool binitlike = false)
        {
            // Enumerates cameras, the Audios list and the Voices list, and selects the current
            // entry of each non-empty list; then it pushes camera availability to ClassDealVModel
            // and its LiveViewModel. With binitlike true, the Voices list is still enumerated but
            // its selection is not applied.
            SearchCamera();

            SearchAudios();

            if (!CameraIsNull)
            {
                SetSelectedCamera(SelectedCamera.Key);
            }

            if (!AudiosIsNull)
            {
                SetSelctedAudio(SelectedAudio.Key);
            }

            SearchVoices();
            if (!binitlike)
            {
                if (!VoicesIsNull)
                {
                    SetSelectVoice(SelectedVoice.Key);
                }
            }

            if (ClassDealVModel != null)
            {
                ClassDealVModel.UpdateDeviceState(CameraIsNull);
                if (ClassDealVModel.LiveViewModel != null)
                {
                    ClassDealVModel.LiveViewModel.UpdateDeviceState();
                }
            }
        }

        /// <summary>
        /// 设置参数并且进入房间
        /// </summary>
        protected void SetParamsAndEnterRoom()
        {
            // Playback sessions never enter a room.
            if (LiveType == LiveType.RECORDE)
            {
                return;
            }
            // InitTRTC runs first so callbacks and devices are set up before the room is entered.
            InitTRTC();
            ClassDealVModel.IsPresenter = IsPresenter;
            ClassDealVModel.SetSpokesmanStatus(IsSpokesman);
            SetVideoEncParams();
            SetQosParams();
            SetAppScene();
            SetTRTCBeautyStyle();
            TRTCParams tRTCParams = new TRTCParams();
            tRTCParams.sdkAppId = ImConfigInfo.SdkAppId;
            // RoomNumber must have a value, because reading Value of an empty nullable throws
            // InvalidOperationException; the number is cast to uint for the SDK.
            tRTCParams.roomId = (uint)LiveInfo.RoomNumber.Value;
            tRTCParams.userId = GetIMUserId();
            tRTCParams.userSig = ImConfigInfo.Sign;
            tRTCParams.privateMapKey = "";
            tRTCParams.businessInfo = "";
            // Every user joins as anchor; who actually publishes audio and video is decided by the
            // mute calls in EnterRoom and by later device changes.
            tRTCParams.role = TRTCRoleType.TRTCRoleAnchor;
            tRTCParams.businessInfo = "";
            // Enters with the LIVE scene and the encoder and QoS values just built.
            EnterRoom(ref tRTCParams, TRTCAppScene.TRTCAppSceneLIVE, videoEncParams, qosParams);
        }


        /// <summary>
        /// 设置大画面编码器参数
        /// </summary>
        public void SetVideoEncParams()
        {
            // Within this class these values are sent to the SDK only by EnterRoom.
            videoEncParams.videoBitrate = 550;//视频最大带宽，单位为 kbps
            videoEncParams.videoFps = 15;//视频采集帧率，单位为 fps
            videoEncParams.videoResolution = TRTCVideoResolution.TRTCVideoResolution_640_360;//视频分辨率
            videoEncParams.resMode = TRTCVideoResolutionMode.TRTCVideoResolutionModeLandscape;//横屏
        }

        /// <summary>
        /// 设置网络流控参数
        /// </summary>
        public void SetQosParams()
        {
            qosParams.preference = TRTCVideoQosPreference.TRTCVideoQosPreferenceClear;//视频分辩率
            qosParams.controlMode = TRTCQosControlMode.TRTCQosControlModeServer;//速率策略(云端的速率控制算法TRTCQosControlModeServer)
        }

        /// <summary>
        /// 应用场景
        /// </summary>
        public void SetAppScene()
        {
            appScene = TRTCAppScene.TRTCAppSceneLIVE;//直播场景
        }

        /// <summary>
        /// 美颜设置
        /// </summary>
        public void SetTRTCBeautyStyle()
        {
            TXTRTCHelper.Instance.setBeautyStyle(ManageLiteAV.TRTCBeautyStyle.TRTCBeautyStyleSmooth, 0, 0, 0);
        }

        /// <summary>
        /// 进入房间
        /// </summary>
        /// <param name="trtcParams">腾讯设置</param>
        private void EnterRoom(ref TRTCParams trtcParams, TRTCAppScene tRTCAppScene, TRTCVideoEncParam tRTCVideoEncParam, TRTCNetworkQosParam tRTCNetworkQosParam)
        {
            // The local tile is claimed first, so the lookup below and later device callbacks can
            // find it.
            AddUserFrame(ConversationModelEnum.LocalVoiceOut, GetIMUserId());
            TXTRTCHelper.Instance.enterRoom(ref trtcParams, TRTCAppScene.TRTCAppSceneLIVE);
            TXTRTCHelper.Instance.setVideoEncoderParam(ref tRTCVideoEncParam);
            TXTRTCHelper.Instance.setNetworkQosParam(ref tRTCNetworkQosParam);
            TXTRTCHelper.Instance.setLocalViewFillMode(TRTCVideoFillMode.TRTCVideoFillMode_Fit);//设置本地图像预览和编码的填充模式
            TXTRTCHelper.Instance.setLocalViewMirror(false);//设置本地图像预览镜像模式
            TXTRTCHelper.Instance.setLocalViewRotation(TRTCVideoRotation.TRTCVideoRotation0);//设置本地图像预览的顺时针旋转角度
            TXTRTCHelper.Instance.setVideoEncoderMirror(false);//设置编码器输出的画面镜像模式
            // Dual encoding sends a 320x240, 15 fps, 100 kbps small stream beside the 640x360 big
            // one, and receivers are asked to prefer the big stream.
            TRTCVideoEncParam paramSmall = new TRTCVideoEncParam()//小画面
            {
                videoFps = 15,
                videoBitrate = 100,
                videoResolution = TRTCVideoResolution.TRTCVideoResolution_320_240
            };
            TXTRTCHelper.Instance.enableSmallVideoStream(true, ref paramSmall);//打开大小画面双路编码模式
            TXTRTCHelper.Instance.setPriorRemoteVideoStreamType(TRTCVideoStreamType.TRTCVideoStreamTypeBig);//设置大小画面的优先级
            ComLogHelper.Info("进入房间SDK:" + TXTRTCHelper.Instance.getSDKVersion());

            RelayItemViewModel item = RelayMinFrameViewModels.FirstOrDefault(M => M.UserId != null && M.UserId.Equals(GetIMUserId()));

            // Video is unmuted for every user; whether a camera actually shows is tracked through
            // the tile's IsOpenVideo.
            TXTRTCHelper.Instance.muteLocalVideo(false);
            // Only a presenter with a camera keeps IsOpenVideo on the tile, and this branch only
            // logs; for anyone else the flag is cleared.
            if (!CameraIsNull && IsPresenter && LiveType != LiveType.RECORDE)
            {
                ComLogHelper.Info("进入房间-(主持人)开启摄像头采集");
            }
            else if (item != null)
            {
                item.IsOpenVideo = false;
            }
            // Audio capture starts for everyone and is then muted unless the user is presenter and
            // the Voices list is non-empty.
            TXTRTCHelper.Instance.startLocalAudio();
            if (!VoicesIsNull && IsPresenter)    //是否是主持人开麦克风
            {
                if (item != null)
                {
                    item.IsOpenVoice = true;
                }
                ComLogHelper.Info("进入房间-开启摄麦克风采集");
            }
            else
            {
                TXTRTCHelper.Instance.muteLocalAudio(true);
            }
            // Recomputes the large tile's state from its flags while it still shows the local
            // user, as set in Initialize.
            if (maxFrameControl.UserId != null && maxFrameControl.UserId.Equals(GetIMUserId()))
            {
                SetRelayView(MaxFrameControl, false, false);
            }
            ComLogHelper.Info("进入房间-开启用户音量提示");
            // Turns on the SDK volume reports at a 300 ms interval; the volume callback handles
            // them.
            TXTRTCHelper.Instance.enableAudioVolumeEvaluation(300);

            //录制直播
            if (IsPresenter && Isrecord)
            {
                // The recorder is created once, from the FFmpeg path in IConfigService and the
                // mixed stream's pull URL, and reused on later entries; Record is called on each
                // entry.
                if (FFmpegRec == null)
                {
                    var FFmpegPath = AutofacLocator.Current
                        .Resolve<IConfigService>().GetFFmpegPath();
                    var pullDomain = GetPullServiceUrl();//获取拉取连接
                    FFmpegRec = new FFmpegRecordHelper(FFmpegPath, pullDomain, LiveInfo.Id,LiveInfo.Name);
                }
                FFmpegRec.Record();
            }
        }

        /// <summary>
        /// 退出房间
        /// </summary>
        public void ExitRoom()
        {
            // Calls the SDK only when the base reports that the room was entered.
            if (IsEnterRoom)
            {
                TXTRTCHelper.Instance.exitRoom();
            }
        }

        public void SetNetworkSignalTipContent(string tipStr)
        {
            NetworkSignalTipContent = tipStr;
        }

        /// <summary>
        /// Runs when small tiles first become visible and the large tile shows the local user. A
        /// local tile rendering video (LocalVoiceIn or VoiceIn) has its view moved into the large
        /// grid unless the large tile already renders. In any other state its values are copied to
        /// the large tile and the small tile is set to LocalVoiceOut.
        /// </summary>
        public void SetInitMaxFrame()
        {
            var item = RelayMinFrameViewModels.FirstOrDefault(M => M.UserId != null && M.UserId.Equals(GetIMUserId()));
            if (item != null && maxFrameControl.UserId.Equals(item.UserId))
            {
                switch (item.ConversationModelEnum)
                {
                    case ConversationModelEnum.LocalVoiceIn:
                    case ConversationModelEnum.VoiceIn:
                        if (maxFrameControl.ConversationModelEnum != ConversationModelEnum.LocalVoiceIn && maxFrameControl.ConversationModelEnum != ConversationModelEnum.VoiceIn)
                        {
                            MaxFrameRelayChangePosition(item);
                            RemoveCustomVideoView((item.UIElementFrame as Grid), item.UserId, item.StreamType);
                            AddCustomVideoView((maxFrameControl.UIElementFrame as Grid), maxFrameControl.UserId, MaxFrameControl.StreamType, maxFrameControl.UserId.Equals(GetIMUserId()));
                        }
                        break;
                    default:
                        MaxFrameRelayChangePosition(item);
                        item.ConversationModelEnum = ConversationModelEnum.LocalVoiceOut;
                        break;
                }
            }
        }

        /// <summary>
        /// Enlarges the tile of userId and stream type while holding mixFrameLock. ResetFrameLayout
        /// first hands the current large user back to their tile; then the target tile's state
        /// moves to the large tile and its video view is attached to the large grid. If no tile
        /// matches, only the reset happens, which can leave the large tile without a user.
        /// </summary>
        public void SetMaxFrame(string userId, TRTCVideoStreamType StreamTypeSub = TRTCVideoStreamType.TRTCVideoStreamTypeBig)
        {
            lock (mixFrameLock)
            {
                ResetFrameLayout(StreamTypeSub);
                var item = RelayMinFrameViewModels.FirstOrDefault(M => M.UserId != null && M.UserId.Equals(userId) && M.StreamType == StreamTypeSub);

                if (item != null)
                {
                    // The local screen share is not re-rendered: the large tile takes its identity
                    // with ScreenOpen, the small tile goes to LocalVoiceOut, and the method
                    // returns.
                    if (GetIMUserId().Equals(item.UserId) && item.StreamType == TRTCVideoStreamType.TRTCVideoStreamTypeSub)
                    {
                        MaxFrameControl.ConversationModelEnum = ConversationModelEnum.ScreenOpen;
                        MaxFrameControl.StreamType = TRTCVideoStreamType.TRTCVideoStreamTypeSub;
                        MaxFrameControl.UserId = item.UserId;
                        MaxFrameControl.UserName = item.UserName;

                        item.ConversationModelEnum = ConversationModelEnum.LocalVoiceOut;
                        return;
                    }
                    // A tile that renders video gives up its view: the view is detached from the
                    // small grid, and the large tile is set to LocalVoiceIn with video on.
                    if (item.ConversationModelEnum == ConversationModelEnum.LocalVoiceIn || item.ConversationModelEnum == ConversationModelEnum.VoiceIn)
                    {
                        RemoveCustomVideoView((item.UIElementFrame as Grid), item.UserId, StreamTypeSub);
                        item.ConversationModelEnum = ConversationModelEnum.LocalVoiceOut;

                        MaxFrameControl.ConversationModelEnum = ConversationModelEnum.LocalVoiceIn;
                        item.IsOpenVideo = true;
                    }
                    else
                    {
                        // Otherwise the large tile inherits the tile's state, with LocalVoiceOut
                        // mapped to LocalVoiceIn; for example, an UnVoiceIn tile stays UnVoiceIn.
                        MaxFrameControl.ConversationModelEnum = item.ConversationModelEnum == ConversationModelEnum.LocalVoiceOut ? ConversationModelEnum.LocalVoiceIn : item.ConversationModelEnum;
                    }
                    MaxFrameControl.IsOneself = item.IsOneself;
                    MaxFrameControl.UserName = item.UserName;
                    // The view is attached before UserId is updated, using userId directly; the
                    // last argument marks the local user.
                    AddCustomVideoView((MaxFrameControl.UIElementFrame as Grid), userId, item.StreamType, userId.Equals(GetIMUserId()));
                    MaxFrameControl.UserId = userId;
                    MaxFrameControl.IsOpenVideo = item.IsOpenVideo;
                    MaxFrameControl.StreamType = StreamTypeSub;
                }
            }
        }

        /// <summary>
        /// Copies identity and flags from a tile to the large tile without touching any video view.
        /// A LocalVoiceOut state is not copied, so in that case the large tile keeps its previous
        /// state.
        /// </summary>
        public void MaxFrameRelayChangePosition(RelayItemViewModel item)
        {
            MaxFrameControl.UserId = item.UserId;
            MaxFrameControl.UserName = item.UserName;
            if (item.ConversationModelEnum != ConversationModelEnum.LocalVoiceOut)
            {
                MaxFrameControl.ConversationModelEnum = item.ConversationModelEnum;
            }
            MaxFrameControl.IsOpenVideo = item.IsOpenVideo;
            MaxFrameControl.IsOpenVoice = item.IsOpenVoice;
        }

        /// <summary>
        /// 重置放大位置本来的视图
        /// </summary>
        public void ResetFrameLayout(TRTCVideoStreamType StreamTypeSub = TRTCVideoStreamType.TRTCVideoStreamTypeBig)
        {
            // Finds the tile the large tile came from, matched on user and stream type; when there
            // is none, nothing is reset.
            var item = RelayMinFrameViewModels.FirstOrDefault(M => M.UserId != null && M.UserId.Equals(MaxFrameControl.UserId) && M.StreamType == MaxFrameControl.StreamType);
            if (item == null)
            {
                return;
            }

            // For the local screen share only the states are swapped back and no view is moved,
            // consistent with SetMaxFrame.
            if (GetIMUserId().Equals(item.UserId) && item.StreamType == TRTCVideoStreamType.TRTCVideoStreamTypeSub)
            {
                MaxFrameControl.ConversationModelEnum = ConversationModelEnum.LocalVoiceOut;
                item.ConversationModelEnum = ConversationModelEnum.ScreenOpen;
                return;
            }

            // When the large tile renders video, the view moves back: it is detached from the
            // large grid and re-attached to the tile. The tile becomes LocalVoiceIn and the large
            // tile OtherVoiceOut, keeping its user.
            if (maxFrameControl.ConversationModelEnum == ConversationModelEnum.LocalVoiceIn || maxFrameControl.ConversationModelEnum == ConversationModelEnum.VoiceIn)
            {
                RemoveCustomVideoView((MaxFrameControl.UIElementFrame as Grid), MaxFrameControl.UserId, MaxFrameControl.StreamType);
                item.ConversationModelEnum = ConversationModelEnum.LocalVoiceIn;
                MaxFrameControl.ConversationModelEnum = ConversationModelEnum.OtherVoiceOut;
                AddCustomVideoView((item.UIElementFrame as Grid), item.UserId, MaxFrameControl.StreamType, item.UserId.Equals(GetIMUserId()));
            }
            else
            {
                // Otherwise the tile takes the large tile's state, and the large tile is cleared
                // to no user with video and voice off.
                item.ConversationModelEnum = MaxFrameControl.ConversationModelEnum;
                MaxFrameControl.ConversationModelEnum = ConversationModelEnum.LocalVoiceOut;
                MaxFrameControl.UserId = null;
                MaxFrameControl.IsOpenVideo = false;
                MaxFrameControl.IsOpenVoice = false;
            }
        }

        /// <summary>
        /// Places a user's stream in a tile, reusing the tile that already holds that user and
        /// stream type or else the first tile with no user. When every tile is taken, the call does
        /// nothing. Afterwards SetViewFrameStatus re-evaluates whether small tiles are shown.
        /// </summary>
        public void AddUserFrame(ConversationModelEnum conversationModelEnum, string userId, TRTCVideoStreamType StreamTypeSub = TRTCVideoStreamType.TRTCVideoStreamTypeBig)
        {
            var itemModel = RelayMinFrameViewModels.FirstOrDefault(M => M.UserId != null && M.UserId.Equals(userId) && M.StreamType == StreamTypeSub);
            if (itemModel == null)
            {
                itemModel = RelayMinFrameViewModels.FirstOrDefault(M => string.IsNullOrEmpty(M.UserId));
            }
            if (itemModel == null)
            {
                return;
            }
            itemModel.UserId = userId;
            itemModel.UserName = GetUserNameByUserId(userId);
            itemModel.ConversationModelEnum = conversationModelEnum;
            itemModel.StreamType = StreamTypeSub;
            itemModel.IsDisplayView = true;
            // userId must be non-null, since Equals is called on it.
            itemModel.IsOneself = userId.Equals(GetIMUserId());
            SetViewFrameStatus();
        }

        /// <summary>
        /// 用户画面改变
        /// </summary>
        /// <param name="userid">用户帐号</param>
        /// <param name="available">是否添加</param>
        public void UserFrameChange(string userid, bool available, bool isStreamAvailable = false, bool local = false)
        {
            // isStreamAvailable selects the sub stream, otherwise the big camera stream. The large
            // tile is searched first, so a user shown large is updated there rather than in the
            // small tile.
            var userStreamType = isStreamAvailable ? TRTCVideoStreamType.TRTCVideoStreamTypeSub : TRTCVideoStreamType.TRTCVideoStreamTypeBig;
            RelayItemViewModel itemModel = null;
            if (maxFrameControl != null && !string.IsNullOrEmpty(maxFrameControl.UserId) && maxFrameControl.UserId.Equals(userid) && maxFrameControl.StreamType == userStreamType)
            {
                itemModel = maxFrameControl;
            }
            else
            {
                itemModel = RelayMinFrameViewModels.FirstOrDefault(M => M.UserId != null && M.UserId.Equals(userid) && M.StreamType == userStreamType);
            }

            if (available)
            {
                if (itemModel != null)
                {
                    // Turning video on sets LocalVoiceIn and attaches the SDK view for the chosen
                    // stream; local tells AddCustomVideoView the view belongs to the local user.
                    itemModel.ConversationModelEnum = ConversationModelEnum.LocalVoiceIn;
                    itemModel.IsOpenVideo = true;
                    itemModel.StreamType = userStreamType;
                    AddCustomVideoView((itemModel.UIElementFrame as Grid), userid, isStreamAvailable ? TRTCVideoStreamType.TRTCVideoStreamTypeSub : TRTCVideoStreamType.TRTCVideoStreamTypeBig, local);
                }
            }
            else
            {
                // Turning video off detaches the view through RemoveUserFrameByUserId, and the
                // state then follows voice: OtherVoiceOut without voice, UnVoiceIn with voice.
                if (itemModel != null && !itemModel.IsOpenVoice)
                {
                    itemModel.IsOpenVideo = false;
                    RemoveUserFrameByUserId(userid, isStreamAvailable, true);
                    itemModel.ConversationModelEnum = ConversationModelEnum.OtherVoiceOut;
                }
                else if (itemModel != null && itemModel.IsOpenVoice)
                {
                    itemModel.IsOpenVideo = false;
                    RemoveUserFrameByUserId(userid, isStreamAvailable, true);
                    itemModel.ConversationModelEnum = ConversationModelEnum.UnVoiceIn;
                }
            }

            // The matching mix entry gets the new camera and audio flags, which
            // SetPresetLayoutItemInputType reads; this method does not push the layout itself.
            if (itemModel != null)
            {
                var streamUser = MixStreamVideoMeta.FirstOrDefault(M => M.userId.Equals(itemModel.UserId) && M.streamType == itemModel.StreamType);

                if (streamUser != null)
                {
                    streamUser.IsOpenCamera = itemModel.IsOpenVideo;
                    streamUser.Audio = itemModel.IsOpenVoice;
                }
            }
        }

        /// <summary>
        /// 用户语音变化
        /// </summary>
        public void UserVoiceChange(string userId, bool voiceAvailable)
        {
            // Only the user's first tile is updated. Its state is recomputed and copied to the
            // large tile when that tile shows the same stream.
            var itemModel = RelayMinFrameViewModels.FirstOrDefault(M => M.UserId != null && M.UserId.Equals(userId));
            if (itemModel != null)
            {
                itemModel.IsOpenVoice = voiceAvailable;
                SetSpokesmanUserStatus(itemModel);

                // Every mix entry of the user, camera and sub stream alike, gets the audio flag;
                // ToList copies the matches before the loop.
                foreach (var item in MixStreamVideoMeta.Where(M => M.userId.Equals(itemModel.UserId)).ToList())
                {
                    if (item.userId.Equals(itemModel.UserId))
                    {
                        item.Audio = voiceAvailable;
                    }
                }
            }

            UpdateMixTranCodeInfo();
        }

        /// <summary>
        /// 设置对应的发言者的UI状态
        /// </summary>
        /// <param name="relayItem">对应辅助对象</param>
        /// <param name="ipOpenStreamTypeSub">是否是屏幕识别对象（修改放大对象）</param>
        public void SetSpokesmanUserStatus(RelayItemViewModel relayItem, bool ipOpenStreamTypeSub = false)
        {
            // The large tile is affected when it has no user or the same user, and in both cases
            // the same stream type.
            bool isAboutMaxControl = maxFrameControl.UserId == null || maxFrameControl.UserId.Equals(relayItem.UserId);
            isAboutMaxControl = (isAboutMaxControl && maxFrameControl.StreamType == relayItem.StreamType) ? true : false;

            // Example: a tile with video on and voice off becomes LocalVoiceIn. If the large tile
            // is affected, it takes that state and those flags and is recomputed itself, and the
            // maxDispaly call then sets the small tile to LocalVoiceOut.
            SetRelayView(relayItem, ipOpenStreamTypeSub, false);
            if (isAboutMaxControl)
            {
                maxFrameControl.ConversationModelEnum = relayItem.ConversationModelEnum;
                maxFrameControl.IsOpenVideo = relayItem.IsOpenVideo;
                maxFrameControl.IsOpenVoice = relayItem.IsOpenVoice;
                SetRelayView(maxFrameControl, ipOpenStreamTypeSub, false);
                SetRelayView(relayItem, ipOpenStreamTypeSub, true);
                maxFrameControl.IsOneself = relayItem.IsOneself;
                maxFrameControl.UserName = relayItem.UserName;
            }
        }

        /// <summary>
        /// Maps a tile's voice and video flags to its state: both on gives VoiceIn, video only
        /// LocalVoiceIn, voice only UnVoiceIn, neither OtherVoiceOut. With maxDispaly true, every
        /// case gives LocalVoiceOut instead. A null tile, or ipOpenStreamTypeSub true, leaves the
        /// tile unchanged.
        /// </summary>
        private static void SetRelayView(RelayItemViewModel relayItem, bool ipOpenStreamTypeSub, bool maxDispaly)
        {
            if (relayItem != null && !ipOpenStreamTypeSub)
            {
                {
                    var M = relayItem;
                    if (M.IsOpenVoice && M.IsOpenVideo)
                    {

                        if (maxDispaly)
                        {
                            M.ConversationModelEnum = ConversationModelEnum.LocalVoiceOut;
                            return;
                        }
                        M.ConversationModelEnum = ConversationModelEnum.VoiceIn;
                        return;
                    }
                }


                {
                    var M = relayItem;
                    if (M.IsOpenVideo && !M.IsOpenVoice)
                    {

                        if (maxDispaly)
                        {
                            M.ConversationModelEnum = ConversationModelEnum.LocalVoiceOut;
                            return;
                        }
                        M.ConversationModelEnum = ConversationModelEnum.LocalVoiceIn;
                        return;
                    }
                }

                {
                    var M = relayItem;
                    if (!M.IsOpenVideo && M.IsOpenVoice)
                    {

                        if (maxDispaly)
                        {
                            M.ConversationModelEnum = ConversationModelEnum.LocalVoiceOut;
                            return;
                        }
                        M.ConversationModelEnum = ConversationModelEnum.UnVoiceIn;
                        return;
                    }
                }

                {
                    var M = relayItem;
                    if (!M.IsOpenVideo && !M.IsOpenVoice)
                    {

                        if (maxDispaly)
                        {
                            M.ConversationModelEnum = ConversationModelEnum.LocalVoiceOut;
                            return;
                        }
                        M.ConversationModelEnum = ConversationModelEnum.OtherVoiceOut;

                    }
                }
            }
        }

        /// <summary>
        /// 根据UserId移除用户画面
        /// </summary>
        /// <param name="userId">用户Id</param>
        /// <param name="IstreamType">是否是屏幕</param>
        public void RemoveUserFrameByUserId(string userId, bool IstreamType = false, bool isDisplayView = true)
        {
            // IstreamType selects the sub stream; the tile is found by user and stream type, and
            // nothing happens if none matches.
            var item = RelayMinFrameViewModels.FirstOrDefault(M => M.UserId != null && M.UserId.Equals(userId) && M.StreamType == (IstreamType ? TRTCVideoStreamType.TRTCVideoStreamTypeSub : TRTCVideoStreamType.TRTCVideoStreamTypeBig));
            if (item != null)
            {
                // The local screen-share tile keeps its state and has no view detached; every
                // other tile loses its view and goes to LocalVoiceOut.
                if (!IstreamType || !userId.Equals(GetIMUserId()) || item.StreamType != TRTCVideoStreamType.TRTCVideoStreamTypeSub)
                {
                    RemoveCustomVideoView((item.UIElementFrame as Grid), item.UserId, IstreamType ? TRTCVideoStreamType.TRTCVideoStreamTypeSub : TRTCVideoStreamType.TRTCVideoStreamTypeBig);
                    item.ConversationModelEnum = ConversationModelEnum.LocalVoiceOut;
                }

                // The large tile's state is reset too when it shows the same stream, but its view
                // is not detached here.
                if (!string.IsNullOrEmpty(MaxFrameControl.UserId) && MaxFrameControl.UserId.Equals(userId) && MaxFrameControl.StreamType == item.StreamType)
                {
                    MaxFrameControl.ConversationModelEnum = ConversationModelEnum.LocalVoiceOut;
                }
                // isDisplayView false disposes the tile; true keeps it in place.
                if (!isDisplayView)
                {
                    item.Dispose();
                }
            }
        }

        /// <summary>
        /// 用户退出房间后更新页面渲染
        /// </summary>
        /// <param name="userId">用户ID为空时代表退出房间-退出房间前请使用腾讯UI组件退出；</param>
        public void UserExitRoom(string userId)
        {
            List<RelayItemViewModel> relayItemViews;
            // A userId clears only that user's tiles; null or empty clears and disposes every tile
            // in RelayMinFrameViewModels.
            if (!string.IsNullOrEmpty(userId))
            {
                relayItemViews = RelayMinFrameViewModels.FindAll(M => M.UserId != null && M.UserId.Equals(userId));
            }
            else
            {
                relayItemViews = RelayMinFrameViewModels;
            }
            foreach (var item in relayItemViews)
            {
                // Each tile has its view detached and is then disposed.
                RemoveUserFrameByUserId(item.UserId, (item.StreamType == TRTCVideoStreamType.TRTCVideoStreamTypeSub), true);
                item.Dispose();
            }
            // If the leaving user was shown large, the large tile is cleared and disposed and the
            // local camera is enlarged instead; with a null userId this check never matches.
            if (!string.IsNullOrEmpty(maxFrameControl.UserId) && maxFrameControl.UserId.Equals(userId))
            {
                RemoveUserFrameByUserId(maxFrameControl.UserId, (maxFrameControl.StreamType == TRTCVideoStreamType.TRTCVideoStreamTypeSub), true);
                maxFrameControl.Dispose();
                SetMaxFrame(GetIMUserId(), TRTCVideoStreamType.TRTCVideoStreamTypeBig);
            }
        }



        /// <summary>
        /// 当前用户设备状态更改后
        /// </summary>
        /// <param name="isOpenCamera">是否打开摄像头</param>
        /// <param name="isOpenVoice">是否开启音频</param>
        /// <param name="ipOpenStreamTypeSub">是否打开屏幕分享</param>
        public void UserDeviceStatusChange(bool? isOpenCamera, bool? isOpenVoice, bool? ipOpenStreamTypeSub)
        {
            // A null argument means no change for that device. The local user's first tile must
            // exist; otherwise the change is only logged.
            var itemModel = RelayMinFrameViewModels.FirstOrDefault(M => M.UserId != null && M.UserId.Equals(GetIMUserId()));
            if (itemModel == null)
            {
                ComLogHelper.Error(GetType(), "【当前用户设备变更】没有找到用户画面！");
                return;
            }

            if (isOpenCamera != null)
            {
                // Turning the camera off stops the preview and, for the presenter, marks the mix
                // entry off with zero size and pushes a new layout.
                if (!isOpenCamera.Value)
                {
                    TXTRTCHelper.Instance.stopLocalPreview();
                    if (IsPresenter)
                    {
                        var streamUser = MixStreamVideoMeta.FirstOrDefault(M => M.userId.Equals(GetIMUserId()) && M.streamType == TRTCVideoStreamType.TRTCVideoStreamTypeBig);
                        if (streamUser != null)
                        {
                            streamUser.IsOpenCamera = false;
                            streamUser.width = 0;
                            streamUser.height = 0;
                            UpdateMixTranCodeInfo();
                        }
                    }
                }
                else
                {
                    // Turning it on starts the preview only when a camera is present, but the tile
                    // is marked on either way.
                    if (!CameraIsNull)
                    {
                        TXTRTCHelper.Instance.startLocalPreview(IntPtr.Zero);
                    }
                }
                itemModel.IsOpenVideo = isOpenCamera.Value;
                // UserFrameChange then attaches or detaches the local view and syncs the mix entry
                // flags.
                UserFrameChange(GetIMUserId(), isOpenCamera.Value, false, true);
            }
            if (isOpenVoice != null)
            {
                // For the presenter, the mix entry's audio flag is updated and the layout pushed
                // before the SDK mute changes.
                if (IsPresenter)
                {
                    var streamUser = MixStreamVideoMeta.FirstOrDefault(M => M.userId.Equals(GetIMUserId()) && M.streamType == TRTCVideoStreamType.TRTCVideoStreamTypeBig);
                    if (streamUser != null)
                    {
                        streamUser.Audio = isOpenVoice.Value;
                        UpdateMixTranCodeInfo();
                    }
                }
                // muteLocalAudio takes the inverse: opening voice unmutes.
                TXTRTCHelper.Instance.muteLocalAudio(!isOpenVoice.Value);
                itemModel.IsOpenVoice = isOpenVoice.Value;
            }
            // A null ipOpenStreamTypeSub counts as false, so the tile state is recomputed unless a
            // share is flagged.
            SetSpokesmanUserStatus(itemModel, ipOpenStreamTypeSub.GetValueOrDefault());
        }

        /// <summary>
        /// Sets the fixed parts of the mixed stream on the shared builder (room id, output stream
        /// id and encode settings); it is meant to run before UpdateMixTranCodeInfo. The output id
        /// is the same RoomNumber_Id string that GetPullServiceUrl puts in the pull path.
        /// </summary>
        public void SetBaseUpdateMixTranCodeParems()//合流前确定好基础参数
        {
            // The room id is passed as a function, so it is read from LiveInfo when the builder
            // uses it.
            MixTranCodeService.SetRoomId(() => LiveInfo.RoomNumber.Value)
                .BuilderOutputParams((outPara) =>
                {
                    // Example: RoomNumber 1001 and Id abc give the stream id 1001_abc.
                    outPara.StreamId = $"{LiveInfo.RoomNumber}_{LiveInfo.Id}";
                })
                .BuilderEncodeParams((encode) =>
                {
                    // Output is 1280x720 video at 20 fps and 1500 kbps with a GOP of 3, and 44100
                    // Hz stereo audio at 64; the background values are passed as given.
                    encode.AudioSampleRate = 44100;
                    encode.AudioBitrate = 64;
                    encode.AudioChannels = 2;
                    encode.VideoWidth = 1280;
                    encode.VideoHeight = 720;
                    encode.VideoBitrate = 1500;
                    encode.VideoFramerate = 20;
                    encode.VideoGop = 3;
                    encode.BackgroundImageId = 387;
                    encode.BackgroundColor = 3751748;
                })
                .BuilderLayoutParams((loayoutPara) =>
                {
                    // Template 2 with an empty user list is the starting layout;
                    // UpdateMixTranCodeInfo replaces it with template 4 and a preset layout.
                    loayoutPara.Template = 2;
                    loayoutPara.MixVideoUids = new List<string>();
                })
            ;
        }

        /// <summary>
        /// Public entry that pushes the current layout without waiting for a device or room event.
        /// </summary>
        public void SetUpdateMixTranCodeInfo()
        {
            UpdateMixTranCodeInfo();
        }

        /// <summary>
        /// Runs the stop request on a task and blocks the caller until the service answers, then
        /// returns its result.
        /// </summary>
        protected bool StopMixTranCode()
        {
            var task = new Task<bool>(() => { return MixTranCodeService.StopMixTranCode().Result; });
            task.Start();
            return task.Result;
        }

        /// <summary>
        /// Rebuilds and pushes the mixed-stream layout from MixStreamVideoMeta. The static _mutex
        /// serialises calls, and the finally block releases it on every path, including the early
        /// return for non-presenters. As async void it cannot be awaited by callers, so errors are
        /// logged here.
        /// </summary>
        protected override async void UpdateMixTranCodeInfo()
        {
            try
            {
                await _mutex.WaitAsync();
                base.UpdateMixTranCodeInfo();
                if (!IsPresenter)
                {
                    return;
                }
                // An empty meta list sends nothing.
                if (MixStreamVideoMeta.Count > 0)
                {
                    // The first sub-stream entry, if any, is the shared screen.
                    var streamUser = MixStreamVideoMeta.FirstOrDefault(M => M.streamType == TRTCVideoStreamType.TRTCVideoStreamTypeSub);
                    var config = new List<PresetLayoutConfigModel>();

                    // A full-screen layout is used when a share is being set up or shown and, in
                    // the same clause, a sub stream exists while the large tile shows a sub
                    // stream; it is also used whenever there is exactly one entry. Example: a lone
                    // camera entry gives a single 1280x720 full-screen item.
                    if ((IsSeachScreenCapture || IsAvailableScreenCapture) && ((streamUser != null && !string.IsNullOrEmpty(maxFrameControl.UserId) && maxFrameControl.StreamType == TRTCVideoStreamType.TRTCVideoStreamTypeSub)) || MixStreamVideoMeta.Count == 1)
                    {
                        MixTranCodeService.BuilderLayoutParams((loayoutPara) =>
                    {
                        loayoutPara.Template = 4;

                        loayoutPara.PlaceHolderMode = LayoutPlaceHolder.REMOTE_USER_ID_AUTO;
                        int PlaceImageId = 0;
                        if (streamUser == null)
                        {
                            // The single entry gets a placeholder and input type from its flags
                            // only when there is no shared screen; a shared screen keeps both at
                            // 0.
                            PlaceImageId = SetPlaceImageId(SetPresetLayoutItemInputType(MixStreamVideoMeta.First()), true);
                        }
                        int MixInputType = 0;
                        if (streamUser == null)
                        {
                            MixInputType = SetPresetLayoutItemInputType(MixStreamVideoMeta.First());
                        }
                        // StreamType is 0 only when the sole entry is a camera stream; otherwise
                        // the item targets the sub stream, of the sharing user or else the first
                        // entry's user.
                        config.Add(new PresetLayoutConfigModel()
                        {
                            ImageWidth = 1280,
                            ImageHeight = 720,
                            LocationX = 0,
                            LocationY = 0,
                            RenderMode = 2,
                            StreamType = MixStreamVideoMeta.Count == 1 && MixStreamVideoMeta.First().streamType != TRTCVideoStreamType.TRTCVideoStreamTypeSub ? 0 : 1,
                            ZOrder = 3,
                            UserId = streamUser?.userId ?? MixStreamVideoMeta.FirstOrDefault()?.userId,
                            MixInputType = MixInputType == -1 ? 0 : MixInputType,
                            PlaceImageId = PlaceImageId
                        });
                    });
                    }
                    else
                    {
                        MixTranCodeService.BuilderLayoutParams((loayoutPara) =>
                      {
                          loayoutPara.Template = 4;
                          // Otherwise the large tile's stream fills the main area; if the large
                          // tile has no user, the first occupied small tile is used and named as
                          // the main video user.
                          RelayItemViewModel relayItemView = MaxFrameControl;
                          if (string.IsNullOrEmpty(MaxFrameControl.UserId))
                          {
                              relayItemView = RelayMinFrameViewModels.FirstOrDefault(M => !string.IsNullOrEmpty(M.UserId));
                              if (relayItemView == null)
                              {
                                  ComLogHelper.Error("没有一个发言用户，无法混流");
                                  // This returns only from the lambda and leaves config empty; the
                                  // count check after the builder call then stops the update.
                                  return;
                              }
                              ComLogHelper.Debug("主持人大画面没有画面,随便获取一个画面进行混流");
                              loayoutPara.MainVideoUserId = relayItemView.UserId;
                          }
                          if (string.IsNullOrEmpty(relayItemView.UserId))
                          {
                              ComLogHelper.Error($"混流-主画面UserId为null，当前混流对象长度：{MixStreamVideoMeta.Count}");
                          }
                          // The main item is built from the mix entry matching that user and
                          // stream type.
                          config.Add(BuilderPresetLayoutItem(MixStreamVideoMeta.FirstOrDefault(M => M.userId.Equals(relayItemView.UserId) && M.streamType == relayItemView.StreamType), true));
                      });
                        if (config.Count == 0)
                        {
                            return;
                        }
                    }

                    // Remaining entries become side tiles, numbered from 0 in list order.
                    int indexFlag = 0;
                    foreach (var item in MixStreamVideoMeta)
                    {
                        // The entry already used as the main item, matched on user and on the
                        // stream type recorded in config.First().StreamType, is skipped so it is
                        // not drawn twice.
                        if (((config.First().StreamType == 1 && item.streamType == TRTCVideoStreamType.TRTCVideoStreamTypeSub)
                            || (config.First().StreamType == 0 && item.streamType == TRTCVideoStreamType.TRTCVideoStreamTypeBig)) && config.First().UserId.Equals(item.userId))
                        {
                            continue;
                        }
                        else
                        {
                            config.Add(BuilderPresetLayoutItem(item, false, indexFlag));
                            indexFlag++;
                        }
                    }
                    // The preset layout is passed as a function returning the list built above.
                    MixTranCodeService.BuilderPresetLayout(() => config);
                    // A false result from the service is only logged; there is no retry.
                    if (!await MixTranCodeService.UpdateMixTranCode())
                    {
                        ComLogHelper.Error("接口返回混流失败!");
                    }
                    // After a 200 ms pause the pull URL is rebuilt, which logs it.
                    await Task.Delay(200);
                    this.GetPullServiceUrl();
                }
            }
            catch (Exception ex)
            {
                ComLogHelper.Error("混流出现异常：", ex);
            }
            finally
            {
                _mutex.Release();
            }
        }

        /// <summary>
        /// 生成PresetLayoutConfigModel通过传输参数
        /// </summary>
        /// <param name="item"></param>
        /// <param name="isMaxFraame"></param>
        /// <returns></returns>
        PresetLayoutConfigModel BuilderPresetLayoutItem(UserVideoMetaModel item, bool isMaxFraame, int minFrameIndex = 0)
        {
            #region 正常的流程

            PresetLayoutConfigModel presetLayoutConfigModel = new PresetLayoutConfigModel();
            // Canvas split for 1280x720: the main item is 1025x720 at the origin, and side tiles
            // are 255x180 at x 1025, stacked by index, so 1025 + 255 = 1280. Example: index 0 sits
            // at y 0 and index 2 at y 360, and four tiles fill the 720 height.
            if (isMaxFraame)
            {
                presetLayoutConfigModel.ImageHeight = 720;
                presetLayoutConfigModel.ImageWidth = 1025;
            }
            else
            {
                presetLayoutConfigModel.ImageHeight = 180;
                presetLayoutConfigModel.ImageWidth = 255;
                presetLayoutConfigModel.LocationX = 1025;
                presetLayoutConfigModel.LocationY = 180 * minFrameIndex;
                presetLayoutConfigModel.ZOrder = 2;
            }
            // Sub streams use render mode 1 and camera streams 0.
            presetLayoutConfigModel.RenderMode = item.streamType == TRTCVideoStreamType.TRTCVideoStreamTypeSub ? 1 : 0;//目的和目标比例问题 图片缩放方式
            presetLayoutConfigModel.UserId = item.userId;
            int InputType = SetPresetLayoutItemInputType(item);
            // Input type -1 (camera and audio both off) is sent as 0 but still selects the
            // placeholder below.
            presetLayoutConfigModel.MixInputType = InputType == -1 ? 0 : InputType;
            presetLayoutConfigModel.PlaceImageId = SetPlaceImageId(InputType, isMaxFraame);
            presetLayoutConfigModel.StreamType = item.streamType == TRTCVideoStreamType.TRTCVideoStreamTypeSub ? 1 : 0;//流类型
            return presetLayoutConfigModel;
            #endregion
        }

        /// <summary>
        /// Chooses a placeholder image id from the input type and whether the item is the main one:
        /// -1 and 2 each have a main and a side id, and any other type gets 0.
        /// </summary>
        private int SetPlaceImageId(int InputType, bool isMaxFraame)
        {
            switch (InputType)
            {
                case -1: //本地没有推流
                    return isMaxFraame ? 337 : 345;
                case 2://没有打开视频有音频
                    return isMaxFraame ? 340 : 341;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Maps the entry flags: camera and audio off gives -1, audio only 2, camera only 1, both
        /// on 0.
        /// </summary>
        private int SetPresetLayoutItemInputType(UserVideoMetaModel item)
        {
            if (!item.IsOpenCamera && !item.Audio)
            {
                return -1;
            }
            if (!item.IsOpenCamera && item.Audio) //如果用户未开启摄像头，但是用户音频开了
            {
                return 2;
            }
            else if (item.IsOpenCamera && !item.Audio)    //如果用户开启摄像头，但是用户音频关了
            {
                return 1;
            }
            else //如果用户开启摄像头用户音频也开启了
            {
                return 0;
            }
        }

        /// <summary>
        /// Public wrapper over the base SetSpokesmanStatus.
        /// </summary>
        public void SetSpokesman(bool value)
        {
            SetSpokesmanStatus(value);
        }

        /// <summary>
        /// Acts only while the live is running: a spokesman stops the pull stream and sees the
        /// end-speaking label, and anyone else sees the raise-hand label and, outside playback,
        /// starts pulling from GetPullServiceUrl.
        /// </summary>
        public void SetPullStatus()
        {
            if (IsSpokesman)
            {
                if (LiveStatusEnum == LiveStatusEnum.Live)
                {
                    UserPlayer.UserPlayerButConent = "结束发言";
                    UserPlayer.StopPullFlow(false);
                }
            }
            else
            {
                if (LiveStatusEnum == LiveStatusEnum.Live)
                {
                    UserPlayer.UserPlayerButConent = "举手发言";
                    if (LiveType != LiveType.RECORDE)
                        UserPlayer.StartPullFlow(GetPullServiceUrl());
                }
            }
        }

        /// <summary>
        /// 获取拉流地址
        /// </summary>
        /// <returns></returns>
        public string GetPullServiceUrl()
        {
            var pushDomain = "liveplay.example";
            var pullRoomId = $"{LiveInfo.RoomNumber}_{LiveInfo.Id}";
            // ImConfigInfo.Domain replaces scheme and host when set; otherwise the https default
            // host is used. Example: RoomNumber 1001 and Id abc give <host>/live/1001_abc.flv.
            var pullServiceUrl = $"{(ImConfigInfo.Domain ?? "https://" + pushDomain)}/live/{pullRoomId}.flv";
            ComLogHelper.Debug($"【拉流地址】：{pullServiceUrl}");
            return pullServiceUrl;
        }

        /// <summary>
        /// 设置视图框操作状态
        /// </summary>
        public void SetViewFrameStatus()
        {
            // A tile counts as occupied when its UserId is non-empty, and small tiles are shown
            // only when at least two are occupied. Example: the local user alone keeps them
            // hidden; a second user shows them.
            var FindLis = RelayMinFrameViewModels.FindAll(M => M.UserId != null && !string.IsNullOrEmpty(M.UserId));
            if (FindLis != null && FindLis.Count() > 1)
            {
                // On the hidden-to-shown transition SetInitMaxFrame runs first, so the large tile
                // takes over the local user's view.
                if (!IsDislayMinControl)
                {
                    SetInitMaxFrame();
                }
                IsDislayMinControl = true;
            }
            else
            {
                IsDislayMinControl = false;
            }
        }

        /// <summary>
        /// 初始化回播播放器
        /// </summary>
        protected void InitFFmePlayer()
        {
            // Runs only in playback and only once. A spokesman's events come from
            // Trtc_FFmeMediaElement and everyone else's from User_FFmeMediaElement, with the same
            // handlers.
            if (this.LiveType == Models.Enums.LiveType.RECORDE && IsInitFFmeDll == false)
            {
                IsInitFFmeDll = true;
                if (this.IsSpokesman)
                {
                    Trtc_FFmeMediaElement.MediaStateChanged += FFmeMediaElement_MediaStateChanged;
                    Trtc_FFmeMediaElement.SeekingStarted += FFmeMediaElement_SeekingStarted;
                    Trtc_FFmeMediaElement.SeekingEnded += FFmeMediaElement_SeekingEnded;
                    Trtc_FFmeMediaElement.PositionChanged += FFmeMediaElement_PositionChanged;
                    Trtc_FFmeMediaElement.MediaReady += FFmeMediaElement_MediaReady;
                    Trtc_FFmeMediaElement.MediaEnded += FFmeMediaElement_MediaEnded;
                }
                else
                {
                    User_FFmeMediaElement.MediaStateChanged += FFmeMediaElement_MediaStateChanged;
                    User_FFmeMediaElement.PositionChanged += FFmeMediaElement_PositionChanged;
                    User_FFmeMediaElement.SeekingStarted += FFmeMediaElement_SeekingStarted;
                    User_FFmeMediaElement.SeekingEnded += FFmeMediaElement_SeekingEnded;
                    User_FFmeMediaElement.MediaReady += FFmeMediaElement_MediaReady;
                    User_FFmeMediaElement.MediaEnded += FFmeMediaElement_MediaEnded;
                }
            }
        }

        /// <summary>
        /// 回播完成
        /// </summary>
        private void FFmeMediaElement_MediaEnded(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// 视频播放
        /// </summary>
        private void FFmeMediaElement_MediaReady(object sender, EventArgs e)
        {
            // Both elements get a call. The element of the current role seeks to
            // LikePlayStartTimeSpan when a saved position lies ahead of it, setting LoadSeekStart
            // so the seek's state changes are ignored; otherwise it plays. The other role's
            // element is told to Play. Example: a spokesman with a saved 00:05:00 at position 0
            // seeks the Trtc element and plays the User element.
            if (this.LikePlayStartTimeSpan != default(TimeSpan) && this.IsSpokesman && Trtc_FFmeMediaElement.Position < this.LikePlayStartTimeSpan)
            {
                LoadSeekStart = true;
                Trtc_FFmeMediaElement.Seek(this.LikePlayStartTimeSpan);
            }
            else
            {
                Trtc_FFmeMediaElement.Play();
            }

            //数据传入，混流回播
            if (this.LikePlayStartTimeSpan != default(TimeSpan) && !this.IsSpokesman && User_FFmeMediaElement.Position < this.LikePlayStartTimeSpan)
            {
                LoadSeekStart = true;
                User_FFmeMediaElement.Seek(this.LikePlayStartTimeSpan);
            }
            else
            {
                User_FFmeMediaElement.Play();
            }
        }

        #region 视频事件

        /// <summary>
        /// 开始拖动视频进度
        /// </summary>
        private void FFmeMediaElement_SeekingStarted(object sender, EventArgs e)
        {
            // Suppresses MediaStateChanged until SeekingEnded clears the flag.
            LoadSeekStart = true;
        }
        /// <summary>
        /// 拖动视频进度结束回调方法
        /// </summary>
        private void FFmeMediaElement_SeekingEnded(object sender, EventArgs e)
        {
            // Logs a seek record at the new position, which moves LikePlayStartTimeSpan there,
            // then resumes playback.
            LoadSeekStart = false;
            var mediaElement = sender as MediaElement;
            if (mediaElement != null)
            {
                UpdateStudvRecord(mediaElement.Position, "seek");
                mediaElement?.Play();
            }
        }

        /// <summary>
        /// 视频状态改变 
        /// </summary>
        private void FFmeMediaElement_MediaStateChanged(object sender, Unosquare.FFME.Common.MediaStateChangedEventArgs e)
        {
            var mediaElement = sender as MediaElement;
            // State changes are ignored while seeking. Pause and Manual set the loading flag and
            // log a pause record; Play clears the flag.
            if (mediaElement != null && !LoadSeekStart)
            {
                switch (e.MediaState)
                {
                    case MediaPlaybackState.Manual:
                    case MediaPlaybackState.Pause:
                        {
                            IsLoadFFmePlay = true;
                            UpdateStudvRecord(mediaElement.Position, "pause");
                            break;
                        }
                    case MediaPlaybackState.Play:
                        {
                            IsLoadFFmePlay = false;
                            break;
                        }
                }
                // Once MediaPlaybackState is Manual, it keeps that value.
                if (MediaPlaybackState != MediaPlaybackState.Manual)
                {
                    MediaPlaybackState = e.MediaState;
                }
            }
        }

        /// <summary>
        /// 播放进度改变
        /// </summary>
        private void FFmeMediaElement_PositionChanged(object sender, Unosquare.FFME.Common.PositionChangedEventArgs e)
        {
            // A sender that is not a media element passes null, which UpdateStudvRecord ignores.
            TimeSpan? mPosition = default(TimeSpan?);
            var mediaElement = sender as MediaElement;
            if (mediaElement != null)
            {
                var Position = mediaElement.Position;
                mPosition = Position;
            }
            UpdateStudvRecord(mPosition);
        }

        /// <summary>
        /// 更新学习记录
        /// </summary>
        protected void UpdateStudvRecord(TimeSpan? timeSpan, string operate = "playing")
        {
            lock (mLock)
            {
                // Presenters and null positions never report; PositionSpan is the time since the
                // last reported position.
                if (timeSpan != null && !this.IsPresenter)
                {
                    TimeSpan PositionSpan = (TimeSpan)timeSpan - SysLikeStudyTime;
                    // Any operation other than playing (pause, seek, end) reports at once,
                    // spanning LikePlayStartTimeSpan to the current position; afterwards the start
                    // moves to that position unless the operation is end.
                    if (!string.Equals(operate, "playing"))
                    {
                        studentStudyRecord.StartTime = (int)(LikePlayStartTimeSpan).TotalSeconds;
                        studentStudyRecord.EndTime = (int)(timeSpan ?? TimeSpan.Zero).TotalSeconds;
                        studentStudyRecord.Operate = operate;
                        // First turns false once an earlier report has set SysLikeStudyTime to a
                        // non-zero time.
                        if (SysLikeStudyTime != default(TimeSpan))
                        {
                            studentStudyRecord.First = false;
                        }
                        // The service is resolved for each report and called while mLock is held.
                        AutofacLocator.Current.Resolve<MicroLecturerLive.IServices.ILiveService>().UpdateStudyRecord(studentStudyRecord);
                        SysLikeStudyTime = timeSpan ?? TimeSpan.Zero;
                        if (!operate.Equals("end"))
                        {
                            this.LikePlayStartTimeSpan = timeSpan ?? TimeSpan.Zero;
                        }
                    }
                    else if (PositionSpan.TotalSeconds >= 10)
                    {
                        // Playing reports are limited to one per 10 seconds of progress. Example:
                        // after a report at 00:30, position 00:41 reports (11 s later) but 00:35
                        // does not. The start time is not moved here, so each playing report spans
                        // from the last pause or seek.
                        studentStudyRecord.StartTime = (int)(LikePlayStartTimeSpan).TotalSeconds;
                        studentStudyRecord.EndTime = (int)(timeSpan ?? TimeSpan.Zero).TotalSeconds;
                        studentStudyRecord.Operate = operate;
                        if (SysLikeStudyTime != default(TimeSpan))
                        {
                            studentStudyRecord.First = false;
                        }
                        AutofacLocator.Current.Resolve<MicroLecturerLive.IServices.ILiveService>().UpdateStudyRecord(studentStudyRecord);
                        SysLikeStudyTime = timeSpan ?? TimeSpan.Zero;
                    }
                }
            }
        }

        /// <summary>
        /// 判断直播是否时限已经结束
        /// </summary>
        protected bool CheckLikeIsEnd()
        {
            // The end is the real start if set, otherwise the scheduled start, plus VideoDuration
            // seconds. Example: a start of 10:00 with 3600 gives 11:00, and from then on the
            // method returns true. A missing or non-positive duration never counts as ended.
            if (LiveInfo.VideoDuration != null && LiveInfo.VideoDuration > 0)
            {
                DateTime? flagDateTime = LiveInfo.StartTime;
                if (LiveInfo.RealStartTime != null)
                {
                    flagDateTime = LiveInfo.RealStartTime.Value;
                }
                flagDateTime = flagDateTime.Value.AddSeconds((double)this.LiveInfo.VideoDuration);
                if (this.GetSystemDateTime() >= flagDateTime.Value)
                {
                    return true;
                }
            }
            return false;
        }
        #endregion

        /// <summary>
        /// Stops both playback elements, so both must be set.
        /// </summary>
        public void StopLikeVideoPlayer()
        {
            this.User_FFmeMediaElement.Stop();
            this.Trtc_FFmeMediaElement.Stop();
        }
    }
}
