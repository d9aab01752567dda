/*
 * Update description returned by the server and deserialized with Newtonsoft.Json. Each property
 * is mapped to the camel-case JSON name given in its attribute.
 */
using System;
using Newtonsoft.Json;

namespace JaldeLia.Update.Model
{
    /// <summary>
    /// Nullable members stay null when the server omits a field. ConfigService compares
    /// AttachmentId and NewesProVersionCode against the saved download record.
    /// </summary>
    public class UpdateFileInfo
    {
        /// <summary>
        /// 附件id
        /// </summary>
        [JsonProperty(PropertyName = "attachmentId")]
        public string AttachmentId { get; set; }

        /// <summary>
        /// 变动内容
        /// </summary>
        [JsonProperty(PropertyName = "changeNote")]
        public string ChangeNote { get; set; }

        /// <summary>
        /// 下载过后的版本号
        /// </summary>
        [JsonProperty(PropertyName = "newesProVersionCode")]
        public string NewesProVersionCode { get; set; }

        /// <summary>
        /// 文件大小
        /// </summary>
        [JsonProperty(PropertyName = "fileSize")]
        public long? FileSize { get; set; }

        /// <summary>
        /// 是否强制更新1是 2否
        /// </summary>
        [JsonProperty(PropertyName = "isMustUpdate")]
        public int? IsMustUpdate { get; set; }

        /// <summary>
        /// 发布时间
        /// </summary>
        [JsonProperty(PropertyName = "publishTime")]
        public DateTime? PublishTime { get; set; }
    }
}
