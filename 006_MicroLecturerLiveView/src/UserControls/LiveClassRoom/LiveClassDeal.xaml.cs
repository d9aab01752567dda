/*
 * Keeps the presenter toolbar's screen, camera, microphone and audio buttons in step with a
 * LiveClassDealVModel by setting each button's Tag to an SVG geometry resource and writing the
 * matching tooltip title back into the view model. Changes arrive two ways. The view model raises
 * LiveDealStatus with a LiveDealType, which LiveDealStatusChange handles. Button clicks reach
 * CheckStatus through btn_Share, and CheckStatus flips the share flag itself. A device counts as
 * present when any entry in the LiveViewModel's Cameras or Audios has a value other than the
 * matching no-device text.
 */
using MicroLecturerLive.Models.Enums;
using MicroLecturerLive.ViewModel;
using System;
using System.Windows;
using System.Windows.Controls;

namespace MicroLecturerLive.View.UserControls.LiveClassRoom
{
    /// <summary>
    /// LiveClassDeal.xaml 的交互逻辑
    /// </summary>
    public partial class LiveClassDeal : UserControl
    {
        public LiveClassDeal()
        {
            InitializeComponent();
            // The subscription is made on each DataContext change, so the handler follows
            // whichever LiveClassDealVModel is assigned later; a context of any other type
            // attaches nothing.
            DataContextChanged += LiveClassDeal_DataContextChanged;
        }

        private void LiveClassDeal_Closed(object sender, EventArgs e)
        {
            if (DataContext is LiveClassDealVModel dealVModel)
            {
                dealVModel.LiveDealStatus -= LiveDealStatusChange;
            }
        }

        private void LiveClassDeal_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (DataContext is LiveClassDealVModel dealVModel)
            {
                dealVModel.LiveDealStatus += LiveDealStatusChange;
            }
        }

        /// <summary>
        /// Each case derives icon and title from the view model's current flags, not from the
        /// button's earlier state, so repeating a notification gives the same result.
        /// </summary>
        private void LiveDealStatusChange(LiveClassDealVModel obj, LiveDealType type)
        {

            switch (type)
            {
                // While sharing, the button shows the stop-sharing geometry and title; otherwise
                // it shows the share geometry and title.
                case LiveDealType.StopShareScreen:
                case LiveDealType.Scrshare:
                    if (obj.Scrshare)
                    {
                        BtnLiveScreenShare.Tag = FindResource("SVG.Live.UnScrShare") as System.Windows.Media.Geometry;
                        obj.Titlescrbtn = "结束分享";
                    }
                    else
                    {
                        BtnLiveScreenShare.Tag = FindResource("SVG.Live.ScrShare") as System.Windows.Media.Geometry;
                        obj.Titlescrbtn = "屏幕分享";
                    }
                    break;
                case LiveDealType.Askanswer:
                 
                    break;
                case LiveDealType.Camerashare:
                    // Detection example: Cameras holding only the no-camera entry leaves
                    // isHasDevice false, and adding one real device name makes it true; with no
                    // LiveViewModel it also stays false.
                    bool isHasDevice = false;
                    string noCamera = "无摄像头";
                    if (obj.LiveViewModel != null)
                    {
                        foreach (var item in obj.LiveViewModel.Cameras)
                        {
                            if (item.Value != noCamera)
                            {
                                isHasDevice = true;
                            }
                        }
                    }

                    // The icon follows Camerashare even when no device exists.
                    if (obj.Camerashare)
                    {
                        BtnLiveCamera.Tag = FindResource("SVG.Live.CameraShare") as System.Windows.Media.Geometry;
                        obj.Titlecambtn = "关闭摄像头";
                    }
                    else
                    {
                        BtnLiveCamera.Tag = FindResource("SVG.Live.UnCameraShare") as System.Windows.Media.Geometry;
                        obj.Titlecambtn = "开启摄像头";
                    }

                    // A missing device then overrides the title with the no-camera text, replacing
                    // the open or close wording set above.
                    if (!isHasDevice)
                    {
                        obj.Titlecambtn = noCamera;
                    }

                    break;
                // Same rule as the camera case, applied to Audios, Micshare and the no-microphone
                // text.
                case LiveDealType.Micshare:
                    bool isHasDevice1 = false;
                    string noMic = "无麦克风";
                    if (obj.LiveViewModel != null)
                    {
                        foreach (var item in obj.LiveViewModel.Audios)
                        {
                            if (item.Value != noMic)
                            {
                                isHasDevice1 = true;
                            }
                        }
                    }
                    if (obj.Micshare)
                    {
                        BtnLiveMicrophone.Tag = FindResource("SVG.Live.MicShare") as System.Windows.Media.Geometry;
                        obj.Titlemicbtn = "关闭麦克风";
                    }
                    else
                    {
                        BtnLiveMicrophone.Tag = FindResource("SVG.Live.UnMicShare") as System.Windows.Media.Geometry;
                        obj.Titlemicbtn = "开启麦克风";
                    }

                    if (!isHasDevice1)
                    {
                        obj.Titlemicbtn = noMic;
                    }

                    break;
                case LiveDealType.Musicshare:
                    // Musicshare is cleared on every audio notification. The icon depends only on
                    // Playmusic and Playsystem: if either is true, the playing geometry is shown.
                    obj.Musicshare = false;
                    if (obj.Playmusic || obj.Playsystem)
                    {
                        BtnLivePlayMusic.Tag = FindResource("SVG.Live.PlayAudio") as System.Windows.Media.Geometry;
                    }
                    else
                    {
                        BtnLivePlayMusic.Tag = FindResource("SVG.Live.UnPlayAudio") as System.Windows.Media.Geometry;
                    }
                    break;
                // Decides whether the camera ends up on after this notification, then redraws the
                // camera button and passes the result on.
                case LiveDealType.NoCamera:
                    var videoViewModel = new StartPushCameraViewVModel();
                    bool isOpen = false;
                    if (!obj.IsPresenter)
                    {
                        // For a non-presenter, a camera-check window is requested through the MVVM
                        // Light messenger with a countdown of 3. isOpenCamDebug stays true only
                        // while the send runs.
                        videoViewModel.SetCountDownTime(3);
                        obj.isOpenCamDebug = true;
                        videoViewModel.CameraIsNull = obj.CameraIsNull;
                        GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(videoViewModel, MicroLecturerLive.Models.Enums.MessengerWindowEnums.StartPushCamera_Window);
                        // IsOpenVideo and IsHasCamera are read right after Send returns, so only
                        // values set on the view model during the send affect the outcome.
                        isOpen = videoViewModel.IsOpenVideo;
                        obj.isOpenCamDebug = false;
                        // Even when the check says to open video, a missing camera forces the
                        // result to off.
                        if (!videoViewModel.IsHasCamera)
                        {
                            isOpen = false;
                        }
                    }
                    else
                    {
                        // A presenter skips the check window, and the camera opens exactly when
                        // CameraIsNull is false.
                        isOpen = obj.CameraIsNull ? false : true;
                    }
                    // Camerashare is set before the Camerashare case is re-run, so icon and title
                    // reflect the new state. UserDeviceStatusChangeAction then receives that
                    // state, with null for its other two arguments.
                    obj.Camerashare = isOpen;
                    LiveDealStatusChange(obj, LiveDealType.Camerashare);
                    obj.UserDeviceStatusChangeAction(isOpen, null, null);
                    break;
                case LiveDealType.NoMic:
                    break;
                // Rebuilds both device buttons from the current device lists and share flags,
                // including whether each button is enabled.
                case LiveDealType.DeviceRefresh:
                    // A device change can come before the room has handed over its LiveViewModel.
                    if (obj.LiveViewModel == null)
                        break;
                    bool hasCamera = false;
                    string cameraTip = "无摄像头";
                    string micTip = "无麦克风";
                    foreach (var item in obj.LiveViewModel.Cameras)
                    {
                        if (item.Value != cameraTip)
                        {
                            hasCamera = true;
                        }
                    }
                    // A button is enabled only when a device exists and the class is not a relay.
                    // For example, one real camera in a Relay class still leaves it disabled.
                    BtnLiveCamera.IsEnabled = hasCamera && obj.LiveType != LiveType.Relay;
                    // With a device, the title offers the opposite of the current state; without
                    // one, the title shows the no-camera text whatever Camerashare holds.
                    obj.Titlecambtn = hasCamera ? (obj.Camerashare ? "关闭摄像头" : "开启摄像头") : cameraTip;

                    bool hasMic = false;
                    foreach (var item in obj.LiveViewModel.Audios)
                    {
                        if (item.Value != micTip)
                        {
                            hasMic = true;
                        }
                    }
                    BtnLiveMicrophone.IsEnabled = hasMic && obj.LiveType != LiveType.Relay;
                    obj.Titlemicbtn = hasMic ? (obj.Micshare ? "关闭麦克风" : "开启麦克风") : micTip;

                    // As in the single-device cases, icons depend only on the share flags, not on
                    // whether a device exists.
                    BtnLiveMicrophone.Tag = obj.Micshare
                        ? FindResource("SVG.Live.MicShare") as System.Windows.Media.Geometry
                        : FindResource("SVG.Live.UnMicShare") as System.Windows.Media.Geometry;
                    BtnLiveCamera.Tag = obj.Camerashare
                        ? FindResource("SVG.Live.CameraShare") as System.Windows.Media.Geometry
                        : FindResource("SVG.Live.UnCameraShare") as System.Windows.Media.Geometry;
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Shared click handler for the toolbar buttons; the clicked button's Name decides which
        /// flag CheckStatus toggles.
        /// </summary>
        private void btn_Share(object sender, RoutedEventArgs e)
        {
            CheckStatus(sender);
        }

        /// <summary>
        /// Unlike LiveDealStatusChange, this method toggles the flag first and then sets icon and
        /// title from the new value. If the sender is not a Button, or the DataContext is not a
        /// LiveClassDealVModel, nothing changes.
        /// </summary>
        public void CheckStatus(object sender)
        {
            var presenter = DataContext as LiveClassDealVModel;

            var Btn = sender as Button;
            if (Btn != null)
            {
                // string.Equals compares ordinally and is case-sensitive, so these literals must
                // match the buttons' Name values exactly.
                if (Btn.Name.Equals("btncamerashare"))
                {
                    if (presenter != null)
                    {
                        // The flag is toggled first so the branch below reads the new state. For
                        // example, false becomes true, which gives the camera-on geometry and the
                        // close-camera title.
                        presenter.Camerashare = !presenter.Camerashare;
                        if (presenter.Camerashare)
                        {
                            (sender as Button).Tag = FindResource("SVG.Live.CameraShare") as System.Windows.Media.Geometry;
                            presenter.Titlecambtn = "关闭摄像头";
                        }
                        else
                        {
                            (sender as Button).Tag = FindResource("SVG.Live.UnCameraShare") as System.Windows.Media.Geometry;
                            presenter.Titlecambtn = "开启摄像头";
                        }
                    }
                }
                else if (Btn.Name.Equals("btnmicshare"))
                {
                    if (presenter != null)
                    {
                        // Same toggle-then-redraw order as the camera branch, applied to Micshare.
                        presenter.Micshare = !presenter.Micshare;
                        if (presenter.Micshare)
                        {
                            (sender as Button).Tag = FindResource("SVG.Live.MicShare") as System.Windows.Media.Geometry;
                            presenter.Titlemicbtn = "关闭麦克风";
                        }
                        else
                        {
                            (sender as Button).Tag = FindResource("SVG.Live.UnMicShare") as System.Windows.Media.Geometry;
                            presenter.Titlemicbtn = "开启麦克风";
                        }
                    }
                }
                else if (Btn.Name.Equals("btnscrshare"))
                {
                    if (presenter != null)
                    {
                        // This title is a fixed text set before the toggle and does not change
                        // with the new state; only the icon follows Scrshare, as in
                        // LiveDealStatusChange (the stop-sharing geometry while sharing).
                        presenter.Titlescrbtn = "分享屏幕";
                        presenter.Scrshare = !presenter.Scrshare;
                        if (presenter.Scrshare)
                        {
                            (sender as Button).Tag = FindResource("SVG.Live.UnScrShare") as System.Windows.Media.Geometry;
                        }
                        else
                        {
                            (sender as Button).Tag = FindResource("SVG.Live.ScrShare") as System.Windows.Media.Geometry;
                        }
                    }
                }
                else if (Btn.Name.Equals("btnaskandanser"))
                {
                }
                else if (Btn.Name.Equals("btnspeakshare"))
                {
                    if (presenter != null)
                    {
                        // Musicshare is flipped, but the icon is chosen from Playmusic and
                        // Playsystem, not from the toggled value.
                        presenter.Musicshare = !presenter.Musicshare;
                        if (presenter.Playmusic || presenter.Playsystem)
                        {
                            (sender as Button).Tag = FindResource("SVG.Live.PlayAudio") as System.Windows.Media.Geometry;
                        }
                        else
                        {
                            (sender as Button).Tag = FindResource("SVG.Live.UnPlayAudio") as System.Windows.Media.Geometry;
                        }
                    }
                }
            }
        }
    }

}
