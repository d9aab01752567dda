namespace SolreVia.Enum
{
    /// <summary>
    /// 上传任务状态
    /// </summary>
    public enum TaskType
    {
        #region 上传枚举
        /// <summary>
        /// 上传等待
        /// </summary>
        UploadWaiting,
        /// <summary>
        /// 上传中
        /// </summary>
        Uploading,
        /// <summary>
        /// 上传暂停
        /// </summary>
        UploadPouse,
        /// <summary>
        /// 上传完成
        /// </summary>
        UploadComplete,
        #endregion
        #region 下载枚举
        /// <summary>
        /// 下载等待
        /// </summary>
        DowndLoadWaiting,
        /// <summary>
        /// 下载中
        /// </summary>
        DowndLoading,
        /// <summary>
        /// 下载暂停
        /// </summary>
        DowndLoadPouse,
        /// <summary>
        /// 下载完成
        /// </summary>
        DowndLoadComplete,
        #endregion
        #region 失败枚举
        /// <summary>
        /// 文件不存在
        /// </summary>
        UploadFileNoExist,
        /// <summary>
        /// 云端文件最新
        /// </summary>
        UploadFileUpdate,
        /// <summary>
        /// 更改本地文件修改时间失败
        /// </summary>
        UploadTimeError,
        /// <summary>
        /// 初始化服务器错误
        /// </summary>
        UploadInitServerError,
        /// <summary>
        /// 上传文件分块错误
        /// </summary>
        UploadUploadPartError,
        /// <summary>
        /// 二进制组合错误
        /// </summary>
        UploadCompleteMultipartError,
        /// <summary>
        /// 文件超过5G
        /// </summary>
        UploadFileSizeError,
        /// <summary>
        /// 文件扩展名错误
        /// </summary>
        UploadFileExError,
        /// <summary>
        /// 网络未连接
        /// </summary>
        UploadNetError,
        /// <summary>
        /// 学校错误
        /// </summary>
        UploadNoUserError,
        /// <summary>
        /// 上传失败
        /// </summary>
        UploadUploadDataError,
        /// <summary>
        /// 文件打开失败
        /// </summary>
        UploadFileOpenError,
        /// <summary>
        /// 更改文件修改日期错误
        /// </summary>
        DownloadTimeError,
        /// <summary>
        /// 下载更改日期错误
        /// </summary>
        DownloadPartError,
        #endregion
        #region 其它
        /// <summary>
        /// 任务删除
        /// </summary>
        TaskDelete = 100,
        /// <summary>
        /// 正常
        /// </summary>
        Normal = 200
        #endregion
    }
}
