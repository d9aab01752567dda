/*
 * Drives a TXLivePlayer that pulls a live FLV stream into the render handle held in TXLivePlayer.
 * It turns the player's event callbacks into bindable state: the loading flag and text, the
 * network text and signal value, and whether the signal indicator shows. Some events restart the
 * pull with the last URL given to StartPullFlow, unless StopPullFlow was called with isExitRoom
 * true. It also shows a tip that hides itself after three seconds. TXLivePlayer must be set before
 * StartPullFlow, and Initialize sets the render mode.
 */
using System;
using System.Windows.Input;

using Common.Log;
using Common.Mvvm;
using ManageLiteAV;
using MicroLecturerLive.Models.Enums;
using System.Windows.Threading;

namespace MicroLecturerLive.ViewModel
{
    public class UserPlayerVMdoel : VModelBase, ITXLivePlayerListener
    {
        private string userPlayerButConent = "举手发言";

        private bool isLoading = true;
        /// <summary>
        /// Set only by StopPullFlow. While it is true, StartPullFlow returns at once, which also
        /// stops the restarts made in onEventCallback.
        /// </summary>
        public bool IsExitRoom = false;//是否退出直播间
        protected TXLivePlayer mPlayer = new TXLivePlayer();
        /// <summary>
        /// onEventCallback sets this to 100, 30 or 0.
        /// </summary>
        private int _mNetworkSignalValue = 100;
        private int DisconnectNumber;
        /// <summary>
        /// 离开直播间拉流地址
        /// </summary>
        private string LeaveServiceUrl { get; set; }
        /// <summary>
        /// 获取或设置网络状况 true 是正常  false
        /// </summary>
        public bool NetworStatus { get; set; }

        SpeakEnum speakEnum = Models.Enums.SpeakEnum.ApplySpeak;
        private string mLoadingText = "正在加载视频...";
        private string titleqa = "课堂问答";
        public bool IsHasQaMsg
        {
            get
            {
                return isHasQaMsg;
            }

            set
            {
                Set(ref isHasQaMsg, value);
            }
        }
        private string mNetworkText = "网络良好";
        public bool Ismainspeaker
        {
            get { return ismainspeaker; }
            set
            {
                Set(ref ismainspeaker, value, "Ismainspeaker");
            }
        }
        public String Titleqa
        {
            get { return titleqa; }
            set
            {
                Set(ref titleqa, value, "Titleqa");
            }
        }
        public bool Poptipapply
        {
            get { return poptipapply; }
            set
            {
                Set(ref poptipapply, value, "Poptipapply");

            }
        }
        public string TipApplyContent
        {
            get { return tipApplyContent; }
            set { Set(ref tipApplyContent, value, "TipApplyContent"); }
        }

        public SpeakEnum SpeakEnum
        {
            get { return speakEnum; }
            set { Set(ref speakEnum, value); }
        }

        public string UserPlayerButConent
        {
            get { return userPlayerButConent; }
            set { Set(ref userPlayerButConent, value); }
        }

        /// <summary>
        /// Native handle of the render target. StartPullFlow passes it to setRenderFrame, so it
        /// must be set before the first pull.
        /// </summary>
        public IntPtr TXLivePlayer { get; set; }
        /// <summary>
        /// 是否加载中
        /// </summary>
        public bool IsLoading
        {
            get { return this.isLoading; }
            set
            {
                Set(ref isLoading, value);
            }
        }

        /// <summary>
        /// onEventCallback invokes this with false once playback is confirmed, and with the earlier
        /// IsLoading value when a reload begins.
        /// </summary>
        public Action<bool> LoadingChange { get; set; }


        ICommand _ApplySpeakICommand;
        /// <summary>
        /// 举手发言申请
        /// </summary>
        public ICommand ApplySpeakICommand
        {
            get
            {
                return _ApplySpeakICommand;
            }
            set
            {
                Set(ref _ApplySpeakICommand, value);
            }
        }

        DispatcherTimer timerapply;
        private bool poptipapply;
        private string tipApplyContent;
        private bool ismainspeaker = false;
        private bool isHasQaMsg;

        ICommand _StartAskAndAnswerCommand;
        /// <summary>
        /// 开始问答
        /// </summary>
        public ICommand StartAskAndAnswerICommand
        {
            get { return _StartAskAndAnswerCommand; }
            set
            {
                Set(ref _StartAskAndAnswerCommand, value);
            }
        }

        /// <summary>
        /// 显示和隐藏信号
        /// </summary>
        public int NetworkSignalValue
        {
            get
            {
                return _mNetworkSignalValue;
            }
            set
            {
                Set(ref _mNetworkSignalValue, value);
            }
        }

        bool mIsOpenNetworkSignal;
        /// <summary>
        /// 探测网络信号强弱
        /// </summary>
        public bool IsOpenNetworkSignal
        {
            get
            {
                return mIsOpenNetworkSignal;
            }
            set
            {
                Set(ref mIsOpenNetworkSignal, value);
            }
        }

        /// <summary>
        /// 加载中文案
        /// </summary>
        public string LoadingText
        {
            get
            {
                return mLoadingText;
            }
            set
            {
                Set(ref mLoadingText, value);
            }
        }
        /// <summary>
        /// 网络状态文案
        /// </summary>
        public string NetworkText
        {
            get
            {
                return mNetworkText;
            }
            set
            {
                Set(ref mNetworkText, value);
            }
        }

        /// <summary>
        /// 设置IM客户端状态
        /// </summary>
        public void SetIMClientStatus(bool status)
        {
            NetworStatus = status;
        }

        protected override void Initialize()
        {
            base.Initialize();

            // Index 0 selects the adapt render mode.
            ConfigFillMode(0);
        }

        /// <summary>
        ///  开始拉流
        /// </summary>
        /// <param name="serviceUrl"></param>
        public void StartPullFlow(string serviceUrl)
        {
            // After leaving the room, neither callers nor the reconnect paths in onEventCallback
            // can restart playback.
            if (IsExitRoom)
            {
                return;
            }
            // Kept so onEventCallback can restart the same stream.
            LeaveServiceUrl = serviceUrl;
            // This writes the backing field, so bound views get no change notice here. The check
            // below is therefore always true, and every call re-attaches the listener and render
            // target.
            isLoading = true;
            Console.WriteLine("************用户开始拉流");
            try
            {
                if (IsLoading)
                {
                    mPlayer.setListener(this, new IntPtr(1));
                    mPlayer.setRenderFrame(TXLivePlayer);
                }
                // Player errors while starting are logged, not thrown.
                mPlayer.startPlay(serviceUrl, TXEPlayType.PLAY_TYPE_LIVE_FLV);
            }
            catch (Exception ex)
            {
                ComLogHelper.Error("#1239#拉流#", ex);
            }
        }
        /// <summary>
        /// 结束拉流
        /// </summary>
        public unsafe void StopPullFlow(bool isExitRoom = false)
        {
            // The flag is stored before stopping, so later StartPullFlow calls honour it even if
            // stopPlay throws.
            this.IsExitRoom = isExitRoom;
            ComLogHelper.Info("************用户停止拉流");
            try
            {
                mPlayer.stopPlay();
                //!!!! 需要移除监听，否则视频关闭后仍会推送数据，导致内存异常
                mPlayer.setListener(null, IntPtr.Zero);
            }
            catch (Exception ex)
            {
                ComLogHelper.Error("结束拉流方法异常！异常信息：", ex);
            }
        }

        /// <summary>
        /// 配置填充模式
        /// </summary>
        /// <param name="fillModeIndex"></param>
        private void ConfigFillMode(int fillModeIndex = 0)
        {
            // Only 0 (adapt) and 1 (fill screen) change the mode; any other index leaves the
            // current mode as it is.
            switch (fillModeIndex)
            {
                case 0:
                    mPlayer.setRenderMode(TXERenderMode.TXE_RENDER_MODE_ADAPT);
                    break;
                case 1:
                    mPlayer.setRenderMode(TXERenderMode.TXE_RENDER_MODE_FILLSCREEN);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 播放器事件回调
        /// </summary>
        /// <param name="eventId"></param>
        /// <param name="paramsDic"></param>
        /// <param name="pUserData"></param>
        public void onEventCallback(int eventId, System.Collections.Generic.Dictionary<string, string> paramsDic, IntPtr pUserData)
        {
            switch (eventId)
            {
                // These events set the state to normal: full signal, default texts restored,
                // loading cleared, LoadingChange given false and the signal indicator hidden.
                case 2002:
                case 2003:
                case 2004:
                case 2007:
                case 2009:
                    NetworkSignalValue = 100;
                    NetworkText = "网络良好";
                    IsLoading = false;
                    LoadingText = "正在加载视频...";
                    LoadingChange?.Invoke(false);
                    IsOpenNetworkSignal = false;
                    break;
                // These events only lower the signal to 30 with the poor-network text; the loading
                // state stays unchanged.
                case 2104:
                case 2105:
                case 3002:
                case 3003:
                    NetworkSignalValue = 30;
                    NetworkText = "网络差";
                    break;
                case -2301:
                case 2103:
                    // Both codes act only while the player says it is playing. For -2301, the view
                    // shows loading with a message, and LoadingChange gets IsLoading's value from
                    // before it is set to true. The signal then drops to 0, the indicator opens
                    // and the pull restarts with LeaveServiceUrl.
                    if (mPlayer.isPlaying() && -2301 == eventId)
                    {
                        LoadingText = "主持人可能已暂时离开或您已断网";
                        LoadingChange?.Invoke(IsLoading);
                        IsLoading = true;
                        this.NetworkText = "无网络";
                        NetworkSignalValue = 0;
                        if (!IsOpenNetworkSignal)
                        { IsOpenNetworkSignal = true; }
                        StartPullFlow(LeaveServiceUrl);
                    }
                    else if (mPlayer.isPlaying() && 2103 == eventId)
                    {
                        // The other code only marks the network as lost, without reloading.
                        NetworkText = "无网络";
                        NetworkSignalValue = 0;
                    }
                
                    break;
                // These events show loading with a message and restart the last stream, without
                // touching the network indicator.
                case 2006:
                case 3004:
                    LoadingText = "主讲可能暂时离开...";
                    LoadingChange?.Invoke(IsLoading);
                    IsLoading = true;
                    StartPullFlow(LeaveServiceUrl);
                    break;
                case 2102:
                    break;
                default:
                    // Unhandled events are written to the console with a millisecond timestamp,
                    // except 200002, which is skipped.
                    if (eventId != 200002)
                    {
                        Console.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff") + "########" + eventId);
                    }
                    break;

            }
        }

        /// <summary>
        /// 提示信息
        /// </summary>
        /// <param name="tip"></param>
        public void UpdatePopTip(string tip)
        {
            // Each call shows the tip and starts the three-second timer. The timer is created on
            // first use and reused afterwards.
            Poptipapply = true;
            TipApplyContent = tip;
            if (timerapply == null)
            {
                // DispatcherTimer ticks on the dispatcher of the thread that creates it, so the
                // first call decides which thread runs timerapply_Tick.
                timerapply = new DispatcherTimer();
                timerapply.Interval = TimeSpan.FromMilliseconds(3000);
                timerapply.Tick += timerapply_Tick;
            }

            timerapply.Start();
        }

        void timerapply_Tick(object sender, EventArgs e)
        {
            // On the first tick after the tip is shown, the tip is hidden and the timer stopped.
            if (Poptipapply)
            {
                timerapply.Stop();
                Poptipapply = false;
            }
        }





    }
}
