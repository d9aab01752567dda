/*
 * Runs a device check before a live broadcast: it lists cameras, microphones and speakers through
 * inherited search and select helpers, previews the chosen camera in the spokesman1 Grid and runs
 * a microphone test through the TXTRTCHelper singleton. LoadCommand is the entry point: it
 * registers this object with the SDK, refreshes all three device lists, applies the current
 * selections and starts the mic test. The device-change overrides rerun the matching search when
 * hardware changes. Starting live runs a countdown whose completion callback removes the preview,
 * stops the mic test and closes the dialog through CloseModel.
 */
using Common.Log;
using Common.Model;
using Common.Mvvm;
using Common.Mvvm.Model;
using Common.ServiceLocator;
using GalaSoft.MvvmLight.Command;
using ManageLiteAV;
using MicroLecturerLive.Common;
using MicroLecturerLive.IServices;
using MicroLecturerLive.Models;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;

namespace MicroLecturerLive.ViewModel
{
    /// <summary>
    /// 设备调试
    /// </summary>
    public class DebugAllDeviceVModel : TRTCCloudCallbackVModel, IViewLoaded,IViewModel,IViewClose
    {
        
        /// <summary>
        /// 关闭模型
        /// </summary>
        public IViewCloseModel CloseModel { get; set; } = new DefaultCloseModel();

        /// <summary>
        /// Empty: the commands and the countdown model are built in RegisterEvent, so they stay
        /// null until that override runs.
        /// </summary>
        public DebugAllDeviceVModel()
        {
        }

        #region  属性-页面

        /// <summary>
        /// 预览区域
        /// </summary>
        public Grid spokesman1 { get; set; }
        /// <summary>
        /// 标题
        /// </summary>
        string title;
        public string Title
        {
            get { return title; }
            set { RaisePropertyChanged(() => Title, title, value); }
        }
        /// <summary>
        /// 封面图片
        /// </summary>
        private string cameraImg;

        public string CameraImg
        {
            get { return cameraImg; }
            set { RaisePropertyChanged(() => CameraImg, cameraImg, value); }
        }

        /// <summary>
        /// 倒计时
        /// </summary>
        private LiveStateCountDownModel livestatecountdown;
     
        /// <summary>
        /// Shared by StartLiveCommand, SetCountDownTime and CountDownActionChange; its Timelimit
        /// sets how long the next countdown runs.
        /// </summary>
        public LiveStateCountDownModel Livestatecountdown
        {
            get { return livestatecountdown; }
            set { Set(nameof(Livestatecountdown),ref livestatecountdown,value); }
        }

        /// <summary>
        /// 是否显示倒计时
        /// </summary>
        private bool isshowtimer;

        /// <summary>
        /// Set true when the start button is clicked and false once the countdown completes.
        /// </summary>
        public bool Isshowtimer
        {
            get { return isshowtimer; }
            set { Set(nameof(Isshowtimer), ref isshowtimer,value); }
        }

        /// <summary>
        /// 是否已经开始直播
        /// </summary>
        public  bool IsStartLive { get; set; }
        /// <summary>
        /// 是否已点击开始
        /// </summary>
        private bool isclickstart;

        /// <summary>
        /// Set true on the start click; nothing in this class sets it back to false.
        /// </summary>
        public bool Isclickstart
        {
            get { return isclickstart; }
            set {  Set(nameof(Isclickstart),ref isclickstart, value); }
        }

        #endregion

        #region  命令
        /// <summary>
        /// 加载
        /// </summary>
        public ICommand LoadICommand { get; private set; }
        /// <summary>
        /// 搜索摄像头
        /// </summary>
        public ICommand SearchCameraICommand { get; private set; }
        /// <summary>
        /// 搜索麦克风
        /// </summary>
        public ICommand SearchAudioICommand { get; private set; }
        /// <summary>
        /// 搜索扬声器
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
        /// 开始直播
        /// </summary>
        public ICommand StartLiveICommand { get; set; }
        #endregion

        #region  函数
        /// <summary>
        /// Runs the whole load synchronously, so each view load repeats InitTRTC and registers this
        /// object with the SDK again.
        /// </summary>
        public void LoadedAsync()
        {
            LoadCommand();
        }

        protected override void Initialize()
        {
            base.Initialize();
        }

        /// <summary>
        /// After the base handling, the camera list is searched again and the preview is rebuilt
        /// against the new list.
        /// </summary>
        protected override void CameraChange()
        {
            base.CameraChange();
            SearchCameraCommand();
        }

        /// <summary>
        /// If no microphone remains after the new search, SearchAudioCommand stops the running mic
        /// test.
        /// </summary>
        protected override void AudioChange()
        {
            base.AudioChange();
            SearchAudioCommand();
        }

        protected override void VoiceChange()
        {
            base.VoiceChange();
            SearchVoiceCommand();
        }

        protected override  void RegisterEvent()
        {
            base.RegisterEvent();
            LoadICommand = new RelayCommand(LoadCommand);
            SearchCameraICommand = new RelayCommand(SearchCameraCommand);
            SearchAudioICommand = new RelayCommand(SearchAudioCommand);
            SearchVoiceICommand = new RelayCommand(SearchVoiceCommand);
            SelectCameraICommand = new RelayCommand(SelectCameraCommand);
            SelectVoiceICommand = new RelayCommand(SelectVoiceCommand);
            SelectAudioICommand = new RelayCommand(SelectAudioCommand);
            //倒计时
            StartLiveICommand=new RelayCommand(StartLiveCommand);
            // Created together with the commands and given its completion callback, which is what
            // finally closes the dialog.
            Livestatecountdown= new LiveStateCountDownModel();
            //倒计时的完成回调
            Livestatecountdown.CountDownAction = CountDownActionChange;

        }

        /// <summary>
        /// 设置倒计时
        /// </summary>
        /// <param name="count"></param>
        public void SetCountDownTime(int count= 3)
        {
            // Builds the countdown lazily if RegisterEvent has not created it, and hooks the same
            // completion callback so finishing still closes the dialog.
            if (this.Livestatecountdown == null)
            {
                Livestatecountdown = new LiveStateCountDownModel();
                Livestatecountdown.CountDownAction = CountDownActionChange;
            }
            if (this.Livestatecountdown != null)
            {
                // With the default count of 3, Timelimit becomes 3 and the displayed Timecur
                // becomes "3" before the countdown starts.
                Livestatecountdown.Timelimit = count;
                Livestatecountdown.Timecur = $"{Livestatecountdown.Timelimit}";
            }
        }

        #region  切换麦克风、扬声器和摄像头
        //选择
        private void SelectAudioCommand()
        {
            //设置设备
            ComLogHelper.Info("选择麦克风");
            // Applies the chosen microphone and restarts the mic test so the level reflects the
            // new device.
            SetSelctedAudio(SelectedAudio.Key);
            TestMicrophone();
        }

        private void SelectVoiceCommand()
        {
            //设置设备
            ComLogHelper.Info("选择扬声器");
            SetSelectVoice(SelectedVoice.Key);
            // Choosing a speaker also restarts the microphone test, not a speaker test.
            TestMicrophone();
        }

        private void SelectCameraCommand()
        {
            ComLogHelper.Info("选择摄像头");
            // Only applies the camera; the preview is not removed or rebuilt here.
            SetSelectedCamera(SelectedCamera.Key);
        }
        #endregion 

        /// <summary>
        /// 点击开始直播
        /// </summary>
        private void StartLiveCommand()
        {
            // The flags are set before Start so the view shows the timer immediately.
            Isclickstart = true;
            Isshowtimer = true;
            // If the countdown is null, the null-conditional call skips the whole call, including
            // reading Timelimit, so no completion callback runs and the dialog stays open.
            this.Livestatecountdown?.Start(CountDownType.开始直播, Livestatecountdown.Timelimit);
        }

        /// <summary>
        /// Marks the broadcast started, tears down the preview and mic test, then closes. Timelimit
        /// is reset to 3, so the next start counts 3 regardless of any earlier SetCountDownTime
        /// value.
        /// </summary>
        public void CountDownActionChange(LiveStateCountDownModel obj)
        {
            IsStartLive = true;
            RemoveCustomVideoView(spokesman1, "", TRTCVideoStreamType.TRTCVideoStreamTypeBig);
            TestMicrophone(true);
            CloseModel.Close();
            Isshowtimer = false;
            if (this.Livestatecountdown != null)
            {
                Livestatecountdown.Timelimit = 3;
            }
        }
        /// <summary>
        /// 关闭设备调试弹窗
        /// </summary>
        public void CloseWindow()
        {
            // Performs the same teardown as countdown completion but neither sets IsStartLive nor
            // calls CloseModel.
            RemoveCustomVideoView(spokesman1, "", TRTCVideoStreamType.TRTCVideoStreamTypeBig);
            TestMicrophone(true);
        }
        /// <summary>
        /// A true argument stops the SDK mic test; otherwise it is started again with 200 as its
        /// argument, with no stop before the restart.
        /// </summary>
        public void TestMicrophone(bool isStop=false)
        {
            if (isStop)
            {
                TXTRTCHelper.Instance.stopMicDeviceTest();
            }
            else
            {
                TXTRTCHelper.Instance.startMicDeviceTest(200);
            }
            
        }


        /// <summary>
        ///  搜索扬声器
        /// </summary>
        private void SearchVoiceCommand()
        {
            SearchVoices();
           
        }

        /// <summary>
        ///  搜索麦克风
        /// </summary>
        private void SearchAudioCommand()
        {
            // AudiosIsNull is an inherited flag that is read after the search refreshes the
            // microphone list.
            SearchAudios();
            if (AudiosIsNull)
            {

                TestMicrophone(true);
            }
        }

        /// <summary>
        /// 刷新摄像头
        /// </summary>
        private void SearchCameraCommand()
        {
            // The old preview view is always detached first, so a vanished camera leaves no stale
            // view in the Grid.
            SearchCamera();
            RemoveCustomVideoView(spokesman1, "", TRTCVideoStreamType.TRTCVideoStreamTypeBig);
            if (!CameraIsNull)
            {
                TXTRTCHelper.Instance.stopLocalPreview();
                // Preview restarts when the selected camera's value differs from the inherited
                // oldCamera, or when exactly one camera exists. With two cameras and an unchanged
                // selection, the selection is cleared and the preview stays stopped.
                if (!oldCamera.Equals(SelectedCamera.Value) || Cameras.Count() == 1)
                {
                    TXTRTCHelper.Instance.startLocalPreview(IntPtr.Zero);
                    AddCustomVideoView(spokesman1, "", TRTCVideoStreamType.TRTCVideoStreamTypeBig, true);
                }
                else
                {
                    // A default KeyValuePair has key 0 and a null value, which marks that no
                    // camera is selected.
                    SelectedCamera = new KeyValuePair<uint, string>();
                }
            }
        }

        /// <summary>
        /// 加载
        /// </summary>
        public void LoadCommand() 
        {
            // The SDK is set up first so the searches and selections below run with this object
            // registered as callback.
            InitTRTC();
            SearchCameraCommand();
            SearchVoiceCommand();
            SearchAudioCommand();
            //选择第一个
            SetSelectVoice(SelectedVoice.Key);
            SetSelectedCamera(SelectedCamera.Key);
            SetSelctedAudio(SelectedAudio.Key);
            //开启麦克风测试
            TestMicrophone();
        }

        #region  腾讯SDK
        /// <summary>
        /// 初始化腾讯SDK
        /// </summary>
        protected void InitTRTC()
        {
            try
            {
                TXTRTCHelper.Instance.setConsoleEnabled(true);
                // This object receives both the SDK event callbacks and its log output.
                TXTRTCHelper.Instance.addCallback(this);
                TXTRTCHelper.Instance.setLogCallback(this);
                TXTRTCHelper.Instance.setLogLevel(TRTCLogLevel.TRTCLogLevelVerbose);
              
            }catch(Exception err)
            {
                ComLogHelper.Error(this.GetType(), "初始化腾讯接口出错", err);
                // On failure the method returns early, so the version line below is not printed.
                return;
            }
           
            Console.WriteLine("腾讯SDKAPP版本号：" + TXTRTCHelper.Instance.getSDKVersion());
        }
       

        #endregion  腾讯SDK


        /// <summary>
        /// 释放
        /// </summary>
        protected  override void Dispose()
        {
            // Only defers to the base; preview and mic test teardown happen in CloseWindow or
            // CountDownActionChange, not here.
            base.Dispose();
        }
        #endregion  函数
    }
}
