/*
 * Runs a short countdown preview before a live stream starts. On load, it starts the local camera
 * preview when a camera exists, attaches the local big-stream video to the Grid held in
 * UIElementView, and starts the countdown. When the countdown model invokes its CountDownAction,
 * the video view is detached, IsOpenVideo is set to true, and the window closes. The stop command
 * instead stops the timer and closes without setting IsOpenVideo, so that flag tells the two
 * endings apart.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using MicroLecturerLive.Models;
using MicroLecturerLive.ViewModel.DebugAllDevice;
using ManageLiteAV;
using DialogView;
using Common.Log;
using System.Windows;
using GalaSoft.MvvmLight.Messaging;
using Common.Mvvm.Model;

namespace MicroLecturerLive.ViewModel
{
    /// <summary>
    /// 开始直播
    /// </summary>
    public class StartPushCameraViewVModel : DeviceVModelBase,
        IViewLoaded  , IViewClose
    {
        /// <summary>
        /// 开始直播视图
        /// </summary>
        public StartPushCameraViewVModel()
        {
            // The countdown callback is wired here, and SetCountDownTime wires it again whenever
            // it has to rebuild the model.
            Livestatecountdown = new LiveStateCountDownModel();
            Livestatecountdown.CountDownAction = CountDownActionChange;            
        }

        private LiveStateCountDownModel livestatecountdown;
        /// <summary>
        /// 倒计时
        /// </summary>
        public LiveStateCountDownModel Livestatecountdown
        {
            get { return livestatecountdown; }
            set { Set(nameof(Livestatecountdown), ref livestatecountdown, value); }
        }

        /// <summary>
        /// Sets the starting count, 3 by default. Timecur shows the same number as text, so a count
        /// of 5 gives Timelimit 5 and Timecur "5". If the model is null, it is rebuilt with the
        /// callback attached first.
        /// </summary>
        public void SetCountDownTime(int count = 3)
        {
            if (Livestatecountdown == null)
            {
                Livestatecountdown = new LiveStateCountDownModel();
                Livestatecountdown.CountDownAction = CountDownActionChange;
            }
            if (Livestatecountdown != null)
            {
                Livestatecountdown.Timelimit = count;
                Livestatecountdown.Timecur = string.Format("{0}", Livestatecountdown.Timelimit);
            }
        }

        /// <summary>
        /// The video view is removed before the close, while UIElementView still holds the Grid
        /// that the view was added to.
        /// </summary>
        private void CountDownActionChange(LiveStateCountDownModel obj)
        {
            RemoveCustomVideo();
            IsOpenVideo = true;
            CloseModel.Close();
        }

        /// <summary>
        /// 视频渲染
        /// </summary>
        public UIElement UIElementView { get; set; }

        /// <summary>
        /// 是否开始摄像头
        /// </summary>
        public bool IsOpenVideo { get; set; }
        
        /// <summary>
        /// 是否有摄像头
        /// </summary>
        public bool IsHasCamera { get; set; }

        /// <summary>
        /// 摄像头关闭Command
        /// </summary>
        public ICommand StopCameraICommand { get; private set; }
        /// <summary>
        /// 关闭模块
        /// </summary>
        public IViewCloseModel CloseModel { get; set; } = new DefaultCloseModel();

        /// <summary>
        /// 是否取消关闭操作
        /// </summary>
        /// <returns></returns>
        public bool IsCancelCloseView()
        {
            return false;
        }

        protected override void RegisterEvent()
        {
            base.RegisterEvent();
            StopCameraICommand = new RelayCommand(StopCameraCommand);
        }

        public void LoadedAsync()
        {
            // Set to true on every load, whether or not a camera is found.
            IsHasCamera = true;
            //开始摄像头
            if (!CameraIsNull)
            {
                // A zero handle asks the engine to preview without a native window, and the
                // picture is shown through the custom video view added below.
                TXTRTCHelper.Instance.startLocalPreview(IntPtr.Zero);
            }
            // If UIElementView is not a Grid, the cast passes null. The same Grid, user id and
            // stream type must be passed to RemoveCustomVideoView so the same view is found again.
            AddCustomVideoView(UIElementView as Grid, GetIMUserId(), TRTCVideoStreamType.TRTCVideoStreamTypeBig, true);
            //开始倒计时
            Livestatecountdown?.Start(CountDownType.STARTPUSHCAMERA, Livestatecountdown.Timelimit);

        }

        /// <summary>
        /// 移除
        /// </summary>
        public void RemoveCustomVideo()
        {
            RemoveCustomVideoView(UIElementView as Grid, GetIMUserId(), TRTCVideoStreamType.TRTCVideoStreamTypeBig);
        }
        /// <summary>
        /// 关闭直播
        /// </summary>
        private void StopCameraCommand()
        {
            // The timer is stopped first, so its CountDownAction cannot run after this manual
            // close.
            Livestatecountdown?.StopTimer();
            RemoveCustomVideo();
            CloseModel.Close();
        }
    }
}
