using System;
using System.Threading.Tasks;

namespace Common.Model.PluginsModel.MobileControl
{
    /// <summary>
    /// 手机控制插件（MEF导出）：启动后经IM群与手机端通信
    /// </summary>
    public interface IMobileControlService
    {
        /// <summary>
        /// 开始接收手机端消息；uploadTargets按顺序接收手机上传的文件，pptControl执行PPT命令并返回状态，exitPc退出授课端
        /// </summary>
        void Start(Lazy<IUploadTarget>[] uploadTargets, Func<PptControlCmd, PptStatusChangeInfo> pptControl, Action exitPc);

        void Stop();

        /// <summary>
        /// 显示连接状态的窗口（Window），并向手机端发起连接；窗口以object传入，插件在没有WPF的地方也能加载
        /// </summary>
        void ShowMobileControlConnectStatus(object statusView, MobileControlStatusFrom from);

        /// <summary>
        /// PPT状态变化时推送给手机端
        /// </summary>
        void ReportPptStatus(PptStatusChangeInfo info);
    }

    /// <summary>
    /// 手机上传文件的接收窗口
    /// </summary>
    public interface IUploadTarget
    {
        event Action<IUploadTarget> ReceiveClosed;

        ValueTask<(bool isActive, bool appIsReady, string hintMessage, bool isReceiveError)> GetIsValid(bool isActive, MobileControlStatusFrom from);

        object GetTargetKey();

        bool GetCanUpload(FileUploadType? uploadType, out string errorMessage);

        void AddFileStart(string filePath, FileUploadType fileType);

        void AddFileProgress(string filePath, int progress);

        void AddFileCompleted(string filePath, bool isSuccess, FileUploadType fileType);

        void StartUpload();

        void EndUpload();
    }

    /// <summary>
    /// 打开连接状态窗口的位置
    /// </summary>
    public enum MobileControlStatusFrom
    {
        Whiteboard,
        NewCourseTest,
        CourseTestWin,
        OCR
    }

    public enum FileUploadType
    {
        Image,
        Video
    }

    public class FileUploadInfo
    {
        public string FileName { get; set; }

        public long? FileSize { get; set; }

        public FileUploadType? FileType { get; set; }

        public string FileUrl { get; set; }
    }

    public enum PptControlCmd
    {
        Play,
        Stop,
        Pre,
        Next,
        EnterPpt,
        ExitPpt
    }

    public class PptCmdInfo
    {
        public PptControlCmd Cmd { get; set; }
    }

    /// <summary>
    /// PPT状态
    /// </summary>
    public struct PptStatusChangeInfo
    {
        public bool IsPlay { get; set; }

        public bool IsOpen { get; set; }

        public int TotalPage { get; set; }

        public int CurPage { get; set; }
    }
}
