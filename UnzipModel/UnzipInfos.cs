/*
 * Messages passed between the updater and the unzip program. A UnzipSendInfo names an operation by
 * UnzipType and has one property for each kind of argument: a file move, a program or folder path,
 * or a config value change. UnZipReceiveInfo returns the same UnzipType together with a success
 * flag and error text.
 */
namespace UnzipModel
{
    /// <summary>
    /// 更新程序请求解压程序执行的操作
    /// </summary>
    public enum UnzipType
    {
        MoveFile,
        KillProgram,
        StartProgram,
        DeleteDir,
        ChangeVersion
    }

    /// <summary>
    /// 更新程序发送给解压程序的请求
    /// </summary>
    public class UnzipSendInfo
    {
        public UnzipType Type { get; set; }
        public FileMoveInfo FileMoveInfo { get; set; }
        public ProgramInfo ProgramInfo { get; set; }
        public ChangeVersionInfo ChangeVersionInfo { get; set; }
    }

    /// <summary>
    /// 解压程序的回复
    /// </summary>
    public class UnZipReceiveInfo
    {
        /// <summary>
        /// Carries the operation type back so the reply can be matched to the request it answers.
        /// </summary>
        public UnzipType Type { get; set; }
        public bool IsSuccess { get; set; }
        public string ErrorMsg { get; set; }
    }

    public class FileMoveInfo
    {
        public string SrcPath { get; set; }
        public string DstPath { get; set; }
    }

    /// <summary>
    /// 进程（或文件夹）路径
    /// </summary>
    public class ProgramInfo
    {
        public string FileName { get; set; }
    }

    /// <summary>
    /// 修改配置文件中的版本号
    /// </summary>
    public class ChangeVersionInfo
    {
        /// <summary>
        /// Section, Key and Value name the setting inside the file at ConfigPath and the new value
        /// it should get.
        /// </summary>
        public string ConfigPath { get; set; }
        public string Section { get; set; }
        public string Key { get; set; }
        public string Value { get; set; }
    }
}
