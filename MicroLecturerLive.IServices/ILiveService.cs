/*
 * Declares the live-session operations the client calls on the server, a request body for study
 * records, and an extension that locates bundled ffmpeg binaries by process bitness. The interface
 * only fixes the shapes: a LiveInfo, a user list or a nullable platform for queries, and a bool
 * for commands, audit and uploads. What a failed call returns is left to the implementation.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Common.IM.Enums;
using MicroLecturerLive.Models.Live;
using MicroLecturerLive.Models.LikeLiveUpload;

namespace MicroLecturerLive.IServices
{
    /// <summary>
    /// 直播业务接口
    /// </summary>
    public interface ILiveService
    {
        Task<LiveInfo> GetLiveInfo(string liveId);

        Task<bool> StartLive(string liveId);

        Task<bool> StopLive(string liveId);

        /// <summary>
        /// 直播的参与人员；imId不为空时只取这个人
        /// </summary>
        Task<List<LiveUserInfo>> GetLiveUserList(string liveId, string imId = null);

        /// <summary>
        /// 用户在直播群里登录的终端
        /// </summary>
        Task<PlatformType?> GetUserPlatformType(string groupId, string imId);

        /// <summary>
        /// 是否有待审核的报名
        /// </summary>
        Task<bool> GetIsAudit(string liveId);

        Task<bool> UpdateStudyRecord(StudentStudyRecord record);

        Task<bool> UploadLiveVideo(LiveVideoUploadInfo info);
    }

    /// <summary>
    /// 学习记录（播放、暂停、拖动、结束）
    /// </summary>
    public class StudentStudyRecord
    {
        public int Type { get; set; }
        public string DataId { get; set; }
        public string LastLevelId { get; set; }
        public int StartTime { get; set; }
        public int EndTime { get; set; }
        public string Operate { get; set; }
        public bool First { get; set; }
        public string Source { get; set; }
    }

    public static partial class ConfigServiceExtensions
    {
        /// <summary>
        /// ffmpeg 目录（配置的 ffmpegDir 下按进程位数的 x64、x86）
        /// </summary>
        public static string GetFFmpegDir(this IConfigService configService)
        {
            // FfmpegDir is relative to the base directory: "ffmpeg" in a 64-bit process gives
            // <base>\ffmpeg\x64. A rooted value replaces the base, because Path.Combine restarts
            // at a rooted segment. Empty or missing config returns null, which
            // ConfigService.GetFFmpegPath treats as not configured.
            var dir = configService.GetConfig().FfmpegDir;
            if (string.IsNullOrEmpty(dir))
                return null;
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, dir, Environment.Is64BitProcess ? "x64" : "x86");
        }
    }
}
