/*
 * Holds the state of a live room's control bar and turns its button commands into calls on the
 * room. Camera and microphone toggles flip the local flags in DealDevice and report the new values
 * through UserDeviceStatusChangeAction. Screen sharing first asks for a source through a messenger
 * window and then hands that source to StartScreenCaptureAction. The Q&A button opens a teacher or
 * student dialog from LiveViewModel's QaModel. After each action LiveDealStatus is raised with the
 * matching LiveDealType, and until the room assigns LiveViewModel and the callbacks, the
 * null-conditional calls simply skip them.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Common.Mvvm;
using Common.Mvvm.Model;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using MicroLecturerLive.Models;
using MicroLecturerLive.Models.Enums;
using RalneNix;
using RalneNix.ViewModels;

namespace MicroLecturerLive.ViewModel
{
    /// <summary>
    /// 直播间操作栏：屏幕分享、摄像头、麦克风、音乐与问答的状态；摄像头、麦克风与屏幕分享交给直播间，操作以 LiveDealStatus 通知界面
    /// </summary>
    public class LiveClassDealVModel : VModelBase
    {
        public LiveClassDealVModel()
        {
            // The Q&A view is opened first and Askanswer is raised afterwards, so listeners are
            // notified even when there is no QaModel and nothing opens.
            StartAskAndAnswerICommand = new RelayCommand(() =>
            {
                OpenQa(LiveViewModel?.QaModel);
                LiveDealStatus?.Invoke(this, LiveDealType.Askanswer);
            });
            // Only the camera value is passed, and the microphone argument stays null so that
            // device is left unchanged; for example, Camerashare false becomes true and the room
            // receives (true, null, null).
            StartCameraShareICommand = new RelayCommand(() =>
            {
                DealDevice(!Camerashare);
                LiveDealStatus?.Invoke(this, LiveDealType.Camerashare);
            });
            // Mirrors the camera command: the camera argument is null and the microphone flag is
            // inverted.
            StartMicShareICommand = new RelayCommand(() =>
            {
                DealDevice(null, !Micshare);
                LiveDealStatus?.Invoke(this, LiveDealType.Micshare);
            });
            StartScrShareICommand = new RelayCommand(ScrShare);
        }

        /// <summary>
        /// 屏幕分享：分享中则结束；否则选择分享源后交给直播间开始（直播间未开始，如他人在分享，则不算分享中）
        /// </summary>
        private void ScrShare()
        {
            // A running share is stopped through StopScrShareCommand, which raises its own
            // StopShareScreen notice before the Scrshare notice at the end.
            if (Scrshare)
            {
                StopScrShareCommand();
            }
            else
            {
                var select = new SelectScreenCaptureVModel();
                // Sending on the messenger shows the selection window, and SelectedInfo is read as
                // soon as Send returns.
                Messenger.Default.Send(select, MessengerWindowEnums.ScreenCapture_Window);
                // If no source was chosen, the method returns before any notification is raised.
                if (select.SelectedInfo == null) return;
                // Records whether someone was already sharing before the room starts this share.
                var isOtherSharing = IsAvailableScreenCapture;
                StartScreenCaptureAction?.Invoke(true, select.SelectedInfo);
                // Sharing counts only when nobody was sharing before and the room reports capture
                // afterwards; for example, before false and after true gives true, while before
                // true (another user sharing) leaves Scrshare false whatever the room does.
                Scrshare = !isOtherSharing && IsAvailableScreenCapture;
            }
            LiveDealStatus?.Invoke(this, LiveDealType.Scrshare);
        }

        /// <summary>
        /// 直播的课堂问答：主讲人发起（或查看进行中的），观众作答
        /// </summary>
        private void OpenQa(QaAnswerModel qa)
        {
            // With no QaModel, nothing opens.
            if (qa == null) return;
            // Presenters go through OpenQaByTeacherAsync without awaiting it, and its third
            // argument, !qa.IsPresenter, is always false on this branch; everyone else gets the
            // answer dialog for the same model.
            if (qa.IsPresenter)
                RalneNixHelper.OpenQaByTeacherAsync(qa.Soursetype, null, !qa.IsPresenter, qa.GroupId, qa.LiveId, CourseDesignCoureId, CourseDesignChapterId);
            else
                RalneNixHelper.ShowQaAnswerViewDialog(qa);
        }

        public LiveViewModel LiveViewModel { get; set; }
        /// <summary>
        /// A default close model is used until a view supplies one.
        /// </summary>
        public IViewCloseModel CloseModel { get; set; } = new DefaultCloseModel();

        /// <summary>操作通知（直播间与操作栏界面都听）</summary>
        public Action<LiveClassDealVModel, LiveDealType> LiveDealStatus { get; set; }
        public Action<bool, bool> ApplyViewDealAction { get; set; }
        public Action<bool, bool> ConvViewDealAction { get; set; }
        /// <summary>本人设备变更（摄像头、麦克风、辅流）</summary>
        public Action<bool?, bool?, bool?> UserDeviceStatusChangeAction { get; set; }
        /// <summary>开始（true，带分享源）或结束屏幕分享</summary>
        public Action<bool, ScreenCaptureInfo> StartScreenCaptureAction { get; set; }

        // 直播间加载后由 LiveViewModel 赋值
        private ICommand _stopLiveICommand, _expandAndCollapICommand, _mouseEnterICommand, _mouseLeaveICommand;
        /// <summary>
        /// These four commands go through Set, so the bound buttons pick them up when LiveViewModel
        /// assigns them after the bar is already shown.
        /// </summary>
        public ICommand StopLiveICommand { get => _stopLiveICommand; set => Set(ref _stopLiveICommand, value); }
        public ICommand ExpandAndCollapICommand { get => _expandAndCollapICommand; set => Set(ref _expandAndCollapICommand, value); }
        public ICommand MouseEnterICommand { get => _mouseEnterICommand; set => Set(ref _mouseEnterICommand, value); }
        public ICommand MouseLeaveICommand { get => _mouseLeaveICommand; set => Set(ref _mouseLeaveICommand, value); }
        public ICommand StartAskAndAnswerICommand { get; set; }
        public ICommand StartCameraShareICommand { get; set; }
        public ICommand StartMicShareICommand { get; set; }
        public ICommand StartScrShareICommand { get; set; }

        /// <summary>
        /// Every flag below raises property change through Set, except ClickExpand and
        /// isOpenCamDebug, which are plain auto-properties.
        /// </summary>
        private bool _scrshare, _micshare, _camerashare, _musicshare, _playmusic, _playsystem, _expandmain, _isHasQaMsg,
            _isPresenter, _ismainspeaker, _isSpokesman, _isAvailableScreenCapture, _cameraIsNull, _isShowTip;
        public bool Scrshare { get => _scrshare; set => Set(ref _scrshare, value); }
        public bool Micshare { get => _micshare; set => Set(ref _micshare, value); }
        public bool Camerashare { get => _camerashare; set => Set(ref _camerashare, value); }
        public bool Musicshare { get => _musicshare; set => Set(ref _musicshare, value); }
        public bool Playmusic { get => _playmusic; set => Set(ref _playmusic, value); }
        public bool Playsystem { get => _playsystem; set => Set(ref _playsystem, value); }
        public bool Expandmain { get => _expandmain; set => Set(ref _expandmain, value); }
        public bool ClickExpand { get; set; }
        public bool IsHasQaMsg { get => _isHasQaMsg; set => Set(ref _isHasQaMsg, value); }
        public bool IsPresenter { get => _isPresenter; set => Set(ref _isPresenter, value); }
        public bool Ismainspeaker { get => _ismainspeaker; set => Set(ref _ismainspeaker, value); }
        /// <summary>本人是发言人</summary>
        public bool IsSpokesman { get => _isSpokesman; set => Set(ref _isSpokesman, value); }
        /// <summary>有人在屏幕分享</summary>
        public bool IsAvailableScreenCapture { get => _isAvailableScreenCapture; set => Set(ref _isAvailableScreenCapture, value); }
        public bool CameraIsNull { get => _cameraIsNull; set => Set(ref _cameraIsNull, value); }
        public bool isOpenCamDebug { get; set; }

        private string _titlecambtn, _titlemicbtn, _titlescrbtn, _titleusername, _tipCamContent, _tipMicContent;
        public string Titlecambtn { get => _titlecambtn; set => Set(ref _titlecambtn, value); }
        public string Titlemicbtn { get => _titlemicbtn; set => Set(ref _titlemicbtn, value); }
        public string Titlescrbtn { get => _titlescrbtn; set => Set(ref _titlescrbtn, value); }
        public string Titleusername { get => _titleusername; set => Set(ref _titleusername, value); }
        public string TipCamContent { get => _tipCamContent; set => Set(ref _tipCamContent, value); }
        public string TipMicContent { get => _tipMicContent; set => Set(ref _tipMicContent, value); }
        public string CourseDesignCoureId { get; set; }
        public string CourseDesignChapterId { get; set; }

        private int _handupcount, _convtipcount;
        /// <summary>举手（申请发言）数</summary>
        public int Handupcount { get => _handupcount; set => Set(ref _handupcount, value); }
        /// <summary>未读消息数</summary>
        public int Convtipcount { get => _convtipcount; set => Set(ref _convtipcount, value); }

        public PlayMusicType Playmusictype { get; set; }
        public LiveType LiveType { get; set; }
        public LiveScrCtrlType Livescrctrltype { get; set; }

        /// <summary>显示中的提示</summary>
        public LiveTipType TipType { get; private set; }
        public bool IsShowTip { get => _isShowTip; set => Set(ref _isShowTip, value); }

        /// <summary>
        /// 打开/关闭本人摄像头、麦克风（null 不变）
        /// </summary>
        public void DealDevice(bool? isOpenCamera = null, bool? isOpenMicrophone = null)
        {
            // Only non-null arguments change flags, but the callback always fires and carries the
            // nulls, so the room can tell which device was meant; the third (auxiliary stream)
            // argument is always null here.
            if (isOpenCamera != null) Camerashare = isOpenCamera.Value;
            if (isOpenMicrophone != null) Micshare = isOpenMicrophone.Value;
            UserDeviceStatusChangeAction?.Invoke(isOpenCamera, isOpenMicrophone, null);
        }

        /// <summary>
        /// 提示显示 ms 毫秒（0 一直显示）
        /// </summary>
        public void InitTip(LiveTipType type, int ms = 0)
        {
            // The type is recorded before the timer starts, so the delayed check can see whether a
            // newer tip has replaced it.
            TipType = type;
            IsShowTip = true;
            // The tip is hidden only if the same type is still current; for example, InitTip(A,
            // 3000) followed a second later by InitTip(B) leaves B shown at the 3 s mark. A later
            // call with the same type does not cancel the earlier timer.
            if (ms > 0) Task.Delay(ms).ContinueWith(_ => { if (TipType == type) IsShowTip = false; });
        }

        public void InitUi(bool isSpokesman, bool isPresenter)
        {
            // The presenter flag is set first, then SetSpokesmanStatus, which may turn devices and
            // sharing off.
            IsPresenter = isPresenter;
            SetSpokesmanStatus(isSpokesman);
        }

        public void SetSpokesmanStatus(bool isSpokesman)
        {
            IsSpokesman = isSpokesman;
            if (!isSpokesman)
            {
                // The flags are cleared directly rather than through DealDevice, so
                // UserDeviceStatusChangeAction is not raised here.
                Camerashare = Micshare = false;
                // A running share is ended, which calls StartScreenCaptureAction(false, null) and
                // raises StopShareScreen.
                if (Scrshare) StopScrShareCommand();
            }
        }

        /// <summary>
        /// 设备有无变更：cameraIsNull 没有摄像头；hasMicrophone 有麦克风（null 不变）
        /// </summary>
        public void UpdateDeviceState(bool? cameraIsNull = null, bool? hasMicrophone = null)
        {
            // A null argument leaves CameraIsNull unchanged.
            if (cameraIsNull != null) CameraIsNull = cameraIsNull.Value;
            // Only a missing microphone (false) changes state, by switching Micshare off; true or
            // null keep it as it was. DeviceRefresh is raised in every case.
            if (hasMicrophone == false) Micshare = false;
            LiveDealStatus?.Invoke(this, LiveDealType.DeviceRefresh);
        }

        public void StopScrShareCommand()
        {
            // The flag is cleared before the room is told to stop, so listeners to either callback
            // already see Scrshare as false.
            Scrshare = false;
            StartScreenCaptureAction?.Invoke(false, null);
            LiveDealStatus?.Invoke(this, LiveDealType.StopShareScreen);
        }

        /// <summary>
        /// Hovering expands the bar, and MouseLeaveCommand collapses it.
        /// </summary>
        public void MouseEnterCommand() => Expandmain = true;

        public void MouseLeaveCommand() => Expandmain = false;
    }
}
