/*
 * Holds process-wide static client state: the data, image and avatar locations, the settings file
 * under the user folder, the H5 address, the run mode, the live and window flags, and a
 * thread-safe lookup from ID to named object. The same file declares the small models and enums
 * that go with this state, among them an observable unread-conversation item.
 */
using Autofac;
using Common.ServiceLocator;
using CourseDesign.IService;
using MicroLecturer.Model.Common.Enum;
using System.Collections.Concurrent;
using System.IO;

namespace MicroLecturer.Model
{
    /// <summary>
    /// 聊呗全局数据：目录、运行方式、窗口状态和按ID查找的名称（用户、课程群）
    /// </summary>
    public static class CommonDataHelper
    {
        /// <summary>
        /// Keyed by INameInfo.ID. The concurrent dictionary lets adds and lookups run on several
        /// threads without a lock.
        /// </summary>
        static readonly ConcurrentDictionary<string, INameInfo> nameTargets = new ConcurrentDictionary<string, INameInfo>();

        /// <summary>默认头像</summary>
        public static string UserHeaderDefaultUrl { get; set; } = "";

        /// <summary>用户数据目录</summary>
        public static string UserDataSaveDir { get; set; } = "";

        public static string ImageSaveDir { get; set; }

        /// <summary>用户设置文件（在用户数据目录下）</summary>
        public static string iniFile => Path.Combine(UserDataSaveDir, "setting.ini");

        static string h5Url;

        /// <summary>H5 地址；未设置时取程序配置（IConfigService）</summary>
        public static string H5Url
        {
            // A value that was set explicitly always wins, even an empty string. The config
            // service is asked only while the field is null, and any null along the chain (no
            // locator, no registered IConfigService, no config) ends in an empty string.
            get => h5Url ?? AutofacLocator.Current?.ResolveOptional<IConfigService>()?.GetConfig()?.H5Url ?? "";
            set => h5Url = value;
        }

        public static IMUseType IMUseType { get; set; }

        public static bool IsOpenLive { get; set; }

        public static bool MainViewIsMinOrHide { get; set; }

        public static INameInfo GetNameTarget(string id)
        {
            // A null id gives null rather than the exception the dictionary throws on a null key,
            // and an unknown id also gives null.
            return id != null && nameTargets.TryGetValue(id, out var target) ? target : null;
        }

        public static void AddNameTarget(INameInfo target)
        {
            // A null target or a null ID is ignored, and a repeated ID overwrites the earlier
            // entry.
            if (target?.ID != null) nameTargets[target.ID] = target;
        }
    }

    public interface INameInfo
    {
        string ID { get; }
        string Name { get; }
    }

    public interface IHeaderInfo
    {
        string Name { get; }
        string HeaderIconStr { get; set; }
    }

    /// <summary>输入框文字样式</summary>
    public class FontStyleInfo
    {
        public int FontSize { get; set; } = 14;
        public string Foreground { get; set; } = "#FF000000";
        public bool IsBold { get; set; }
        public bool IsItalic { get; set; }
        public bool IsUnderline { get; set; }
    }

    /// <summary>进入直播间参数</summary>
    public class OpenLiveViewParam
    {
        public string LiveId { get; set; }
        public string TrainId { get; set; }
    }
}

namespace MicroLecturer.Model.Enums
{
    /// <summary>应用模块</summary>
    public enum AppModel { None, MyMessage, MyFace, USER_OperationLog, SetApp, Live, Project, Teaching }

    public enum UserNetStatus { Online, Offline }
}

namespace MicroLecturer.Model.Common.Enum
{
    /// <summary>运行方式</summary>
    public enum IMUseType { Client, Web }
}

namespace MicroLecturer.Model.Notify
{
    /// <summary>托盘提示中的未读会话</summary>
    public class NotifyConvItemVo : GalaSoft.MvvmLight.ObservableObject
    {
        int unReadCount;
        string lastMessage;

        public string ConvId { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Set raises PropertyChanged only when the new value differs from the old one; ConvId and
        /// Name never notify.
        /// </summary>
        public int UnReadCount { get => unReadCount; set => Set(ref unReadCount, value); }
        public string LastMessage { get => lastMessage; set => Set(ref lastMessage, value); }
    }
}
