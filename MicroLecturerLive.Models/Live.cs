/*
 * Data shapes for a live session: the session record, participants, speaker seats and group
 * settings, custom room messages, status-change notices, and video stream metadata. They are plain
 * property bags, except LiveUserInfo, which defines equality by IM id so that collections treat
 * one account as one user.
 */
using ManageLiteAV;
using System;
using System.Collections.Generic;
using MicroLecturerLive.Models.Enums;

namespace MicroLecturerLive.Models.Live
{
    /// <summary>
    /// 直播信息（服务端 json）
    /// </summary>
    public class LiveInfo
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string GroupId { get; set; }
        /// <summary>
        /// Nullable, so a missing room number stays null instead of becoming 0.
        /// </summary>
        public int? RoomNumber { get; set; }
        public string TeacherUserId { get; set; }
        public string TeacherUserName { get; set; }
        public LiveUserInfo TeacherInfo { get; set; }
        /// <summary>
        /// StartTime always holds a value (DateTime.MinValue when unset), while RealStartTime and
        /// RealEndTime can be null.
        /// </summary>
        public DateTime StartTime { get; set; }
        public DateTime? RealStartTime { get; set; }
        public DateTime? RealEndTime { get; set; }
        /// <summary>预计时长（秒）</summary>
        public long Duration { get; set; }
        public long? VideoDuration { get; set; }
        public string VideoUrl { get; set; }
        public LiveStatusEnum LiveStatus { get; set; }
        public LiveType LiveType { get; set; }
        public LiveWay? LiveWay { get; set; }
        public bool? IsAudit { get; set; }
        /// <summary>未开始的直播已被删除</summary>
        public bool? IsDelete { get; set; }
        /// <summary>3：课程</summary>
        public int LiveSource { get; set; }
        public string CourseId { get; set; }
        public string LastNodeId { get; set; }
    }

    public class LiveUserInfo
    {
        public string ImId { get; set; }
        public string UserName { get; set; }
        public string ImagePath { get; set; }
        public string WorkAddress { get; set; }
        public LiveUserOnlineStatus? OnlineStatus { get; set; }
        public LiveJoinWay? JoinWay { get; set; }

        /// <summary>
        /// Returns ImId unchanged.
        /// </summary>
        public string GetIMId() => ImId;

        /// <summary>
        /// Users are equal when their ImId strings match ordinally, whatever their other fields,
        /// and two users with null ImId are also equal. Contains, Distinct and HashSet therefore
        /// collapse entries for the same account.
        /// </summary>
        public override bool Equals(object obj) => obj is LiveUserInfo info && info.ImId == ImId;

        /// <summary>
        /// Consistent with Equals: a null ImId hashes to 0, and equal ImIds give equal hashes.
        /// </summary>
        public override int GetHashCode() => ImId?.GetHashCode() ?? 0;
    }

    /// <summary>
    /// 发言席（群自定义字段 TRTCMain/TRTCTwo/TRTCThree）
    /// </summary>
    public class SpeakInfo
    {
        public string CustomKey { get; set; }
        public string Id { get; set; }
        public bool IsOpenCamera { get; set; }
        public bool IsOpenMicrophone { get; set; }
        public bool IsPresenter { get; set; }
    }

    public class LiveGroupCustomInfo
    {
        public Dictionary<string, SpeakInfo> SpeakDict { get; set; }
        public bool IsAllowApplySpeak { get; set; }
        public bool IsAllowSendMessage { get; set; }
    }

    /// <summary>
    /// 直播间自定义消息（CustomDataType.LiveData）
    /// </summary>
    public class LiveDataInfo
    {
        /// <summary>
        /// Action takes values from LiveActionType; FromId and ToId are free strings that nothing
        /// here checks.
        /// </summary>
        public LiveActionType Action { get; set; }
        public string FromId { get; set; }
        public string ToId { get; set; }
        public string Message { get; set; }
    }

    public class JoinUserInfo
    {
        public string LiveId { get; set; }
        public bool IsLive { get; set; }
    }

    /// <summary>
    /// 直播状态变化的系统消息内容
    /// </summary>
    public class LiveStatusMsg
    {
        public string LiveId { get; set; }
        /// <summary>
        /// These lower-case property names serialize as written; the units of realStartTime and
        /// realDuration are not fixed here.
        /// </summary>
        public LiveStatusEnum liveStatus { get; set; }
        public long? realStartTime { get; set; }
        public long? realDuration { get; set; }
    }

    public class UserVideoMetaModel
    {
        public string userId { get; set; }
        /// <summary>
        /// Uses the SDK's stream-type enum from ManageLiteAV, so this model depends on that
        /// assembly.
        /// </summary>
        public TRTCVideoStreamType streamType { get; set; }
        public int width { get; set; }
        public int height { get; set; }
        public bool IsOpenCamera { get; set; }
        public bool Audio { get; set; }
    }

    public class ApplyTimeoutInfo
    {
        /// <summary>秒，0 不限时</summary>
        public int Time { get; set; }
        public string Desc { get; set; }
    }
}
