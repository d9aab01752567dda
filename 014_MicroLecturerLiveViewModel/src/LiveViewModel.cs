/*
 * Drives one live classroom window from entry to close. LoadLiveId runs first and stores the ids.
 * LoadedAsync then wires the UI commands and calls LoadLiveInfo, which gets IM config and a
 * signature, registers this object with the function manager, loads the user model and picks
 * presenter or viewer. Callbacks from the live and IM layers (status changes, speak requests,
 * device toggles, remote login) switch the view between pushing, pulling and stopped states,
 * marshalling to the UI dispatcher. Closing runs IsCancelCloseView and then CloseCompleted.
 * StopLiveCommand waits on a semaphore that StartPullStreamCallback releases, so a speaker's stop
 * can end as soon as the server confirms it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;
using System.Windows;
using Autofac;
using Common.CommonLibrary;
using Common.CommonLibrary.Extensions;
using Common.CommonLibrary.FunctionControl;
using Common.IM.IService;
using Common.IM.Model;
using Common.Log;
using Common.Model.Login;
using Common.Mvvm.Extensions;
using Common.Mvvm.Model;
using Common.ServiceLocator;
using DialogView;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using MicroLecturerLive.Common;
using MicroLecturerLive.IServices;
using MicroLecturerLive.Models.Enums;
using MicroLecturerLive.Models.Live;
using MicroLecturerLive.ViewModel.LiveUser;
using RalneNix;
using RalneNix.Enums;
using RalneNix.ViewModels;

namespace MicroLecturerLive.ViewModel
{
    public class LiveViewModel : LiveStateViewTimeModel, IViewLoaded, IViewModel, IViewClose, IViewClosing, IViewCloseCompleted, ICustomEvent<LiveEventInfo>, IFunctionEntity
    {
        /// <summary>
        /// User-list, chat and IM session model for this room. Most speak, camera, microphone and
        /// start/stop actions are delegated to it.
        /// </summary>
        private LiveUserControlModel _liveUserModel;

        /// <summary>
        /// 会议服务
        /// </summary>
        private readonly ILiveService _liveService;

        private readonly IIMService _imService;

        private readonly LoginInfo _loginInfo;

        private readonly FunctionEntityManager _functionEntityManager;

        /// <summary>
        /// 直播Id
        /// </summary>
        private string _liveId;

        private string _courseId;

        private string _chapterId;

        /// <summary>
        /// Q&amp;A panel model built in LoadLiveInfo by RalneNixHelper.GetQaModel. It can be null,
        /// so readers check for null first.
        /// </summary>
        private QaAnswerModel qaModel;
        public QaAnswerModel QaModel
        {
            get => qaModel;
            set => Set(ref qaModel, value);
        }
        public LiveViewModel(LiveUserControlModel liveUserModel, ILiveService liveService, IIMService imService,
            LoginInfo loginInfo, FunctionEntityManager functionEntityManager)
        {
            // The loader stays up until the synchronous LoadLiveInfo hides it, or until
            // LoadedAsync hides it after a failed load.
            ShowLoader("正在进入");
            _liveUserModel = liveUserModel;
            _liveService = liveService;
            _imService = imService;
            _loginInfo = loginInfo;
            _functionEntityManager = functionEntityManager;
        }

        public LiveUserControlModel LiveUserModel
        {
            get => _liveUserModel;
            set => Set(ref _liveUserModel, value);
        }

        /// <summary>
        /// 是否被其他端登发挥限制
        /// </summary>
        public bool IsRemoteLogin { get; private set; }

        /// <summary>
        /// 是否退出会议
        /// </summary>
        private bool IsExitRoom { get; set; }

        /// <summary>
        /// 窗口是否以关闭
        /// </summary>
        public bool IsCloseCompleted { get; set; }

        /// <summary>
        /// 直播按钮状态
        /// </summary>
        public Action<LiveViewModel, LiveDealType> LiveDealStatus { get; set; }

        /// <summary>
        /// Starts in Big. ExpandAndCollapCommand maps Big to Expand and Small to Collap, and other
        /// values stay as they are.
        /// </summary>
        private LiveShowType liveshowtype = LiveShowType.Big;
        /// <summary>
        /// 大小屏显示
        /// </summary>
        public LiveShowType Liveshowtype
        {
            get => liveshowtype;
            set => Set(ref liveshowtype, value);
        }

        /// <summary>
        /// Defaults to a DefaultCloseModel, so Close() can be called before the view assigns its
        /// own close model.
        /// </summary>
        public IViewCloseModel CloseModel { get; set; } = new DefaultCloseModel();

        /// <summary>
        /// 加载会议
        /// </summary>
        /// <param name="trainId">培训班id</param>
        /// <param name="liveId">会议id</param>
        public void LoadLiveId(LiveInfo liveInfo,bool isLive, string trainId, string liveId = null, string courseId = null, string chapterId = null)
        {
            // A non-null LiveInfo here lets LoadLiveInfo skip fetching by _liveId. Course and
            // chapter ids are only copied into ClassDealVModel inside LoadedAsync, so this must
            // run before the view raises Loaded.
            LiveInfo = liveInfo;
            _liveId = liveId;
            _courseId = courseId;
            _chapterId = chapterId;
            TrainId = trainId;
        }

        /// <summary>
        /// 进入会议加载时执行
        /// </summary>
        public async void LoadedAsync()
        {
            // Every command and callback is attached before any awaited call. A click that arrives
            // while the server time or live info is still loading then already has a handler.
            ComLogHelper.Info("进入会议加载中...");
            StartLiveICommand = new RelayCommand(StartLiveCommand);
            ExpandLiveICommand = new RelayCommand(ExpandLiveCommand);
            CollapLiveICommand = new RelayCommand(CollapLiveCommand);
            CheckRecICommand = new RelayCommand(CheckRecCommand);
            ClassDealVModel.StopLiveICommand = new RelayCommand(StopLiveCommand);
            ClassDealVModel.ExpandAndCollapICommand = new RelayCommand(ExpandAndCollapCommand);
            ClassDealVModel.MouseEnterICommand = new RelayCommand(MouseEnterCommand);
            ClassDealVModel.MouseLeaveICommand = new RelayCommand(MouseLeaveCommand);
            ClassDealVModel.ApplyViewDealAction = ApplyViewDeal;
            ClassDealVModel.ConvViewDealAction = ConvViewDeal;
            ClassDealVModel.CourseDesignCoureId = _courseId;
            ClassDealVModel.CourseDesignChapterId = _chapterId;
            UserPlayer.ApplySpeakICommand = new RelayCommand<SpeakEnum>(ApplySpeakCommand);
            UserPlayer.StartAskAndAnswerICommand = new RelayCommand(StartAskAndAnswerCommand);
            LikeStopAction = LikeStopCommand;
            // 获取服务器时间
            await UpdateSystemDateTime();

            // A false result means one of the steps in LoadLiveInfo failed: IM config, signature,
            // entity registration or user-model load. The user sees a dialog and the window is
            // closed through CloseModel.
            if (!await LoadLiveInfo())
            {
                await LiveUserModel.ShowDialog("进入直播失败!");
                HideLoader();
                CloseModel.Close();
            }
            // Reset after loading whether it succeeded or failed, so a remote-login flag from an
            // earlier session does not stop OnExitRoom from closing.
            IsRemoteLogin = false;
        }

        /// <summary>
        /// 仿直播结束会议
        /// </summary>
        private void LikeStopCommand()
        {
            // When no real duration has arrived, the end curtain is built locally from
            // LiveInfo.VideoDuration. It starts at RealStartTime when the server sent one,
            // otherwise at the scheduled StartTime. The stop view then runs in either case.
            if (StopVModel != null && string.IsNullOrEmpty(StopVModel.RealDuration))
            {
                ComLogHelper.Error("仿直播结束会议,会议持续时长为null");
                if (LiveInfo.RealStartTime == null)
                {
                    ComLogHelper.Error("仿直播结束会议,会议开始时为null");
                    StopVModel.SetCurtainTime(LiveInfo.StartTime, LiveInfo.VideoDuration);
                }
                else
                {
                    StopVModel.SetCurtainTime(LiveInfo.RealStartTime.Value, LiveInfo.VideoDuration);
                }
            }
            StopLiveCallback();
        }

        /// <summary>
        /// 开启问答
        /// </summary>
        private void StartAskAndAnswerCommand()
        {
            // Forwards to the command on ClassDealVModel, so the player button and the class panel
            // start Q&A the same way.
            ClassDealVModel.StartAskAndAnswerICommand.Execute(null);
        }

        /// <summary>
        /// 更新举手提示
        /// </summary>
        /// <param name="strtip">提示内容</param>
        public void UpdateApplyTip(string strtip)
        {
            ShowBubble(strtip, 3, 3000);
            // UpdatePopTip runs on the UI thread through Invoke, so speak callbacks can call this
            // from IM threads.
            Application.Current.Dispatcher.Invoke(() =>
            {
                UserPlayer.UpdatePopTip(strtip);
            });
        }

        /// <summary>
        /// 举手发言按钮
        /// </summary>
        /// <param name="senum">发言状态</param>
        private void ApplySpeakCommand(SpeakEnum senum)
        {
            // Small state machine for the raise-hand button. Apply becomes Applying and sends the
            // request. Applying goes back to Apply and cancels it. Invited is used as a reset to
            // the plain Apply state. TemporarySpeakForbidden keeps the button forbidden. Other
            // enum values leave the button as it is.
            switch (senum)
            {
                case SpeakEnum.Apply:
                    UserPlayer.SpeakEnum = SpeakEnum.Applying;
                    UserPlayer.UserPlayerButConent = "撤销发言申请";
                    // ApplySpeak shows its own waiting tip and sends the request. The tip on the
                    // next line then replaces the bubble text.
                    ApplySpeak();
                    UpdateApplyTip("举手中,等待主持人同意");
                    break;
                case SpeakEnum.Applying:
                    UserPlayer.SpeakEnum = SpeakEnum.Apply;
                    UserPlayer.UserPlayerButConent = "申请发言";
                    CancelApplySpeak();
                    break;
                case SpeakEnum.Invited:
                    // Invited does not mean the user is speaking here. Timeout, un-forbid,
                    // invite-error and SetLiveSpeakerStatus all pass Invited just to return the
                    // button to "申请发言".
                    UserPlayer.SpeakEnum = SpeakEnum.Apply;
                    UserPlayer.UserPlayerButConent = "申请发言";
                    break;
                case SpeakEnum.TemporarySpeakForbidden:
                    UserPlayer.SpeakEnum = SpeakEnum.TemporarySpeakForbidden;
                    UserPlayer.UserPlayerButConent = "申请发言";
                    break;
            }
        }

        private void MouseEnterCommand()
        {
            if (ClassDealVModel != null)
            {
                ClassDealVModel.MouseEnterCommand();
            }
        }

        private void MouseLeaveCommand()
        {
            if (ClassDealVModel != null)
            {
                ClassDealVModel.MouseLeaveCommand();
            }
        }

        /// <summary>
        /// 展开收起
        /// </summary>
        private void ExpandAndCollapCommand()
        {
            // ClickExpand records that the toggle came from a click before the panel is told to
            // change. The panel can then tell a click from an automatic change.
            if (ClassDealVModel != null)
            {
                ClassDealVModel.ClickExpand = true;
                ClassDealVModel.LiveDealStatus?.Invoke(ClassDealVModel, LiveDealType.ExpandAndCollap);
            }
            switch (Liveshowtype)
            {
                case LiveShowType.Big:
                    Liveshowtype = LiveShowType.Expand;
                    break;
                case LiveShowType.Small:
                    Liveshowtype = LiveShowType.Collap;
                    break;
            }
            UpdateExpandCollapState();
        }

        /// <summary>
        /// Re-opens a collapsed panel and leaves Big or Small untouched. Expand is the only target
        /// state.
        /// </summary>
        public void ResetExpandCommand()
        {
            if (LiveShowType.Collap == Liveshowtype)
            {
                Liveshowtype = LiveShowType.Expand;
                UpdateExpandCollapState();
            }
        }

        private void ExpandLiveCommand()
        {
            Liveshowtype = LiveShowType.Expand;
            UpdateExpandCollapState();
        }

        private void CollapLiveCommand()
        {
            Liveshowtype = LiveShowType.Collap;
            UpdateExpandCollapState();
        }

        private void CheckRecCommand()
        {
            // Only flips the flag. SetIsRecord sets the real starting value, and StartLiveCommand
            // saves this flag when the live begins.
            Isrecord = !Isrecord;
        }

        /// <summary>
        /// 直播信息变更
        /// </summary>
        public void LiveInfoChangeCallback()
        {
            // The window comes from the view through GetWindow. The dialog is awaited on the
            // window's dispatcher and CloseModel.Close runs only after the user confirms.
            var window = GetWindow();
            window.Dispatcher.Invoke(async () =>
            {
                await DialogHelper.ShowDialogAsync("当前直播信息发生变更，请重新进入！", ShowButtonFlag.Confirm, "确定", "确定", window);
                CloseModel.Close();
            });
        }

        private void UpdateExpandCollapState()
        {
            // Without the class panel there is nothing to redraw, so the layout value is left
            // alone.
            if (ClassDealVModel == null)
            {
                return;
            }
            // Small is never shown as a final state. It is turned into Collap before the view is
            // notified.
            if (Liveshowtype == LiveShowType.Small)
            {
                Liveshowtype = LiveShowType.Collap;
            }
            LiveDealStatus?.Invoke(this, LiveDealType.ExpandCollapState);
        }

        private static readonly object _StopLock = new object();

        /// <summary>
        /// 停止会议
        /// </summary>
        public async void StopLiveCommand()
        {
            // isEndLive stops a second click from starting another stop while the first is still
            // awaiting. Every early return that lets the user keep the live resets it to false.
            if (isEndLive) return;
            isEndLive = true;
            if (IsPresenter)
            {
                var result = new PopTipViewVModel(PopTipType.Contoller);
                Messenger.Default.Send(result, MessengerWindowEnums.Window_PopTipView);
                // The pop-tip view reads its answer into result.Popdeal during Send. Cancel, close
                // or no answer keeps the live running. Any other answer stops screen share, stops
                // mix transcoding and calls the server stop.
                switch (result.Popdeal)
                {
                    case PopTipDeal.None:
                    case PopTipDeal.Cancel:
                    case PopTipDeal.Close:
                        isEndLive = false;
                        return;
                    default:
                        if (ClassDealVModel.Scrshare)
                        {
                            ClassDealVModel.StopScrShareCommand();
                        }
                        ComLogHelper.Info("结束会议=>结束混流");
                        StopMixTranCode();
                        await SendStopLive();

                        break;
                }
            }
            else
            {
                // For a speaker who is not the presenter, the first WaitAsync takes the
                // semaphore's single slot. The second WaitAsync can only succeed within 1500 ms if
                // StartPullStreamCallback releases it after the server moves this user back to
                // viewing.
                await EndSpokesman();
                UpdateApplyTip("正在结束发言...");
                try
                {
                    await _stopSlim.WaitAsync();
                    // On timeout, a user who is still marked as speaker is switched to viewer
                    // locally and any screen share is stopped. The stop then finishes even without
                    // a server callback.
                    if (await _stopSlim.WaitAsync(1500) == false)
                    {
                        if (IsSpokesman)
                        {
                            SetSpokesman(false);
                            SetStartLive();
                            if (ClassDealVModel.Scrshare)
                            {
                                ClassDealVModel.StopScrShareCommand();
                            }
                        }
                    }
                    // Any exception from the semaphore, including a Release when the count is
                    // already at its maximum of 1, is swallowed by the empty catch below.
                    // isEndLive is still cleared after it.
                    _stopSlim.Release();
                }
                catch (Exception)
                {
                }
            }

            isEndLive = false;
        }

        /// <summary>
        /// 成为直播
        /// </summary>
        private async void StartLiveCommand()
        {
            // The device check dialog counts down from 3 and returns its choices on the same
            // object. The selected devices and the "missing" flags are read right after Send, so
            // the handler must fill them before Send returns.
            var setting = new DebugAllDeviceVModel();
            setting.SetCountDownTime(3);
            Messenger.Default.Send(setting, MessengerWindowEnums.DebugDevice_Window);
            SelectedAudio = setting.SelectedAudio;
            SelectedCamera = setting.SelectedCamera;
            SelectedVoice = setting.SelectedVoice;
            CameraIsNull = setting.CameraIsNull;
            AudiosIsNull = setting.AudiosIsNull;
            VoicesIsNull = setting.VoicesIsNull;

            if (setting.IsStartLive)
            {
                // The local view switches to live before the server call. The record choice is
                // saved against the live id, which lets SetIsRecord restore it on a later entry.
                // The one-second delay comes before LiveUserModel.StartLive.
                StartLiveCallback();
                FFmpegRecordHelper.SaveIsRecord(LiveInfo.Id, Isrecord, LiveInfo.Name);
                await Task.Delay(1000);
                await StartLive();
            }
        }

        protected override void OnExitRoom()
        {
            // Cleared first, so the TRTC class is initialised again on the next entry.
            InitTrtcClass = false;
            ExitRoom();
            // Only exits the user chose (IsCancelCloseView, OtherLoginCloseWindowCallback) set
            // IsExitRoom. A remote-login exit is closed by CloseEntity instead, so the window is
            // not closed twice.
            if (IsExitRoom && !IsRemoteLogin)
            {
                CloseModel.Close();
            }
        }

        protected override void VideoAvailableChange(string userid, bool available)
        {
            // Each video change rebuilds the mix-transcode layout. The presenter also keeps the
            // user list's camera icon in step.
            UserFrameChange(userid, available, false);
            UpdateMixTranCodeInfo();
            if (IsPresenter)
            {
                ModifyCameraStatus(userid, available);
            }
        }

        /// <summary>
        /// 学员音频状态改变 更新UI
        /// </summary>
        protected override void UserAudioAvailable(string userId, bool available)
        {
            // Only the presenter updates the user list's microphone state. Other roles just
            // refresh the audio indicator.
            UserVoiceChange(userId, available);
            if (IsPresenter)
            {
                ModifyMicrophoneStatus(userId, available);
            }
        }

        /// <summary>
        /// 加载直播间
        /// </summary>
        private async Task<bool> LoadLiveInfo()
        {
            //进入直播间
            var liveInfo = LiveInfo ?? await _liveService.GetLiveInfo(_liveId);
            // Each step returns false as soon as it fails, before anything is registered, except
            // the entity registration on the next step.
            var imConfigInfo = await _imService.GetConfigInfo();
            if (imConfigInfo == null)
            {
                return false;
            }
            // 获取签名
            var sign = await _imService.GetUserSign(_loginInfo.GetIMId());
            if (sign.IsNullOrEmpty())
            {
                return false;
            }
            imConfigInfo.Sign = sign;
            // 加载IM功能模块
            if (!await _functionEntityManager.AddEntity(this))
            {
                ComLogHelper.Error("登录im失败");
                return false;
            }
            // Presenter status comes only from whether the teacher user id matches the logged-in
            // id. A non-null speakInfo from Load means this user is already a speaker, and the
            // small-room flag is passed on from it.
            var isPresenter = (liveInfo.TeacherUserId == _loginInfo.GetId());
            var (isLoad, speakInfo) = await _liveUserModel.Load(liveInfo, imConfigInfo, isPresenter);
            if (!isLoad)
            {
                ComLogHelper.Error("创建直播失败");
                return false;
            }

            SetIsRecord(liveInfo, isPresenter);


            LoadLiveInfo(liveInfo, imConfigInfo, isPresenter, speakInfo != null);
            LiveUserModel.LiveChatViewModel.SetCurrentConv(liveInfo.GroupId);
            // Normal maps to Train and CourseDesign to Course. Any other Viewtype keeps the Train
            // default.
            QaSourceType type = QaSourceType.Train;
            switch (Viewtype)
            {
                case LiveType.Normal: type = QaSourceType.Train; break;
                case LiveType.CourseDesign: type = QaSourceType.Course; break;
            }
            QaModel = RalneNixHelper.GetQaModel(type);
            if (QaModel != null)
            {
                QaModel.IsPresenter = IsPresenter;
                QaModel.GroupId = LiveInfo.GroupId;
                QaModel.LiveId = LiveInfo.Id;
            }
            if (ClassDealVModel!=null)
            {
                // Non-presenters get a Q&A badge when a current task exists. For CourseDesign
                // rooms with a non-empty task, the Q&A view is also opened for the student side.
                var qaInfo = await RalneNixHelper.GetCurrentTask();
                if (!isPresenter)
                {
                    ClassDealVModel.IsHasQaMsg = qaInfo != null;
                    if (UserPlayer != null)
                    {
                        UserPlayer.IsHasQaMsg = ClassDealVModel.IsHasQaMsg;
                    }
                }

                if (Viewtype == LiveType.CourseDesign  && qaInfo != null && !string.IsNullOrEmpty(qaInfo))
                {
                    RalneNixHelper.OpenQaByTeacherAsync(QaSourceType.Course, null, !QaModel.IsPresenter, QaModel.GroupId, QaModel.LiveId, null, null);
                }
            }

            // When the live started before this user entered, playback begins at once. The
            // speaker's saved camera and microphone flags are used, and both stay null for plain
            // viewers.
            if (liveInfo.LiveStatus == LiveStatusEnum.Start)
            {
                StartLiveCallback(speakInfo?.IsOpenCamera, speakInfo?.IsOpenMicrophone);
            }

            return isLoad;
        }

        private void SetIsRecord(LiveInfo liveInfo, bool isPresenter)
        {
            // Only the presenter's setting matters. GetIsRecord returns a saved choice for this
            // live id. When none is saved (null), recording defaults to on for a live that has not
            // started and off for one already running. Example: nothing saved and the status is
            // Start gives false.
            if (isPresenter)
            {
                Isrecord = FFmpegRecordHelper.GetIsRecord(liveInfo.Id, out _, out _)
                    ?? liveInfo.LiveStatus != LiveStatusEnum.Start;
            }
        }

        #region 用户信息

        /// <summary>
        /// 直播间初始化
        /// </summary>
        /// <param name="liveInfo">直播信息</param>
        /// <param name="imConfigInfo">IM信息</param>
        /// <param name="isPresenter">是否主持人</param>
        /// <param name="isSmallRoom">是否小房间</param>
        private bool LoadLiveInfo(LiveInfo liveInfo, IMConfigInfo imConfigInfo, bool isPresenter, bool isSmallRoom)
        {
            // The lock monitor is removed again in IsCancelCloseView and SendStopLive. While it is
            // registered, SessionLockMonitor pauses and restores mix transcoding.
            ToolClassHelper.SessionLockMonitor(SessionLockMonitor);

            LiveUserModel.LiveChatViewModel.CheckedICommand = new RelayCommandEx(ListUserCheckedCommand);

            // Both the local and the base IsExitRoom flags, and the player's flag, are cleared
            // here, so a room left earlier in this session does not block callbacks now.
            IsExitRoom = false;
            base.IsExitRoom = false;
            UserPlayer.IsExitRoom = false;
            SetLiveRoomInfo(liveInfo, imConfigInfo, isPresenter, isSmallRoom);

            // 设置直播间区域显示信息
            if (ClassDealVModel != null)
            {
                ClassDealVModel.Titleusername = _loginInfo.GetUserName();  //直播间头部
                LiveviewVModel = this;
                if (QaModel != null)
                {
                    QaModel.UserId = _loginInfo.GetId();
                }
            }
            // Runs outside the null check above, so ClassDealVModel is required here. The panel
            // gets a back-reference and presenter mode is set on both the panel and the player.
            ClassDealVModel.LiveViewModel = this;

            //互动面板
            ClassDealVModel.Ismainspeaker = isPresenter;
            UserPlayer.Ismainspeaker = isPresenter;

            HideLoader();
            //加载后进入旁听发言
            GetUserNameAction = GetSpeakerName;
            // Sets the raise-hand button from current permissions before device state is
            // refreshed. This method always returns true. Failures are only reported by the async
            // LoadLiveInfo.
            SetLiveSpeakerStatus();
            ClassDealVModel.UpdateDeviceState();
            return true;
        }
        #endregion

        #region Loaded初始化相关

        /// <summary>
        /// Reentry guard for StopLiveCommand.
        /// </summary>
        private bool isEndLive { get; set; } = false;

        private void ListUserCheckedCommand(object obj)
        {
            // Called when the chat list checks an item. It copies the unread count into the panel
            // badge.
            SetMessageCountCallback(LiveUserModel.LiveChatViewModel.UnreadCount);
        }
        #endregion

        #region 关闭直播间处理

        /// <summary>
        /// 关闭控件
        /// </summary>
        public void CloseCompleted()
        {
            // Stops the recorder, and removes this entity from the function manager, which
            // LoadLiveInfo added. After that, remote-login notifications no longer reach this
            // closed window.
            IsCloseCompleted = true;
            _liveUserModel.CloseCompleted();
            FFmpegRec?.Stop();
            _functionEntityManager.RemoveEntity(this);
        }

        public bool IsCancelCloseView()
        {
            // A confirmation is shown only while the live is running, the user was not logged out
            // remotely and the type is not Course. In every other case the close goes ahead after
            // the main timer is paused. Returning true cancels the close.
            if (LiveStatusEnum == LiveStatusEnum.Start && !IsRemoteLogin && LiveType != LiveType.Course)
            {
                if (IsPresenter)
                {
                    var result = new PopTipViewVModel(PopTipType.PresidentLive);
                    Messenger.Default.Send(result, MessengerWindowEnums.Window_PopTipView);

                    switch (result.Popdeal)
                    {
                        case PopTipDeal.Cancel:
                        case PopTipDeal.None:
                            ToolClassHelper.RemoveSessionLockMonitor(SessionLockMonitor);
                            return true;
                        case PopTipDeal.ShowExit:
                            ShowLoader("正在退出房间");
                            ToolClassHelper.RemoveSessionLockMonitor(SessionLockMonitor);
                            IsExitRoom = true;
                            // Removes this user's entries from the mix metadata, stepping back one
                            // index after each removal so no entry is skipped. If no entries
                            // remain, transcoding stops. Otherwise this user's frames are disposed
                            // and the layout is rebuilt.
                            for (int i = 0; i < MixStreamVideoMeta.Count(); i++)
                            {
                                if (MixStreamVideoMeta[i].userId.Equals(GetIMUserId()))
                                {
                                    MixStreamVideoMeta.Remove(MixStreamVideoMeta[i]);
                                    i--;
                                }
                            }
                            if (MixStreamVideoMeta.Count() <= 0)
                            {
                                StopMixTranCode();
                            }
                            else
                            {
                                if (MaxFrameControl.UserId.Equals(GetIMUserId()))
                                {
                                    MaxFrameControl.Dispose();
                                    for (int i = 0; i < RelayMinFrameViewModels.Count; i++)
                                    {
                                        var t = RelayMinFrameViewModels[i];
                                        if (!string.IsNullOrEmpty(t.UserId) && t.UserId.Equals(GetIMUserId()))
                                        {
                                            t.Dispose();
                                            i--;
                                        }
                                    }
                                }
                                UpdateMixTranCodeInfo();
                            }
                            TXTRTCHelper.Instance.exitRoom();
                            Dispose();
                            break;
                        // OtherExit ends the live for everyone. The server stop starts without
                        // being awaited, transcoding and the room are left, and the stopped view
                        // is shown.
                        case PopTipDeal.OtherExit:
                            ShowLoader("正在退出房间");
                            if (result.Popdeal == PopTipDeal.OtherExit)
                            {
                                SendStopLive();
                            }
                            StopMixTranCode();
                            TXTRTCHelper.Instance.exitRoom();
                            StopLiveCallback();
                            break;
                    }
                }
                else
                {
                    // A non-presenter speaker leaves the TRTC room, and OnExitRoom then closes the
                    // window. A plain viewer only pauses the view timer and stops pulling the
                    // stream.
                    if (IsSpokesman)
                    {
                        IsExitRoom = true;
                        TXTRTCHelper.Instance.exitRoom();
                    }
                    else
                    {
                        base.IsExitRoom = true;
                        DealTimer(LiveTimerType.ViewTime, LiveTimerDeal.Pause);
                        UserPlayer.StopPullFlow(true);
                    }
                }
            }
            else
            {
                DealTimer(LiveTimerType.MainTime, LiveTimerDeal.Pause);
            }
            // Set on every path that does not cancel. The Course branch also stops the
            // simulated-live video and disposes the model.
            base.IsExitRoom = true;
            if (LiveType == LiveType.Course)
            {
                StopLikeVideo();
                Dispose();
            }
            return false;
        }
        #endregion
        #region LiveCallback
        /// <summary>
        /// Set by the view. GetWindow and the upload dialog both need it to reach the view through
        /// keyed LiveEventInfo messages.
        /// </summary>
        public Action<LiveEventInfo> CustomEvent { get; set; }

        public void StartLiveCallback(
        bool? isOpenCamera = null, bool? isOpenMicrophone = null)
        {
            // Course lives replay a video instead of streaming. After the common start they also
            // start playback timed from the live start, through LikeStatusChange.
            LiveStart(isOpenCamera, isOpenMicrophone);
            switch (LiveType)
            {
                case LiveType.Course:
                    LikeStatusChange();
                    break;
            }
        }
        /// <summary>
        /// 修改直播状态
        /// </summary>
        /// <param name="liveStatusEnum"></param>
        /// <param name="msgData"></param>
        public void SetLiveStatus(LiveStatusEnum liveStatusEnum, LiveStatusMsg msgData)
        {
            // Start stores the server's real start time. It also starts playback for
            // non-presenters outside Course, because the presenter already started it locally. The
            // value is read through .Value, so msgData must carry realStartTime.
            switch (liveStatusEnum)
            {
                case LiveStatusEnum.Start:
                    ComLogHelper.Info("接收会议状态：开始");
                    LiveInfo.RealStartTime = msgData.realStartTime.Value.ConvertStringToDateTime();
                    if (LiveType != LiveType.Course && !IsPresenter)
                    {
                        StartLiveCallback();
                    }
                    break;
                case LiveStatusEnum.End:
                case LiveStatusEnum.AdminEnd:
                    ComLogHelper.Info("接收会议状态：结束");
                    if (StopVModel !=null)
                    {
                        StopVModel.SetCurtainTime(msgData.realStartTime, msgData.realDuration);
                    }
                    // A plain End leaves Course playback running to its own end. AdminEnd stops
                    // every type, discards the presenter's recording and shows a dialog that
                    // closes the window on confirm.
                    if (LiveType != LiveType.Course||liveStatusEnum == LiveStatusEnum.AdminEnd)
                    {
                        StopLiveCallback();
                    }
                    if (liveStatusEnum == LiveStatusEnum.AdminEnd)
                    {
                        ComLogHelper.Info("接收会议状态为管理员结束");
                        AppEndRecord();
                        var window = GetWindow();
                        window.Dispatcher.Invoke(async () =>
                        {
                            await DialogHelper.ShowDialogAsync("管理员已终止该直播", ShowButtonFlag.Confirm, "关闭", "确定", window);
                            CloseModel.Close();
                        });
                    }
                    break;
            }
        }

        private void AppEndRecord()
        {
            // Only the presenter with recording on has a file to discard. The recorder is stopped
            // and cleared, and the files for this live id are deleted instead of uploaded.
            if (!IsPresenter|| Isrecord==false ) return;

            FFmpegRec?.Stop();
            FFmpegRec = null;
            FFmpegRecordHelper.DeleteInvalidLiveVideoFile(LiveInfo.Id);
        }

        /// <summary>
        /// 直播、回看视频播放
        /// </summary>
        /// <param name="isOpenCamera"></param>
        /// <param name="isOpenMicrophone"></param>
        private void LiveStart(bool? isOpenCamera = null, bool? isOpenMicrophone = null)
        {
            // The presenter already in the room needs no restart, which avoids pushing twice.
            if(IsEnterRoom && IsPresenter)
            {
                return;
            }

            Application.Current?.Dispatcher?.Invoke(() =>
            {
                // The view timer resumes first on every path. A non-presenter speaker starts
                // pushing with the given device flags, defaulting to off.
                DealTimer(LiveTimerType.ViewTime, LiveTimerDeal.Goon);
                if (IsSpokesman)
                {
                    if (!IsEnterRoom && !IsPresenter)
                    {
                        //参会人的发言
                        ComLogHelper.Info("参会人：开始发言");
                        SetSpokesman(false);
                        StartPushStreamCallback(isOpenCamera ?? false, isOpenMicrophone ?? false);
                        return;
                    }
                    else if (!IsEnterRoom && IsPresenter)
                    {
                        //主持人的发言
                        ComLogHelper.Info("主持人：开始发言");
                        // The live counts as a restart when its status was already Start. Only in
                        // that case is the talk tip shown again.
                        var isRestartStart = false;
                        if (LiveStatusEnum == LiveStatusEnum.Start)
                        {
                            isRestartStart = true;
                        }
                        SetSpokesman(true);
                        SetStartLive();
                        // Missing devices are turned off in the panel before pushing begins, so
                        // the UI never shows a camera or microphone that is not there. Course
                        // lives skip pushing.
                        if (CameraIsNull)
                        {
                            ClassDealVModel.Camerashare = false;
                            ClassDealVModel.LiveDealStatus?.Invoke(ClassDealVModel, LiveDealType.Camera);
                        }
                        else
                        {
                            ClassDealVModel.LiveDealStatus?.Invoke(ClassDealVModel, LiveDealType.ManPic);
                        }
                        if (AudiosIsNull)
                        {
                            ClassDealVModel.Micshare = false;
                            ClassDealVModel.LiveDealStatus?.Invoke(ClassDealVModel, LiveDealType.Microphone);
                        }
                        if (LiveType != LiveType.Course)
                        {
                            StartPushStreamCallback(true, true);
                        }
                        if (isRestartStart && LiveType != LiveType.Course)
                        {
                            ClassDealVModel.InitTip(LiveTipType.Talk);
                        }
                        return;
                    }
                }
                // Reached by every user who is not pushing, except in Course lives, which play a
                // video instead of pulling a stream.
                if (LiveType != LiveType.Course)
                {
                    ComLogHelper.Info("观众：开始拉流");
                    StartPullStreamCallback();
                }
            });
        }

        /// <summary>
        /// LIVE状态改变时
        /// </summary>
        private void LikeStatusChange()
        {
            // Only the Start status has an action. For other statuses this does nothing.
            switch (LiveStatusEnum)
            {
                case LiveStatusEnum.Start:
                    StartLikeByTime();
                    break;
            }
        }

        /// <summary>
        /// 直播停止播放
        /// </summary>
        public void StopLiveCallback()
        {
            // Runs on the UI thread. The user model and the base state switch to stopped, then
            // Course playback reacts to the status.
            Application.Current?.Dispatcher?.Invoke(() =>
            {
                LiveUserModel.SetStopLiveStatus();
                SetStopLive();
                switch (LiveType)
                {
                    case LiveType.Course:
                        LikeStatusChange();
                        break;
                }
            });
        }

        public void StartPushStreamCallback(bool isOpenCamera, bool isOpenMicrophone)
        {
            // A user who is not yet speaking is promoted: device state is refreshed, speaker mode
            // is set, devices are applied and the camera, microphone and talk tip views are
            // notified. A user already speaking only reapplies devices when the requested flags
            // differ from the panel's current ones.
            Application.Current?.Dispatcher?.Invoke(() =>
            {
                //开始直播时播放直播流
                if (!IsSpokesman)
                {
                    ClassDealVModel.UpdateDeviceState(CameraIsNull);
                    SetSpokesman(true);
                    SetStartLive();
                    if (isOpenCamera)
                    {
                        ClassDealVModel.LiveDealStatus?.Invoke(ClassDealVModel, LiveDealType.ManPic);
                    }

                    ClassDealVModel.DealDevice(isOpenCamera, isOpenMicrophone);
                    ClassDealVModel.LiveDealStatus?.Invoke(ClassDealVModel, LiveDealType.Camera);
                    ClassDealVModel.LiveDealStatus?.Invoke(ClassDealVModel, LiveDealType.Microphone);
                    ClassDealVModel.InitTip(LiveTipType.Talk);
                }
                else
                {
                    if (ClassDealVModel.Camerashare != isOpenCamera ||
                        ClassDealVModel.Micshare != isOpenMicrophone)
                    {
                        ClassDealVModel.DealDevice(isOpenCamera, isOpenMicrophone);
                    }
                }
            });
        }

        public void StartPullStreamCallback()
        {
            Application.Current?.Dispatcher?.Invoke(() =>
            {
                // Back to viewer mode. Releasing _stopSlim lets a pending StopLiveCommand finish
                // before its 1500 ms timeout. A release while no stop is waiting throws, and the
                // empty catch absorbs it.
                SetLiveSpeakerStatus();
                SetSpokesman(false);
                try
                {
                    _stopSlim.Release();
                }
                catch (Exception)
                {
                }
                SetStartLive();
            });
        }

        /// <summary>
        /// 修改摄像头状态
        /// </summary>
        /// <param name="imId"></param>
        /// <param name="isOpenCamera"></param>
        public void ModifyCameraStatus(string imId, bool isOpenCamera)
        {
            // Marshalled to the UI thread because the user list is bound to the view.
            Application.Current?.Dispatcher?.Invoke(() => { _liveUserModel.ModifyCameraStatus(imId, isOpenCamera); });
        }

        /// <summary>
        /// 修改话筒状态
        /// </summary>
        /// <param name="imId"></param>
        /// <param name="isOpenMicrophone"></param>
        public void ModifyMicrophoneStatus(string imId, bool isOpenMicrophone)
        {
            Application.Current?.Dispatcher?.Invoke(() => { _liveUserModel.ModifyMicrophoneStatus(imId, isOpenMicrophone); });
        }

        #endregion

        #region 举手发言

        /// <summary>
        /// Initial and maximum count of 1. StopLiveCommand holds it while waiting, and
        /// StartPullStreamCallback is the signal that ends the wait.
        /// </summary>
        private SemaphoreSlim _stopSlim = new SemaphoreSlim(1, 1);

        /// <summary>
        /// 申请发言
        /// </summary>
        public void ApplySpeak()
        {
            UpdateApplyTip("举手中，等待主讲同意");
            _liveUserModel.ApplySpeak();
        }

        public void CancelApplySpeak()
        {
            _liveUserModel.CancelApplySpeak();
        }

        /// <summary>
        /// 申请发言超时
        /// </summary>
        public void ApplySpeakTimeoutCallback()
        {
            // Timeout, forbid, un-forbid and invite-error callbacks all reuse ApplySpeakCommand to
            // set the button. The timeout and invite-error cases reset it through Invited.
            UpdateApplyTip("主讲已取消您的发言申请");
            ApplySpeakCommand(SpeakEnum.Invited);
        }

        /// <summary>
        /// 禁止申请发言
        /// </summary>
        public void ForbidApplySpeakCallback()
        {
            UpdateApplyTip("主讲已关闭举手发言");
            ApplySpeakCommand(SpeakEnum.TemporarySpeakForbidden);
        }

        /// <summary>
        /// 取消禁止申请发言
        /// </summary>
        public void CancelForbidApplySpeakCallback()
        {
            ApplySpeakCommand(SpeakEnum.Invited);
        }

        public void AddInviteSpeakUserErrorCallback(string msg)
        {
            ShowBubble(msg);
            ApplySpeakCommand(SpeakEnum.Invited);
        }

        /// <summary>
        /// 允许临时发言
        /// </summary>
        public bool GetIsAllowApplySpeak()
        {
            // SetLiveSpeakerStatus uses this permission to choose between the normal and the
            // forbidden button state.
            return LiveUserModel.GetIsAllowApplySpeak();
        }
        #endregion
        #region  设备
        /// <summary>
        /// 关闭摄像头
        /// </summary>
        public void CloseCameraCallback()
        {
            Application.Current?.Dispatcher?.Invoke(() =>
            {
                // Only the camera argument is set here. The microphone callbacks below pass null
                // for the camera and give only the microphone value.
                ClassDealVModel.DealDevice(false);
            });
        }

        /// <summary>
        /// 关闭麦克风
        /// </summary>
        public void CloseMicrophoneCallback()
        {
            Application.Current?.Dispatcher?.Invoke(() =>
            {
                ClassDealVModel.DealDevice(null, false);
            });
        }

        /// <summary>
        /// 打开摄像头
        /// </summary>
        public void OpenCameraCallback()
        {
            Application.Current?.Dispatcher?.Invoke(() =>
            {
                ClassDealVModel.DealDevice(true);
            });
        }

        /// <summary>
        /// 打开麦克风
        /// </summary>
        public void OpenMicrophoneCallback()
        {
            Application.Current?.Dispatcher?.Invoke(() =>
            {
                ClassDealVModel.DealDevice(null, true);
            });
        }

        #endregion

        #region  开始直播

        /// <summary>
        /// 开始直播
        /// </summary>
        public async Task<bool> StartLive()
        {
            // On failure the error dialog is awaited before false is returned. StartLiveCommand
            // does not check the result.
            var result = await LiveUserModel.StartLive();
            if (!result)
            {
                ComLogHelper.Info("开始会议失败");
                var window = GetWindow();
                await DialogHelper.ShowDialogAsync("开始直播失败", ShowButtonFlag.Confirm, "确定", "确定", window);
                return false;
            }
            return true;
        }
        public Window GetWindow()
        {
            // Asks the view for its window through CustomEvent. The handler must call GetWindow
            // synchronously, otherwise null is returned, and it is also null when no handler is
            // attached.
            Window window = null;
            CustomEvent?.Invoke(new LiveEventInfo
            {
                Key = "GetWindow",
                GetWindow = (Window temp) => { window = temp; }
            });
            return window;
        }

        #endregion

        #region 结束直播

        public async Task SendStopLive()
        {
            ComLogHelper.Info("结束会议=>结束会议API调用");
            // When the server stop fails, this returns early and nothing else happens: no
            // recording stop and no upload.
            var result = await LiveUserModel.StopLive();
            if (!result)
            {
                ComLogHelper.Info("结束会议失败");
                return;
            }
            ComLogHelper.Info("结束会议=>结束会议API完成");
            // The presenter's recording goes to upload only if the ffmpeg stop succeeds. With no
            // recorder running, isUpload stays true and the upload view still opens for the live.
            if (IsPresenter && Isrecord)
            {
                ToolClassHelper.RemoveSessionLockMonitor(SessionLockMonitor);

                bool isUpload = true;
                if (FFmpegRec != null)
                {
                    isUpload = await FFmpegRec.Stop();
                    FFmpegRec = null;
                }
                if (isUpload)
                {
                    var uploadLiveVideoModel = AutofacLocator.Current.Resolve<UploadLiveVideoViewModel>();
                    uploadLiveVideoModel.Init(_liveUserModel.LiveInfo);
                    CustomEvent?.Invoke(new LiveEventInfo
                    {
                        Key = "OpenUploadLiveVideo",
                        UploadLiveVideoModel = uploadLiveVideoModel
                    });
                }
                else
                {
                    ComLogHelper.Info("ffmpeg录制进程结束失败，取消上传操作");
                }
            }
        }

        /// <summary>
        /// 结束发言者
        /// </summary>
        public Task EndSpokesman()
        {
            // The task finishes when the stop request is done. The view only switches back to
            // viewer once StartPullStreamCallback arrives.
            return LiveUserModel.StopSpeak();
        }

        /// <summary>
        /// 修改待同意发言人数
        /// </summary>
        /// <param name="count"></param>
        public void SetApplySpeakCountCallback(int count)
        {
            ClassDealVModel.Handupcount = count;
        }
        public void SetMessageCountCallback(int count)
        {
            ClassDealVModel.Convtipcount = count;
        }
        /// <summary>
        /// 是否计算消息条数
        /// </summary>
        /// <param name="isCalc"></param>
        public void SetCalcMessageCount(bool isCalc)
        {
            LiveUserModel.LiveChatViewModel.SetIsCalcMessageCount(isCalc);
        }
        #endregion
        #region 附加操作
        /// <summary>
        /// 人数统计
        /// </summary>
        public int GetLiveCountRef(LiveCountType type)
        {
            // Returns 0 when the user model or its list is missing. Final uses TotalJoinCount but
            // falls back to TotalCount when nobody is counted as joined. Example: join 0 and total
            // 25 gives 25.
            var count = 0;
            if (_liveUserModel != null && _liveUserModel.UserListModel != null)
            {
                switch (type)
                {
                    case LiveCountType.Total:
                        count = _liveUserModel.UserListModel.TotalCount;
                        break;
                    case LiveCountType.Users:
                        count = _liveUserModel.UserListModel.OnlineCount;
                        break;
                    case LiveCountType.Final:
                        count = _liveUserModel.UserListModel.TotalJoinCount;
                        if (count == 0)
                        {
                            count = _liveUserModel.UserListModel.TotalCount;
                        }
                        break;
                    case LiveCountType.Sign:
                        count = _liveUserModel.UserListModel.NotJoinCount;
                        break;
                }
            }
            return count;
        }
        public void ApplyViewDeal(bool bopen, bool bauto)
        {
            // Both flags are ignored. The view is only told to toggle the raise-hand panel.
            LiveDealStatus?.Invoke(this, LiveDealType.RaiseView);
        }
        public void ConvViewDeal(bool bopen, bool bauto)
        {
            LiveDealStatus?.Invoke(this, LiveDealType.ConvView);
            // Opening the chat view also checks the chat item, which goes through
            // ListUserCheckedCommand and updates the unread badge.
            if (LiveUserModel != null)
            {
                LiveUserModel.LiveChatViewModel.IsChecked = true;
            }

        }
        #endregion

        #region 是否上传录制视频
        public async Task<bool> CheckUploadRecFile()
        {
            // Returns true only when the user confirms the upload prompt. Not recording, or any
            // other answer, gives false.
            if (Isrecord)
            {
                var result = new PopTipViewVModel(PopTipType.FFMPGE);
                Messenger.Default.Send(result, MessengerWindowEnums.Window_PopTipView);
                switch (result.Popdeal)
                {
                    case PopTipDeal.Cancel:
                    case PopTipDeal.None:
                    case PopTipDeal.Close:
                        return false;
                    case PopTipDeal.Confirm:
                        return true;
                }
            }
            return false;
        }
        #endregion

        public string GetSpeakerName(string imId)
        {
            // Returns null when the id is not in the speaker list. This method is the
            // GetUserNameAction used for speaker labels.
            LiveUserModel.UserListModel.GetSpeakerItem(imId, out var item);
            return item?.Name;
        }

        public bool GetIMClientStatus()
        {
            return LiveUserModel.IMClientIsNormal();
        }

        public LiveUserOnlineStatus GetPresenterOnlineStatus()
        {
            // A teacher who is not in the user list counts as Offline.
            return LiveUserModel.UserListModel.GetItem(LiveInfo.TeacherInfo.ImId)?.OnlineStatus ?? LiveUserOnlineStatus.Offline;
        }

        /// <summary>
        /// 根据权限设置参会人举手状态
        /// </summary>
        public void SetLiveSpeakerStatus()
        {
            if (GetIsAllowApplySpeak())
            {
                ApplySpeakCommand(SpeakEnum.Invited);
            }
            else
            {
                ApplySpeakCommand(SpeakEnum.TemporarySpeakForbidden);
            }
        }

        public void OtherLoginCloseWindowCallback()
        {
            // Does nothing unless the live is running. Each role sets both exit flags before
            // leaving. Speakers and viewers also record the elapsed title time as a pause. Only
            // the presenter stops mix transcoding, and viewers stop pulling instead of leaving
            // TRTC.
            if (LiveStatusEnum == LiveStatusEnum.Start)
            {
                if (IsPresenter)
                {
                    IsExitRoom = true;
                    base.IsExitRoom = true;
                    StopMixTranCode();
                    TXTRTCHelper.Instance.exitRoom();
                }
                else
                if (IsSpokesman)
                {
                    IsExitRoom = true;
                    base.IsExitRoom = true;
                    SetStartTimeExitRoom(true);
                    UpdateStudvRecord(TimeSpan.Parse(Titlelivetime), "pause");
                    TXTRTCHelper.Instance.exitRoom();
                }
                else
                {
                    IsExitRoom = true;
                    base.IsExitRoom = true;
                    SetStartTimeExitRoom(true);
                    UpdateStudvRecord(TimeSpan.Parse(Titlelivetime), "pause");
                    UserPlayer.StopPullFlow(false);
                }
                if (ClassDealVModel.Scrshare)
                {
                    // Screen share is stopped on the window's dispatcher, because this callback
                    // can come from a non-UI thread.
                    GetWindow().Dispatcher.Invoke(ClassDealVModel.StopScrShareCommand);
                }
            }
        }

        /// <summary>
        /// 被其他端登录限制使用
        /// </summary>
        /// <param name="isRemoteLogin">是否被其他端登录限制</param>
        public void SetRemoteLogin(bool isRemoteLogin)
        {
            IsRemoteLogin = isRemoteLogin;
        }

        public void UpdateDeviceState()
        {
            LiveDealStatus?.Invoke(this, LiveDealType.UpdateDeviceState);
        }

        public void CloseEntity()
        {
            // IsRemoteLogin is set first. IsCancelCloseView then skips its prompt, and OnExitRoom
            // does not close a second time before CloseModel.Close runs here.
            IsRemoteLogin = true;
            OtherLoginCloseWindowCallback();
            CloseModel.Close();
        }

        private void SessionLockMonitor(bool value)
        {
            // true pauses mix transcoding while the session is locked. false rebuilds the layout
            // and resumes it.
            if (value)
            {
                StopMixTranCode();
            }
            else
            {
                UpdateMixTranCodeInfo();
            }
        }
    }
}
