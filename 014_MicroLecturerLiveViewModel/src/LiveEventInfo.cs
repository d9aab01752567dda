/*
 * Carries data for live-room events. String key constants name the requests: inviting or
 * cancelling a speaker, opening speaker management, getting the window, opening joined users and
 * opening the live-video upload view. Settable properties hold the view models, data and callbacks
 * (Action<bool?> and Action<Window>) that a sender can attach to such a request. It extends
 * CustomEventInfo.
 */
using MicroLecturerLive.Models.Live;
using Common.Mvvm.Model;
using System;
using System.Windows;

namespace MicroLecturerLive.ViewModel
{
    /// <summary>
    /// Members are plain auto-properties and constants with no validation, so any property may be
    /// left null.
    /// </summary>
    public class LiveEventInfo : CustomEventInfo
    {
        public LiveDataInfo LiveDataInfo { get; set; }

        /// <summary>
        /// 直播发言管理邀请发言
        /// </summary>
        public const string InviteSpeakKey = "InviteSpeak";

        /// <summary>
        /// 直播发言管理取消邀请发言
        /// </summary>
        public const string CancelInviteSpeakKey = "CancelInviteSpeak";

        /// <summary>
        /// 直播发言管理邀请发言完成回调
        /// </summary>
        public Action<bool?> InviteSpeakCompleted { get; set; }

        /// <summary>
        /// 直播打开发言人管理
        /// </summary>
        public const string OpenSpeakManageKey = "OpenSpeakManage";

        /// <summary>
        /// 直播获取窗口
        /// </summary>
        public const string GetWindowKey = "GetWindow";

        /// <summary>
        /// 直播获取窗口
        /// </summary>
        public Action<Window> GetWindow { get; set; }

        /// <summary>
        /// 加入会议人员
        /// </summary>
        public const string OpenJoinUserKey = "OpenJoinUser";

        /// <summary>
        /// 发言人管理界面
        /// </summary>
        public SpeakManageViewModel SpeakManageViewModel { get; set; }

        public JoinUserInfo JoinUserInfo { get; set; }

        public string LiveId { get; set; }

        /// <summary>
        /// 打开上传直播视频界面
        /// </summary>
        public const string OpenUploadLiveVideoKey = "OpenUploadLiveVideo";

        public UploadLiveVideoViewModel UploadLiveVideoModel { get; set; }
    }
}
