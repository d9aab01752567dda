using System.ComponentModel;

namespace CourseDesign.Model.Transfer
{
    public enum TransferType
    {
        Upload,
        Download,
    }

    /// <summary>
    /// 传输来源
    /// </summary>
    public enum TransferSource
    {
        Teacher,
        Delete,
        LikeLiveRecord,
        DoubleClassRecord,
        LikeLiveVideoRecord,
    }

    /// <summary>
    /// 通知的传输状态，以描述传给页面
    /// </summary>
    public enum TransferStatus
    {
        [Description("success")]
        Success,
        [Description("error")]
        Error,
        [Description("uploading")]
        Uploading,
        [Description("waiting")]
        Waiting,
        [Description("waitResource")]
        WaitResource,
        [Description("convertFailed")]
        ConvertFailed,
        [Description("waitToSend")]
        WaitToSend,
        [Description("transfer")]
        Transfer,
    }

    /// <summary>
    /// 传输结果
    /// </summary>
    public enum TransferResult
    {
        Success,
        Error,
        Info,
        Progress,
        FileNotFound,
        Cancel,
        Stop,
    }

    /// <summary>
    /// OSS文件的用途：原文件进输入桶，转换出的文件进输出桶
    /// </summary>
    public enum OssFileType
    {
        Resource,
        M3u8,
        M3u8Ts,
        CoverImg,
        AudioCover,
    }

    public enum OssUploadWay
    {
        Single,
        Part,
    }

    public enum SendCode
    {
        Success,
        Fail,
        Error,
        FileTooBig,
        NotMp4File,
    }
}
