using Newtonsoft.Json;

namespace CourseDesign.Model.Transfer
{
    /// <summary>
    /// 文件的业务信息
    /// </summary>
    public class BusinessInfo
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("fileBusinessCode")]
        public string FileBusinessCode { get; set; }

        [JsonProperty("business")]
        public object Business { get; set; }

        [JsonProperty("userIdentity")]
        public int? UserIdentity { get; set; }

        public string GetId()
        {
            return Id;
        }
    }

    /// <summary>
    /// 传输的文件信息（接口 file 的请求与返回）
    /// </summary>
    public class TransferFileInfo : BusinessInfo
    {
        /// <summary> 远程地址 </summary>
        [JsonProperty("filePath")]
        public string FilePath { get; set; }

        [JsonProperty("fileName")]
        public string FileName { get; set; }

        [JsonProperty("fileSize")]
        public long? FileSize { get; set; }

        [JsonProperty("fileMD5")]
        public string FileMD5 { get; set; }

        [JsonProperty("ossObjectName")]
        public string OssObjectName { get; set; }

        [JsonProperty("convertFilePath")]
        public string ConvertFilePath { get; set; }

        [JsonProperty("coverImagePath")]
        public string CoverImagePath { get; set; }

        [JsonProperty("duration")]
        public decimal Duration { get; set; }
    }

    /// <summary>
    /// 通知页面的文件信息
    /// </summary>
    public class NotifyFileInfo : TransferFileInfo
    {
        [JsonProperty("type")]
        public TransferType Type { get; set; }

        [JsonProperty("status"), JsonConverter(typeof(Converter.EnumDescriptionConverter))]
        public TransferStatus Status { get; set; }

        [JsonProperty("createTimestamp")]
        public long CreateTimestamp { get; set; }

        [JsonProperty("progress")]
        public int Progress { get; set; }

        [JsonProperty("msg")]
        public string Msg { get; set; }
    }

    /// <summary>
    /// 页面上传文件的参数
    /// </summary>
    public class UploadFileInfo : TransferFileInfo
    {
        [JsonProperty("formatList")]
        public string[] FormatList { get; set; }

        [JsonProperty("maxSize")]
        public long MaxSize { get; set; }
    }
}
