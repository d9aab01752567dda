/*
 * Data contracts for a recorded video's upload: transfer states with their wire names, the upload
 * process's progress report, the business payload, the server request body, and a generic
 * code/data/msg reply wrapper.
 */
using System.ComponentModel;
using Newtonsoft.Json;

namespace MicroLecturerLive.Models.LikeLiveUpload
{
    // 管道消息本身（LikeLiveTransferParam、LiveLiveTransferParamType）与上传进程共用 CourseDesign.Model 里的一份

    /// <summary>
    /// 传输状态，json 里是上传进程的描述名
    /// </summary>
    public enum TransferStatus
    {
        [Description("success")]
        Success,
        /// <summary>
        /// For Fail ("error") and Progress ("uploading"), the Description text does not match the
        /// member name, so a lookup by name and a lookup by description give different results.
        /// </summary>
        [Description("error")]
        Fail,
        [Description("uploading")]
        Progress,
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

    public class UploadOption
    {
        [JsonProperty("business")]
        public object Business { get; set; }

        [JsonProperty("userIdentity")]
        public int UserIdentity { get; set; }

        /// <summary>
        /// Status is the only property given a custom converter; the others use their declared
        /// types directly.
        /// </summary>
        [JsonProperty("status"), JsonConverter(typeof(CourseDesign.Model.Converter.EnumDescriptionConverter))]
        public TransferStatus Status { get; set; }

        [JsonProperty("progress")]
        public int Progress { get; set; }

        [JsonProperty("convertFilePath")]
        public string ConvertFilePath { get; set; }

        /// <summary>
        /// Duration is decimal and FileSize is nullable; LiveVideoUploadInfo declares the same two
        /// types, so values copy across without conversion.
        /// </summary>
        [JsonProperty("duration")]
        public decimal Duration { get; set; }

        [JsonProperty("fileSize")]
        public long? FileSize { get; set; }
    }

    public class LiveBusinessParam
    {
        public string LiveId { get; set; }
        public string Subject { get; set; }
    }

    /// <summary>
    /// Request body for ILiveService.UploadLiveVideo. It has no JsonProperty attributes, so its
    /// JSON names come from the property names and the caller's serializer settings.
    /// </summary>
    public class LiveVideoUploadInfo
    {
        public string LiveId { get; set; }
        public string ConvertFilePath { get; set; }
        public decimal Duration { get; set; }
        public long? FileSize { get; set; }
        public string UploadUserId { get; set; }
    }

    /// <summary>
    /// Code, Data and Msg map to lower-case JSON names, and T is the payload type chosen by whoever
    /// reads the reply.
    /// </summary>
    public class CallbackInfo<T>
    {
        [JsonProperty("code")]
        public int Code { get; set; }

        [JsonProperty("data")]
        public T Data { get; set; }

        [JsonProperty("msg")]
        public string Msg { get; set; }
    }
}
