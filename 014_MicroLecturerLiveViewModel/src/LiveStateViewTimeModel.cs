/*
 * Drives a live room's view through its before, during and after states. SetLiveRoomInfo stores
 * the room data and calls SetLiveStatus, which branches on LiveStatusEnum: it starts the pre-start
 * countdown, enters or leaves the room by role, or tears down on END. Two one-second
 * DispatcherTimers feed DateDiff, which writes LiveTime and the Hour/Minute/Second or
 * Titlelivetime text; the pre-start tick can itself switch a LIVE-type room to LIVING. LIVE rooms
 * play LiveInfo.VideoUrl, and AutoRetryPlay polls it every five seconds to reopen or stop it.
 * StopVModel is built lazily and filled with the end-of-live summary.
 */
using Autofac;
using Common.CommonLibrary;
using Common.Log;
using Common.Mvvm.Model;
using Common.ServiceLocator;
using Common.ServiceWeb;
using MicroLecturerLive.Models;
using MicroLecturerLive.Models.Enums;
using MicroLecturerLive.Models.Live;
using GalaSoft.MvvmLight.Command;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Unosquare.FFME.Common;
using GalaSoft.MvvmLight.Messaging;

namespace MicroLecturerLive.ViewModel
{
    /// <summary>
    /// 直播前，直播中的状态切换ViewModel
    /// </summary>
    public class LiveStateViewTimeModel : LiveStateViewStartModel, IViewLoaded, IViewClose
    {
        /// <summary>
        /// 开始直播时间
        /// </summary>
        private DateTime StartTime { get; set; }

        /// <summary>
        /// 直播中计时的开始时间
        /// </summary>
        private DateTime? StartTimeLive { get; set; }

        /// <summary>
        /// 直播时间
        /// </summary>
        public TimeSpan LiveTime
        {
            // Holds the span from the last DateDiff call; AutoRetryPlay reopens the video at this
            // offset.
            get; set;
        }
        /// <summary>
        /// Invoked from the AutoRetryPlay loop once CheckLikeIsEnd reports the video finished; a
        /// null value is skipped.
        /// </summary>
        protected Action LikeStopAction { get; set; }

        /// <summary>
        /// Backing fields for two-digit clock text: LoadedAsync resets them to 00, and
        /// timerbefore_Tick fills them with the remaining countdown or the local time.
        /// </summary>
        private string hour;
        private string minute;
        private string second;
        private string rtmppath;
        /// <summary>
        /// 直播中/直播结束的hour
        /// </summary>
        public string Hour
        {
            get { return hour; }
            set
            {
                base.Set(() => Hour, ref hour, value, false);
            }
        }
        /// <summary>
        /// 直播中/直播结束的minute
        /// </summary>
        public string Minute
        {
            get { return minute; }
            set
            {
                base.Set(() => Minute, ref minute, value, false);
            }
        }
        /// <summary>
        /// 直播中/直播结束的second
        /// </summary>
        public string Second
        {
            get { return second; }
            set
            {
                base.Set(() => Second, ref second, value, false);
            }
        }


        public string Rtmppath
        {
            get { return rtmppath; }
            set
            {
                base.Set(() => Rtmppath, ref rtmppath, value, false);
            }
        }

        /// <summary>
        /// When true, timerbefore_Tick shows the countdown to StartTime; when false, the same
        /// fields show the current local time.
        /// </summary>
        private bool timerever = true;
        /// <summary>
        /// 通过true,false，判断是否在判断是否是倒计时
        /// </summary>
        public bool Timerever
        {
            get { return timerever; }
            set
            {
                base.Set(() => Timerever, ref timerever, value, false);
            }
        }

        /// <summary>
        /// 不是直播时间ViewModel
        /// </summary>
        private LiveStateViewStopModel stopVModel;

        /// <summary>
        /// 不是直播时间ViewModel
        /// </summary>
        public LiveStateViewStopModel StopVModel
        {
            get { return stopVModel; }
            set
            {
                base.Set(() => StopVModel, ref stopVModel, value, false);
            }
        }

        /// <summary>
        /// 开始直播时间ViewModel
        /// </summary>
        private LiveStateViewTimeModel startVModel;

        /// <summary>
        /// 开始直播时间ViewModel
        /// </summary>
        public LiveStateViewTimeModel StartVModel
        {
            get { return startVModel; }
            set
            {
                base.Set(() => StartVModel, ref startVModel, value, false);
            }
        }

        /// <summary>
        /// 观众ViewModel
        /// </summary>
        private LiveViewModel liveviewVModel;

        /// <summary>
        /// 观众ViewModel
        /// </summary>
        public LiveViewModel LiveviewVModel
        {
            get { return liveviewVModel; }
            set
            {
                base.Set(() => LiveviewVModel, ref liveviewVModel, value, false);
            }
        }

        /// <summary>
        /// 界面关闭model
        /// </summary>
        public IViewCloseModel CloseModel { get; set; } = new DefaultCloseModel();
        /// <summary>
        /// 设置
        /// </summary>
        public ICommand SettingDeviceICommand
        {
            get;
            private set;
        }
        /// <summary>
        /// 设置
        /// </summary>
        public SettingDeviceVModel deviceVModel
        {
            get;
            set;
        }
        /// <summary>
        /// 计时器-直播前
        /// </summary>
        private DispatcherTimer timerbefore;

        /// <summary>
        /// 计时器-直播中
        /// </summary>
        private DispatcherTimer timerliving;
    

        /// <summary>
        /// 继续直播
        /// </summary>
        public ICommand ContinueLiveICommand
        {
            get;
            private set;
        }
        private ICommand startLiveICommand;

        public ICommand StartLiveICommand
        {
            get { return startLiveICommand; }
            set { Set(ref startLiveICommand, value, false, nameof(StartLiveICommand)); }
        }
        private ICommand expandLiveICommand;
        public ICommand ExpandLiveICommand
        {
            get { return expandLiveICommand; }
            set { Set(ref expandLiveICommand, value, false, nameof(ExpandLiveICommand)); }
        }
        private ICommand collapLiveICommand;
        public ICommand CollapLiveICommand
        {
            get { return collapLiveICommand; }
            set { Set(ref collapLiveICommand, value, false, nameof(CollapLiveICommand)); }
        }
        private ICommand stopLiveICommand;
        public ICommand StopLiveICommand
        {
            get { return stopLiveICommand; }
            set { Set(ref stopLiveICommand, value, false, nameof(StopLiveICommand)); }
        }
        private ICommand checkRecICommand;
        public ICommand CheckRecICommand
        {
            get { return checkRecICommand; }
            set { Set(ref checkRecICommand, value, false, nameof(CheckRecICommand)); }
        }
        /// <summary>
        /// Set while an AutoRetryPlay loop runs, so later PlayLikeVideo calls, including the loop's
        /// own restarts, do not start a second loop.
        /// </summary>
        private bool isStartCheckPlay = false;
        public bool IsStartCheckPlay { get => isStartCheckPlay; set => isStartCheckPlay = value; }

        /// <summary>
        /// init
        /// </summary>
        public LiveStateViewTimeModel()
        {
            // Created here so OpenSettingDeviceView has a model to flag and send.
            deviceVModel = new SettingDeviceVModel();
        }

        #region Private Methed

        /// <summary>
        /// 设置为直播开始
        /// </summary>
        public void SetStartLive()
        {
            // The status must be LIVING before SetLiveStatus runs; the default isStart=false makes
            // that call take the role-based room path instead of returning early.
            LiveStatusEnum = LiveStatusEnum.LIVING;
            Isshowstart = false;
            SetLiveStatus();
            // The end-of-live model is prepared now, so it already holds this view model's data
            // when the live ends.
            if (StopVModel == null)
                StopVModel = new LiveStateViewStopModel();
            //直播结束显示的按钮
            StopVModel.Ismainspeaker = Ismainspeaker;
            StopVModel.SetData(this);
        }

     

        /// <summary>
        /// 设置为直播结束
        /// </summary>
        public void SetStopLive()
        {
            // The END branch of SetLiveStatus does the teardown: it updates the summary, exits the
            // room, stops the timer and stops the player.
            LiveStatusEnum = LiveStatusEnum.END;
            SetLiveStatus();
        }

        public void SetStartTimeExitRoom(bool IsExitRoom)
        {
            // Copies the argument into IsEnterRoom, which SetLiveStatus and timerliving_Tick read
            // to decide on room exit and progress reporting.
            IsEnterRoom = IsExitRoom;
        }

        /// <summary>
        /// isStart is true only from SetLiveRoomInfo; it makes the LIVING case return at once, so
        /// the initial setup neither enters nor leaves a room.
        /// </summary>
        private void SetLiveStatus(bool isStart = false)
        {
            switch (LiveStatusEnum)
            {
                case LiveStatusEnum.STOPPED:
                    // Not started yet: reset the clock text to 00 and start the one-second
                    // countdown.
                    LoadedAsync();
                    break;
                case LiveStatusEnum.LIVING:
                    //状态有变化，则不进行重新获取
                    if (isStart)
                        return;
                    //如果是发言者
                    if (IsSpokesman)
                    {
                        //是主讲人
                        if (IsPresenter)
                        {
                            // A spokesman who presents sets up the UI, is marked as spokesman and
                            // enters the room; the return skips SetPullStatus below.
                            PresenterStartLive();
                            return;
                        }
                        //不是主讲人
                        else if (!IsPresenter)
                        {
                            // A spokesman who does not present sets the pull status first, then
                            // sets up the UI and enters the room.
                            SetPullStatus();
                            ClassDealVModel.InitUi(IsSpokesman, IsPresenter);
                            SetParamsAndEnterRoom();
                            return;
                        }
                    }
                    else
                    {
                        //如果已经进入房间
                        if (IsEnterRoom)
                        {
                            // Screen sharing is stopped before leaving the room; the user is then
                            // marked as not a spokesman.
                            if (ClassDealVModel.Scrshare == true)
                            {
                                ClassDealVModel.StopScrShareCommand();
                            }
                            ExitRoom();
                        }
                        SetSpokesman(false);
                    }
                    // Only non-spokesmen reach this point, because both spokesman paths return
                    // earlier.
                    SetPullStatus();
                    break;
                case LiveStatusEnum.PAUSE:
                    break;
                case LiveStatusEnum.END:

                    // The summary goes to StopVModel first, while room data and live counts are
                    // still current.
                    UpdateStopVModel();

                    ExitRoom();

                    if (ClassDealVModel.Scrshare == true)
                    {
                        ClassDealVModel.StopScrShareCommand();
                    }

                    // Stopping the living timer also reports 'end' progress for non-presenters
                    // whose video has not ended (see DealTimer).
                    DealTimer(LiveTimerType.LIVING, LiveTimerDeal.STOP);

                    // LIVE rooms stop the local video, which refills the summary; other types stop
                    // the pulled stream.
                    if (LiveType == LiveType.LIVE)
                    {
                        StopLikeVideo();
                    }
                    else
                        UserPlayer.StopPullFlow(true);

                    break;

                default:
                    break;

            }
        }

        public void StartLikeByTime()
        {
            // Uses RealStartTime when it is known and the scheduled StartTime otherwise. For
            // example, a start at 10:00:00 with a system time of 10:12:30 starts the video 12 min
            // 30 s in.
            var LiveTime = new TimeSpan();
            if (LiveInfo.RealStartTime == null)
            {
                LiveTime = new TimeSpan(LiveInfo.StartTime.Ticks);
            }
            else
            {
                LiveTime = new TimeSpan(LiveInfo.RealStartTime.Value.Ticks);
            }

            var time = TimeComparison(LiveTime);
            PlayLikeVideo(time);
        }


        private TimeSpan TimeComparison(TimeSpan liveTime)
        {
            // Both values are compared as tick counts, and Duration() makes the gap non-negative
            // whichever time comes first.
            var d = GetSystemDateTime();//获取当前系统的时间

            TimeSpan ts1 = liveTime;
            TimeSpan ts2 = new TimeSpan(d.Ticks);
            TimeSpan ts = ts1.Subtract(ts2).Duration();//比较之后的时间
            if (ts.TotalSeconds < 0)
            {
                ComLogHelper.Error($"开始会议开始时间比较错误");
                throw new Exception("时间数据错误!");
            }

            return ts;
        }

        public void PresenterStartLive()
        {
            // Sets up the class UI for the current role, marks this user as spokesman, then enters
            // the room.
            ClassDealVModel.InitUi(IsSpokesman, IsPresenter);
            SetSpokesman();
            SetParamsAndEnterRoom();
        }
        #endregion End

        #region Public Methed
        /// <summary>
        /// 设置直播间信息
        /// </summary>
        /// <param name="liveInfo"></param>
        /// <param name="imConfigInfo"></param>
        /// <param name="isPresenter"></param>
        public void SetLiveRoomInfo(LiveInfo liveInfo, global::Common.IM.Model.IMConfigInfo imConfigInfo, bool isPresenter
            , bool IsSpokesman)
        {
            // Any exception is logged here, and the setup steps after it are skipped. For example,
            // Nullable.Value throws when an ended or paused room lacks RealStartTime or
            // RealEndTime.
            try
            {

                this.ImConfigInfo = imConfigInfo;
                this.LiveInfo = liveInfo;
                this.IsPresenter = isPresenter;
                // SetLiveStatus below branches on this server-provided status.
                this.LiveStatusEnum = LiveInfo.LiveStatus;
                SetSpokesman(IsSpokesman);
                this.Viewtype = liveInfo.LiveType;
                this.LiveType = LiveInfo.LiveType;
                this.Ismainspeaker = isPresenter;
                SetData();
                // The scheduled start that timerbefore_Tick counts down to.
                StartTime = LiveInfo.StartTime;

                // Ended or paused rooms show a fixed duration: RealEndTime minus RealStartTime,
                // formatted as hh:mm:ss by the LIVING case of DateDiff.
                if (liveInfo.LiveStatus == LiveStatusEnum.END || liveInfo.LiveStatus == LiveStatusEnum.PAUSE)
                {
                    var timeinfo = DateDiff(liveInfo.RealStartTime.Value, liveInfo.RealEndTime.Value, LiveTimerType.LIVING);
                    this.Titlelivetime = timeinfo.Item1;
                }

                if (liveInfo.LiveType == LiveType.LIVE)
                {
                    // The FFME player is prepared only for LIVE rooms, which play
                    // LiveInfo.VideoUrl.
                    InitFFmePlayer();
                }



                // With isStart=true, a LIVING room is not entered here, a STOPPED room starts its
                // countdown and an END room is torn down.
                SetLiveStatus(true);

                if (isPresenter)
                {
                    SetBaseUpdateMixTranCodeParems();
                }

                SetClassDealData();

                SetLikeStudyParameter();
            }
            catch (Exception eex)
            {
                ComLogHelper.Error("【设置直播房间信息】方法报错", eex);
            }

        }

        /// <summary>
        /// 播放仿直播视频
        /// </summary>
        /// <param name="time"></param>
        public async Task PlayLikeVideo(TimeSpan? time = null)
        {
            // Devices are initialised before the exit check, so this step runs even after the user
            // has left.
            base.InitDevices(binitlike: true);
            ComLogHelper.Info("开始播放仿直播视频");
            ComLogHelper.Debug($"播放地址：{LiveInfo.VideoUrl}");
            if (IsExitRoom)
            {
                return;
            }
            // A null time gives TimeSpan.Zero, and timerliving_Tick then replaces zero with the
            // current elapsed live time.
            LikePlayStartTimeSpan = time.GetValueOrDefault();

            if (string.IsNullOrEmpty(LiveInfo.VideoUrl))
            {
                ComLogHelper.Error($"仿直播，播放地址为空。");
                return;
            }

            // Spokesmen play through the Trtc element; everyone else plays through the User
            // element.
            if (IsSpokesman)
            {
                Trtc_FFmeMediaElement.Open(new Uri(LiveInfo.VideoUrl));
            }
            else
            {
                User_FFmeMediaElement.Open(new Uri(LiveInfo.VideoUrl));
            }
            // Starts the watchdog; if one is already running, this returns at once.
            await AutoRetryPlay();
        }

        /// <summary>
        /// A thread-pool loop that runs while the room is LIVING and not exited. Every five seconds
        /// it checks whether the video has ended and reopens it if playback is closed, paused or
        /// stopped. All UI work goes back through the dispatcher.
        /// </summary>
        private async Task AutoRetryPlay()
        {
            if (IsStartCheckPlay)
            {
                //该检测方法已启动
                return;
            }
            this.IsStartCheckPlay = true;
            await System.Threading.Tasks.Task.Run(() =>
            {
                while (this.LiveStatusEnum == LiveStatusEnum.LIVING && !IsExitRoom)
                {
                    if (CheckLikeIsEnd())
                    {
                        if (!IsPresenter)
                        {
                            // Non-presenters report the final position parsed from the hh:mm:ss
                            // Titlelivetime; for example, "00:45:10" becomes 45 min 10 s.
                            base.UpdateStudvRecord(TimeSpan.Parse(Titlelivetime), "end");
                        }
                        this.LikeStopAction?.Invoke();
                        // The return leaves the lambda without the StopLikeVideo dispatch below,
                        // so LikeStopAction handles the end instead.
                        return;
                    }

                    System.Threading.Thread.Sleep(5000); ;
                    switch (MediaPlaybackState)
                    {
                        case MediaPlaybackState.Close:
                        case MediaPlaybackState.Pause:
                        case MediaPlaybackState.Stop:
                            if (!IsExitRoom)
                                Application.Current.Dispatcher.InvokeAsync(() =>
                                {
                                    // Reopens at LiveTime, the elapsed span last written by
                                    // DateDiff; the nested AutoRetryPlay returns at once because
                                    // the flag is still set.
                                    PlayLikeVideo(LiveTime);
                                });
                            break;

                        case MediaPlaybackState.Manual:

                            break;
                        case MediaPlaybackState.Play:

                            break;

                    }

                }
                //停止播放
                Application.Current?.Dispatcher.InvokeAsync(() =>
                {
                    // The loop ended because the status is no longer LIVING or the user exited, so
                    // the player is stopped on the UI thread.
                    StopLikeVideo();
                });
            });
            // Cleared only after the loop task finishes, so the next PlayLikeVideo can start a new
            // watchdog.
            this.IsStartCheckPlay = false;
        }


        /// <summary>
        /// 停止播放仿直播视频
        /// </summary>
        public void StopLikeVideo()
        {
            // Stops the player first, then refreshes the end summary.
            StopLikeVideoPlayer();
            UpdateStopVModel();
        }

        /// <summary>
        /// Creates StopVModel on first use. Only when LiveviewVModel exists does it fill the end
        /// view with the stop callback, visibility, duration and join counts. The duration prefers
        /// RealDuration and falls back to the running Titlelivetime.
        /// </summary>
        private void UpdateStopVModel()
        {
            if (StopVModel == null)
            {
                StopVModel = new LiveStateViewStopModel();
                StopVModel.Ismainspeaker = this.Ismainspeaker;
                StopVModel.SetData(this);
            }
            if (LiveviewVModel != null && StopVModel != null)
            {
                StopVModel.DealLiveStopAction = DealLiveStop;
                StopVModel.Isshowstop = true;
                if (StopVModel.RealDuration != null)
                    StopVModel.Timedurlive = StopVModel.RealDuration;
                else
                    StopVModel.Timedurlive = this.Titlelivetime;
                // Counts are read from the audience view model and stored as strings.
                StopVModel.Livejoincount = $"{LiveviewVModel.GetLiveCountRef(LiveCountType.JOIN)}";
                StopVModel.Livenotjoincount = $"{LiveviewVModel.GetLiveCountRef(LiveCountType.NOTJOIN)}";
            }



        }

        protected override void RegisterEvent()
        {
            base.RegisterEvent();
            // The base registration runs first; then the settings command is bound to open the
            // device window.
            SettingDeviceICommand = new RelayCommand(SettingDeviceCommand);

        }

        /// <summary>
        /// 打开开启摄像头麦克风窗口
        /// </summary>
        public void OpenSettingDeviceView()
        {
            if (deviceVModel != null)
            {
                // IsLive tells the device model whether the room is currently LIVING; the model is
                // then sent to the recipient registered for the SettingDevice_Window token.
                deviceVModel.IsLive = this.LiveStatusEnum == LiveStatusEnum.LIVING;
            }

            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<SettingDeviceVModel>(deviceVModel, MessengerWindowEnums.SettingDevice_Window);
        }
        /// <summary>
        /// 处理直播结束
        /// </summary>
        /// <param name="obj"></param>
        public void DealLiveStop(LiveStateViewStopModel obj)
        {
            if (obj != null)
            {
                if (obj.Viewtype == LiveType.LIVE)
                {
                }
                else if (obj.Viewtype == LiveType.LIVELESSON)
                {
                }
                else if (obj.Viewtype == LiveType.LIVEMEETING)
                {

                }
            }
        }

        private void SettingDeviceCommand()
        {
            this.OpenSettingDeviceView();//打开摄像头麦克风窗口
        }


        /// <summary>
        /// 处理计时器
        /// </summary>
        /// <param name="timertype"></param>
        /// <param name="timerdeal"></param>
        public void DealTimer(LiveTimerType timertype, LiveTimerDeal timerdeal)
        {
            // Each timer is created once with a one-second interval and reused on later starts.
            // PAUSE does nothing, and stopping a timer that was never created has no effect.
            switch (timerdeal)
            {
                case LiveTimerDeal.START:
                    switch (timertype)
                    {
                        case LiveTimerType.BEFORELIVE:

                            if (this.timerbefore == null)
                            {
                                this.timerbefore = new DispatcherTimer();
                                this.timerbefore.Interval = TimeSpan.FromMilliseconds(1000);
                                this.timerbefore.Tick += timerbefore_Tick;
                            }
                            this.timerbefore.Start();
                            break;
                        case LiveTimerType.LIVING:
                            if (this.timerliving == null)
                            {
                                this.timerliving = new DispatcherTimer();
                                this.timerliving.Interval = TimeSpan.FromMilliseconds(1000);
                                this.timerliving.Tick += timerliving_Tick;
                            }

                            // Elapsed time is measured from RealStartTime when the server has one,
                            // otherwise from now, so the count can include time before this client
                            // started the timer.
                            this.StartTimeLive = global::Common.ServiceLocator.AutofacLocator.Current.Resolve<SystemTimeService>().GetSystemDateTime();
                            if (LiveInfo.RealStartTime.HasValue)
                            {
                                this.StartTimeLive = LiveInfo.RealStartTime.Value;
                            }
                            this.timerliving.Start();

                            break;
                    }
                    break;
                case LiveTimerDeal.PAUSE:
                    break;
                case LiveTimerDeal.STOP:
                    switch (timertype)
                    {
                        case LiveTimerType.BEFORELIVE:

                            if (this.timerbefore != null)
                            {
                                this.timerbefore.Stop();
                            }
                            break;
                        case LiveTimerType.LIVING:

                            if (this.timerliving != null)
                            {
                                this.timerliving.Stop();
                           

                                // Non-presenters whose video has not ended report their position:
                                // 'end' when the room is END, otherwise 'pause'.
                                if (!IsPresenter && !CheckLikeIsEnd())
                                {
                               
                                    if (LiveStatusEnum == LiveStatusEnum.END)
                                    {
                                        //点击结束直播 改变上报的状态
                                        UpdateStudvRecord(TimeSpan.Parse(Titlelivetime), "end");
                                    }
                                    else
                                    {
                                        UpdateStudvRecord(TimeSpan.Parse(Titlelivetime), "pause");
                                    }
                                }
                            }
                            break;
                    }
                    break;

            }
        }
        /// <summary>
        /// 状态开启，进行开启计时器
        /// </summary>
        public void LoadedAsync()
        {
            // Shows the start view at 00:00:00 until the first countdown tick fills in the real
            // values.
            this.Isshowstart = true;
            this.Hour = "00";
            this.Minute = "00";
            this.Second = "00";
            DealTimer(LiveTimerType.BEFORELIVE, LiveTimerDeal.START);

        }

        /// <summary>
        /// 计算直播时间
        /// </summary>
        /// <param name="DateTime1"></param>
        /// <param name="DateTime2"></param>
        /// <returns></returns>
        private Tuple<string, TimeSpan> DateDiff(DateTime DateTime1, DateTime DateTime2, LiveTimerType timertype)
        {
            // Both dates become tick spans, and LiveTime is set to their absolute difference as a
            // side effect; the tuple returns the display text and that span.
            string countcontent = null;
            TimeSpan ts1 = new TimeSpan(DateTime1.Ticks);
            TimeSpan ts2 = new TimeSpan(DateTime2.Ticks);
            this.LiveTime = ts1.Subtract(ts2).Duration();
            switch (timertype)
            {
                case LiveTimerType.BEFORELIVE:
                    // For example, StartTime 10:00:00 and a current time of 09:58:30 give LiveTime
                    // 1 min 30 s, the text 0天0小时1分钟30秒, and Hour/Minute/Second 00/01/30.
                    countcontent = LiveTime.Days.ToString() + "天" + LiveTime.Hours.ToString() + "小时" + LiveTime.Minutes.ToString() + "分钟" + LiveTime.Seconds.ToString() + "秒";
                    this.Hour = LiveTime.Hours.ToString().PadLeft(2, '0');
                    this.Minute = LiveTime.Minutes.ToString().PadLeft(2, '0');
                    this.Second = LiveTime.Seconds.ToString().PadLeft(2, '0');
                    // The start time has passed: show the delay tip (with a start prompt for the
                    // presenter) and stop the countdown. LIVE rooms then switch to LIVING, start
                    // the elapsed timer and play the video from offset zero.
                    if (DateTime1.Ticks < DateTime2.Ticks)
                    {
                        //时间过了
                        if (IsPresenter)
                        {
                            this.Titletiptime = "已延迟，请立即开始";
                        }
                        else
                        {
                            this.Titletiptime = "已延迟";
                        }

                        this.Isshowtimecount = false;
                        this.Isshowcounttip = true;
                        DealTimer(LiveTimerType.BEFORELIVE, LiveTimerDeal.STOP);
                        if (LiveType == LiveType.LIVE)
                        {
                            LiveStatusEnum = LiveStatusEnum.LIVING;
                            DealTimer(LiveTimerType.LIVING, LiveTimerDeal.START);
                            this.SetStartLive();
                            PlayLikeVideo(null);
                        }
                    }
                    else
                    {
                        this.Titletiptime = "距预计开始时间还剩：";
                        // The countdown is shown only when less than Timecount minutes remain. For
                        // example, with Timecount 5, 1 min 30 s passes every test (90 s < 300 s),
                        // while 1 h 2 min fails on Hours.
                        if (LiveTime.Minutes < Timecount)
                        {
                            if (LiveTime.Hours <= 0)
                            {
                                if (LiveTime.Days <= 0)
                                {
                                    if (LiveTime.TotalSeconds < (Timecount * 60))
                                    {
                                        this.Isshowtimecount = true;
                                        this.Isshowcounttip = true;
                                    }
                                }
                            }
                        }
                    }
                    break;
                case LiveTimerType.LIVING:
                    // Elapsed text as hh:mm:ss; for example, 1 h 5 min 9 s gives 01:05:09, the
                    // form that TimeSpan.Parse reads back in DealTimer and AutoRetryPlay.
                    countcontent = LiveTime.Hours.ToString().PadLeft(2, '0') + ":" + LiveTime.Minutes.ToString().PadLeft(2, '0') + ":" + LiveTime.Seconds.ToString().PadLeft(2, '0');
                    break;
            }
            return new Tuple<string, TimeSpan>(countcontent, LiveTime);
        }

        /// <summary>
        /// 直播前计时器
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void timerbefore_Tick(object sender, EventArgs e)
        {
            // Countdown mode uses the system time service, while clock mode uses local
            // DateTime.Now.
            if (this.timerever)
            {
                var time = global::Common.ServiceLocator.AutofacLocator.Current.Resolve<SystemTimeService>().GetSystemDateTime();
                DateDiff(this.StartTime, time, LiveTimerType.BEFORELIVE);
            }
            else
            {
                this.Hour = System.DateTime.Now.ToString("HH");
                this.Minute = System.DateTime.Now.ToString("mm");
                this.Second = System.DateTime.Now.ToString("ss");
            }
        }

        /// <summary>
        /// 直播中计时器
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void timerliving_Tick(object sender, EventArgs e)
        {
            // Elapsed span since StartTimeLive, which DealTimer sets before the timer first ticks.
            var livetimeinfo = DateDiff(global::Common.ServiceLocator.AutofacLocator.Current.Resolve<SystemTimeService>().GetSystemDateTime(), StartTimeLive.Value, LiveTimerType.LIVING);
            this.Titlelivetime = livetimeinfo.Item1;
            // Fills the video start offset only while it is still zero, for example after
            // PlayLikeVideo(null).
            if (LikePlayStartTimeSpan == TimeSpan.Zero)
            {
                base.LikePlayStartTimeSpan = livetimeinfo.Item2;
            }


            // In non-LIVE rooms, non-presenters who have not entered the room report 'playing'
            // progress every second.
            if (LiveType != LiveType.LIVE && !IsPresenter && !IsEnterRoom)
            {
                base.UpdateStudvRecord(livetimeinfo.Item2, "playing");
            }
        }

        protected override void Dispose()
        {
            // Base cleanup runs first, then both timers are stopped; stopping the living timer may
            // still report progress.
            base.Dispose();
            DealTimer(LiveTimerType.BEFORELIVE, LiveTimerDeal.STOP);
            DealTimer(LiveTimerType.LIVING, LiveTimerDeal.STOP);
        }

        #endregion End
    }
}
