/*
 * Enumerations shared across the live client. Several declare alias names that reuse an earlier
 * member's value. The aliases compare equal and parse to the same value, while ToString on such a
 * value may return any of its names.
 */
using System.ComponentModel;

namespace MicroLecturerLive.Models.Enums
{
    /// <summary>
    /// 直播状态；各代名称（LIVING/Live/Doing、END/Ended、STOPPED/NotStart、Pause）是同一状态的别名
    /// </summary>
    public enum LiveStatusEnum
    {
        /// <summary>
        /// Values run from Wait (0) to PAUSE (7). The aliases add no values: LIVING, Live and Doing
        /// are all 1, and because C# names are case-sensitive, Pause and PAUSE are two names for 7.
        /// </summary>
        Wait, Start, End, AdminEnd, Finish, Review, Cancelled, PAUSE,
        LIVING = Start, Live = Start, END = End, Ended = End, STOPPED = Wait,
        Doing = Start, NotStart = Wait, Pause = PAUSE
    }

    /// <summary>
    /// 直播类型；各代名称是同一类型的别名（LIVE/RECORDE：录播当直播）
    /// </summary>
    public enum LiveType
    {
        /// <summary>
        /// The members run from Normal (0) to Relay (5), and every alias on the next lines maps
        /// onto one of these six values; for example, LIVE and RECORDE are both 4.
        /// </summary>
        Normal, Meeting, Course, Plan, RECORDE, Relay,
        直播教学 = Normal, LIVELESSON = Normal, TxVideoLive = Normal, Tencent = Normal,
        双师课堂 = Meeting, LIVEMEETING = Meeting,
        CourseDesign = Course, 自习室直播 = Plan, LIVE = RECORDE
    }

    public enum LiveWay { Video }

    public enum LiveDealType
    {
        Askanswer, Camera, Camerashare, ChangeScreenLayout, ConVertFullScreen, ControlDeviceList, ConvView, DeviceRefresh,
        EndAllChatRoomMessage, EndShareScreen, ExpandAndCollap, ExpandCollapState, HasQAMsg, InviteSpeak, ManPic, Microphone,
        Micshare, Musicshare, NoCamera, NoMic, OpenAllChatRoomMessage, RaiseView, RefreshRelay, ResetCtrlSimple, Scrshare,
        SpeakUp, StopShareMic, StopShareScreen, UpdateDeviceState
    }

    public enum LiveShowType
    {
        Big, Small, Expand, Collap, CenterScreen, RightScreen, VerticalScreen, LiveScreenVideo, LiveScreenScreen, LiveScreenPPT, LiveScreenImage
    }

    public enum LiveScrCtrlType { Normal, Simple }

    /// <summary>
    /// Messenger 打开窗口的标识
    /// </summary>
    public enum MessengerWindowEnums
    {
        ScreenCapture_Window, SettingDevice_Window, DebugDevice_Window, ScreenShare_Controller, Window_PopTipView, StartPushCamera_Window
    }

    /// <summary>
    /// 直播间 IM 消息动作
    /// </summary>
    public enum LiveActionType
    {
        InviteSpeak, CancelInviteSpeak, InviteSpeakTimeout, InviteSpeakResultAgree, InviteSpeakResultDisagree,
        ApplySpeak, CancelApplySpeak, ApplySpeakTimeout, AddSpeakUserError, AgreeSpeak, RefuseApplySpeak,
        StopSpeak, StopSpeakByPresenter, CloseCamera, CloseMicrophone, LiveStart, LiveStop, Pause
    }

    public enum SpeakEnum { ApplySpeak, Apply, Applying, Invited, TemporarySpeakForbidden }

    /// <summary>
    /// 用户列表项类型
    /// </summary>
    public enum UserItemType { Speaker, Normal, NotJoin, UserInfo = Normal }

    public enum LiveUserOnlineStatus { Online, Offline }

    public enum LiveJoinWay { LivePlay, NoJoin }

    /// <summary>
    /// LIVING, MainTime and ViewTime all equal 1.
    /// </summary>
    public enum LiveTimerType { BEFORELIVE, LIVING, MainTime = LIVING, ViewTime = LIVING }

    /// <summary>
    /// START and Goon are 0, PAUSE and Pause are 1, and STOP is 2.
    /// </summary>
    public enum LiveTimerDeal { START, PAUSE, STOP, Goon = START, Pause = PAUSE }

    /// <summary>
    /// JOIN equals Final (2) and NOTJOIN equals Sign (3).
    /// </summary>
    public enum LiveCountType { Total, Users, Final, Sign, JOIN = Final, NOTJOIN = Sign }

    public enum LiveTipType { Talk, MicStatus, CameraStatus }

    public enum PopTipType { Contoller, PresidentLive, FFMPGE }

    public enum PopTipDeal { None, Cancel, Close, Confirm, ShowExit, OtherExit }

    public enum PlayMusicType { winToBorad }
}

namespace MicroLecturerLive.Models
{
    /// <summary>
    /// 倒计时类型
    /// </summary>
    public enum CountDownType { 开始分享, 开启摄像头, 开始直播, STARTPUSHCAMERA = 开启摄像头 }

    public enum ConversationModelEnum { LocalVoiceIn, LocalVoiceOut, OtherVoiceOut, VoiceIn, UnVoiceIn, ScreenOpen, PPTWindow }
}
