/*
 * Shared types for phone file upload: where the status window was opened from, the kind of file,
 * and the contract a receiving window implements. A target reports whether it is valid and whether
 * it accepts a file type. It also receives upload start and end and per-file start, progress and
 * completion.
 */
using System;
using System.Threading.Tasks;

namespace Common.Model.PluginsModel.MobileControl
{
    /// <summary>
    /// 从哪里打开的手机连接状态
    /// </summary>
    public enum MobileControlStatusFrom
    {
        Whiteboard,
        CourseTestWin,
        /// <summary>
        /// 测验/作业窗口（与 CourseTestWin 同一个：窗口以 CourseTestWin 打开，接收目标以此名判断）
        /// </summary>
        NewCourseTest = CourseTestWin,
        OCR
    }

    public enum FileUploadType
    {
        Image,
        Video
    }

    /// <summary>
    /// 接收手机上传文件的窗口（手机控制插件按顺序询问）
    /// </summary>
    public interface IUploadTarget
    {
        event Action<IUploadTarget> ReceiveClosed;

        /// <summary>
        /// isActive：窗口是当前窗口；appIsReady：能接收；hintMessage：不能接收时的提示；isReceiveError：窗口已打开
        /// </summary>
        ValueTask<(bool isActive, bool appIsReady, string hintMessage, bool isReceiveError)> GetIsValid(bool isActive, MobileControlStatusFrom from);

        object GetTargetKey();

        bool GetCanUpload(FileUploadType? uploadType, out string errorMessage);

        void AddFileStart(string filePath, FileUploadType fileType);

        void AddFileProgress(string filePath, int progress);

        void AddFileCompleted(string filePath, bool isSuccess, FileUploadType fileType);

        void StartUpload();

        void EndUpload();
    }
}
