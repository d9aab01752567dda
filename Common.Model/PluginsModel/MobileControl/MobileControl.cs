/*
 * Contract and data for the phone-control plug-in: the service interface the host calls, the
 * uploaded file description, the PPT commands, and the PPT status passed between host and plug-in.
 * Start takes the upload targets, a callback that runs a PPT command and returns the resulting
 * status, and an exit action. ReportPptStatus pushes changes made on the host side.
 */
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
        /// 显示插件的连接状态窗口（属于传入的窗口 statusView），并向手机端发起连接；窗口以object传入，插件在没有WPF的地方也能加载
        /// </summary>
        void ShowMobileControlConnectStatus(object statusView, MobileControlStatusFrom from);

        /// <summary>
        /// 已连接的手机变化时通知（当前已连接的手机平台名，没有时为空数组）
        /// </summary>
        event Action<string[]> PhoneLinkChanged;

        /// <summary>
        /// PPT状态变化时推送给手机端
        /// </summary>
        void ReportPptStatus(PptStatusChangeInfo info);
    }

    public class FileUploadInfo
    {
        public string FileName { get; set; }

        /// <summary>
        /// Nullable, so an absent size is told apart from a size of zero.
        /// </summary>
        public long? FileSize { get; set; }

        /// <summary>
        /// Null when the type is not given.
        /// </summary>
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

        /// <summary>
        /// As a struct, a default value reads as closed and not playing, on page 0 of 0.
        /// </summary>
        public int TotalPage { get; set; }

        public int CurPage { get; set; }
    }
}
