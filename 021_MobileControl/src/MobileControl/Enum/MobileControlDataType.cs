using System.ComponentModel;

namespace MobileControl.Enum
{
    /// <summary>
    /// 移动控制数据类型
    /// </summary>
    internal enum MobileControlDataType
    {
        /// <summary>
        /// 连接请求
        /// </summary>
        [Description("connection")]
        Connection,
        /// <summary>
        /// 断开连接
        /// </summary>
        [Description("closeConnection")]
        CloseConnection,
        /// <summary>
        /// 发送心跳包
        /// </summary>
        [Description("ping")]
        Ping,
        /// <summary>
        /// 接收心跳包
        /// </summary>
        [Description("pong")]
        Pong,
        /// <summary>
        /// PPT操作控制
        /// </summary>
        [Description("ppt")]
        PptControl,
        /// <summary>
        /// 退出
        /// </summary>
        [Description("exitPC")]
        ExitPc,
        /// <summary>
        /// 开始上传
        /// </summary>
        [Description("appStartUpload")]
        StartUpload,
        /// <summary>
        /// 取消上传
        /// </summary>
        [Description("cancelUpload")]
        CancelUpload,
        /// <summary>
        /// 上传完成
        /// </summary>
        [Description("endUpload")]
        EndUpload,
        /// <summary>
        /// 文件数据包
        /// </summary>
        [Description("appFile")]
        File,
    }
}
