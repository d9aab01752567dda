using System.Collections.Generic;

namespace CourseDesign.Model.Transfer
{
    /// <summary>
    /// 传输记录（保存在本地，用于断点续传）
    /// </summary>
    public class TransferRecordInfo
    {
        /// <summary> 本地文件路径 </summary>
        public string FilePath { get; set; }

        public string Key { get; set; }

        public TransferFileInfo FileInfo { get; set; }

        public TransferType Type { get; set; }

        public TransferSource Source { get; set; }

        public long CreateTimestamp { get; set; }

        /// <summary> 已上传完成的文件 </summary>
        public List<OssUploadFileInfo> Uploads { get; set; }

        /// <summary> 需要上传的文件 </summary>
        public List<OssUploadFileInfo> OssUploadFileInfos { get; set; }

        public string GetId()
        {
            return FileInfo?.GetId();
        }

        public TransferSource GetTransferSource()
        {
            return Source;
        }
    }

    /// <summary>
    /// 一次传输的状态与结果
    /// </summary>
    public class TransferResultInfo
    {
        public TransferRecordInfo RecordInfo { get; set; }

        public TransferResult? Result { get; set; }

        public bool IsCancel { get; set; }

        public bool IsStop { get; set; }

        public long TransferSize { get; set; }

        public long TotalSize { get; set; }

        public NotifyFileInfo NotifyFileInfo { get; set; }

        public string GetId()
        {
            return RecordInfo?.GetId();
        }
    }

    /// <summary>
    /// 上传到OSS的一个文件
    /// </summary>
    public class OssUploadFileInfo
    {
        public string Id { get; set; }

        public string FilePath { get; set; }

        public string OssFileName { get; set; }

        public string OssObjectName { get; set; }

        public string OssFilePath { get; set; }

        /// <summary> 分片上传的Id </summary>
        public string UploadId { get; set; }

        public OssFileType OssFileType { get; set; }

        public OssUploadWay OssUploadWay { get; set; }

        public long FileSize { get; set; }

        public bool IsUpload { get; set; }

        public override bool Equals(object obj)
        {
            return obj is OssUploadFileInfo info && info.Id == Id;
        }

        public override int GetHashCode()
        {
            return Id?.GetHashCode() ?? 0;
        }
    }

    /// <summary>
    /// OSS配置（接口 file/config 解密后的内容）
    /// </summary>
    public class OssConfigInfo
    {
        public string AccessKeyId { get; set; }

        public string AccessKeySecret { get; set; }

        public string BucketName { get; set; }

        public string Endpoint { get; set; }

        public string InputBucketName { get; set; }

        public string OutputBucketName { get; set; }
    }

    /// <summary>
    /// 传输通知参数
    /// </summary>
    public class NotifyArgs
    {
        public NotifyFileInfo FileInfo { get; set; }

        public TransferSource Source { get; set; }

        public string Key { get; set; }

        public bool IsTrue { get; set; }
    }

    /// <summary>
    /// 回调页面（或调用进程）的信息
    /// </summary>
    public class CallbackInfo<T>
    {
        [Newtonsoft.Json.JsonProperty("code")]
        public SendCode Code { get; set; }

        [Newtonsoft.Json.JsonProperty("data")]
        public T Data { get; set; }

        [Newtonsoft.Json.JsonProperty("msg")]
        public string Msg { get; set; }
    }
}
