/*
 * Builds the device-settings screen on top of the TRTC callback base class. On load, it first
 * registers this instance with the shared TXTRTCHelper engine as both the event and log callback,
 * but only when an engine instance exists. It then fills the list of timeout choices and runs the
 * inherited camera, speaker and microphone searches. Last, it applies whatever devices are
 * currently selected. The commands wrap the same inherited search and select helpers, so the view
 * can repeat any step later, and the device-test command hands the nested debug view model to
 * whichever window listens for it.
 */
using System;
using System.Collections.ObjectModel;
using MicroLecturerLive.Common;
using MicroLecturerLive.Models.Live;
using MicroLecturerLive.ViewModel.DebugAllDevice;
using ManageLiteAV;
using GalaSoft.MvvmLight.Command;
using Common.Log;
using System.Windows.Input;
using MicroLecturerLive.ViewModel.LiveUser;
using GalaSoft.MvvmLight.Messaging;
using MicroLecturerLive.Models.Enums;
using Common.Mvvm.Model;

namespace MicroLecturerLive.ViewModel
{
    /// <summary>
    /// 设备设置
    /// </summary>
    public class SettingDeviceVModel: TRTCCloudCallbackVModel,
        IViewLoaded , IViewClosing
    {
        /// <summary>
        /// 设备设置VModel
        /// </summary>
        public SettingDeviceVModel()
        {
            // The debug view model is created once here and reused, so every device-test request
            // sends the same instance.
            deviceVModel = new DebugAllDeviceVModel();
        }
        public DebugAllDeviceVModel deviceVModel { get; set; }

        /// <summary>
        /// 是否开始直播
        /// </summary>
        public bool IsLive { get; set; }

        /// <summary>
        /// Backing list for the timeout choices. InitAppTime appends to it, and the view binds to
        /// the property below.
        /// </summary>
        private ObservableCollection<ApplyTimeoutInfo> _applyTimeoutItems = new ObservableCollection<ApplyTimeoutInfo>();

        public ObservableCollection<ApplyTimeoutInfo> ApplyTimeoutItems
        {
            get
            {
                return _applyTimeoutItems;
            }
            set
            {
                Set(ref _applyTimeoutItems, value);
            }
        }

        /// <summary>
        /// 测试设备COmmand
        /// </summary>
        public ICommand DeviceTestICommand { get; private set; }
        /// <summary>
        /// 搜索摄像头设备
        /// </summary>
        public ICommand SearchCameraICommand { get; private set; }
        /// <summary>
        /// 搜索音频设备
        /// </summary>
        public ICommand SearchAudioICommand { get; private set; }
        /// <summary>
        /// 搜索语音设备
        /// </summary>
        public ICommand SearchVoiceICommand { get; private set; }
        /// <summary>
        /// 选择麦克风
        /// </summary>
        public ICommand SelectAudioICommand { get; private set; }
        /// <summary>
        /// 选择摄像头
        /// </summary>
        public ICommand SelectCameraICommand { get; private set; }
        /// <summary>
        /// 选择扬声器
        /// </summary>
        public ICommand SelectVoiceICommand { get; private set; }
        /// <summary>
        /// 选择举手按钮
        /// </summary>
        public ICommand SelectHandTimeICommand { get; private set; }
        /// <summary>
        /// Starts as null; InitAppTime sets it to the first choice, which has Time 0.
        /// </summary>
        private ApplyTimeoutInfo selectedApplyTime;

        public ApplyTimeoutInfo SelectedApplyTime
        {
            get { return selectedApplyTime; }
            set { Set(nameof(SelectedApplyTime), ref selectedApplyTime, value); }
        }

        /// <summary>
        /// Always returns false, so this view never blocks its own closing.
        /// </summary>
        public bool IsCancelCloseView()
        {
            return false;
        }

        /// <summary>
        /// The base registration runs first, and then each command is bound to its handler. The
        /// command properties stay null until this method has run.
        /// </summary>
        protected override void RegisterEvent()
        {
            base.RegisterEvent();
            DeviceTestICommand = new RelayCommand(DeviceTestCommand);
            SearchCameraICommand = new RelayCommand(SearchCameraCommand);
            SearchAudioICommand = new RelayCommand(SearchAudioCommand);
            SearchVoiceICommand = new RelayCommand(SearchVoiceCommand);
            SelectCameraICommand = new RelayCommand(SelectCameraCommand);
            SelectVoiceICommand = new RelayCommand(SelectVoiceCommand);
            SelectAudioICommand = new RelayCommand(SelectAudioCommand);
            SelectHandTimeICommand = new RelayCommand(SelectHandTimeCommand);
        }

        /// <summary>
        /// The message carries this view model's own DebugAllDeviceVModel, and
        /// MessengerWindowEnums.DebugDevice_Window is its token. Only recipients registered with
        /// that token receive it.
        /// </summary>
        private void DeviceTestCommand()
        {
            Messenger.Default.Send(deviceVModel, MessengerWindowEnums.DebugDevice_Window);
        }
        public void LoadedAsync()
        {
            //是否加载过该设置
            if (TXTRTCHelper.Instance != null)
            {
                // Registration is skipped when there is no engine instance, so in that case no SDK
                // callbacks reach this view model.
                InitTRTC();
            }
            //搜索设备
            InitAppTime();
            // The three searches must run before the Set calls below. Those calls read the Key of
            // the inherited SelectedVoice, SelectedCamera and SelectedAudio, and would throw if
            // any of them were still null.
            SearchCameraCommand();
            SearchVoiceCommand();
            SearchAudioCommand();

            //设置设备
            SetSelectVoice(SelectedVoice.Key);   
            SetSelectedCamera(SelectedCamera.Key);          
            SetSelctedAudio(SelectedAudio.Key);           
        }

        /// <summary>
        /// 初始化云相关信息
        /// </summary>
        protected void InitTRTC()
        {
            // If any registration call throws, the error is logged and the method returns early,
            // so the SDK version line is printed only after a successful setup.
            try
            {
                //添加回调，接受云端的消息
                TXTRTCHelper.Instance.setConsoleEnabled(true);
                // Passing this makes the inherited onXxx handlers receive engine events. The base
                // class's Uninit later removes both this callback and the log callback.
                TXTRTCHelper.Instance.addCallback(this);
                TXTRTCHelper.Instance.setLogCallback(this);
                TXTRTCHelper.Instance.setLogLevel(TRTCLogLevel.TRTCLogLevelVerbose);
            }
            catch (Exception ex)
            {
                ComLogHelper.Error(GetType(), "初始化腾讯接口出错", ex);
                return;
            }
            Console.WriteLine("腾讯SDKAPP版本号：" + TXTRTCHelper.Instance.getSDKVersion());
        }
        /// <summary>
        /// 手动下麦时间限定
        /// </summary>
        protected void InitAppTime()
        {
            // Time is in seconds: 3 * 60 gives 180, and 45 * 60 gives 2700. Zero is the no-limit
            // choice and becomes the default selection. Entries are appended without clearing, so
            // each call adds six more.
            ApplyTimeoutInfo time1 = new ApplyTimeoutInfo { Time = 0, Desc = "不限时" };
            ApplyTimeoutItems.Add(time1);
            var time2 = new ApplyTimeoutInfo { Time = 3 * 60, Desc = "3分钟" };
            ApplyTimeoutItems.Add(time2);
            var time3 = new ApplyTimeoutInfo { Time = 5 * 60, Desc = "5分钟" };
            ApplyTimeoutItems.Add(time3);
            var time4 = new ApplyTimeoutInfo { Time = 10 * 60, Desc = "10分钟" };
            ApplyTimeoutItems.Add(time4);
            var time5 = new ApplyTimeoutInfo { Time = 30 * 60, Desc = "30分钟" };
            ApplyTimeoutItems.Add(time5);
            var time6 = new ApplyTimeoutInfo { Time = 45 * 60, Desc = "45分钟" };
            ApplyTimeoutItems.Add(time6);
            SelectedApplyTime = time1;
        }
        /// <summary>
        /// The search and select handlers only forward to the inherited helpers. Each select
        /// handler re-applies the Key of the current inherited selection.
        /// </summary>
        private void SearchVoiceCommand()
        {
            SearchVoices();
        }

        private void SearchAudioCommand()
        {
            SearchAudios();
        }

        private void SearchCameraCommand()
        {
            SearchCamera();
        }

        private void SelectAudioCommand()
        {
            SetSelctedAudio(SelectedAudio.Key);
        }

        private void SelectVoiceCommand()
        {
            SetSelectVoice(SelectedVoice.Key);
        }

        private void SelectCameraCommand()
        {
            SetSelectedCamera(SelectedCamera.Key);
        }

        private void SelectHandTimeCommand()
        {
        }
    }
}
