using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;

namespace MicroLecturerLive.Models.LikeLiveUpload
{
    /// <summary>
    /// 与上传进程（LikeLiveFileUpload）之间的管道消息，字段与其一致
    /// </summary>
    public class LikeLiveTransferParam
    {
        [JsonProperty("key")]
        public string Key { get; set; }

        [JsonProperty("seq")]
        public long Seq { get; set; }

        [JsonProperty("paramType")]
        public LiveLiveTransferParamType ParamType { get; set; }

        [JsonProperty("options")]
        public string Options { get; set; }

        [JsonProperty("notifyStr")]
        public string NotifyStr { get; set; }

        [JsonProperty("filePath")]
        public string FilePath { get; set; }
    }

    /// <summary>
    /// 管道消息类型，数值与上传进程的一致
    /// </summary>
    public enum LiveLiveTransferParamType
    {
        GetLiveFileList,
        GetDoubleClassFileList,
        CancelUploadFile,
        ReUploadFile,
        UploadLikeLiveFile,
        NotifyStatus,
        UploadLiveFile,
        UploadDoubleClassFile,
        Exit,
    }

    /// <summary>
    /// 传输状态，json 里是上传进程的描述名
    /// </summary>
    public enum TransferStatus
    {
        [Description("success")]
        Success,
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

    /// <summary>
    /// 枚举按 Description 读写
    /// </summary>
    public class EnumDescriptionConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => objectType.IsEnum;

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteValue(value.GetType().GetField(value.ToString())?.GetCustomAttribute<DescriptionAttribute>()?.Description ?? value.ToString());
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var text = reader.Value?.ToString();
            var field = objectType.GetFields(BindingFlags.Public | BindingFlags.Static)
                .FirstOrDefault(f => f.GetCustomAttribute<DescriptionAttribute>()?.Description == text || f.Name == text);
            if (field == null)
                throw new JsonSerializationException($"{objectType.Name} 没有 {text}");
            return field.GetValue(null);
        }
    }

    public class UploadOption
    {
        [JsonProperty("business")]
        public object Business { get; set; }

        [JsonProperty("userIdentity")]
        public int UserIdentity { get; set; }

        [JsonProperty("status"), JsonConverter(typeof(EnumDescriptionConverter))]
        public TransferStatus Status { get; set; }

        [JsonProperty("progress")]
        public int Progress { get; set; }

        [JsonProperty("convertFilePath")]
        public string ConvertFilePath { get; set; }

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

    public class LiveVideoUploadInfo
    {
        public string LiveId { get; set; }
        public string ConvertFilePath { get; set; }
        public decimal Duration { get; set; }
        public long? FileSize { get; set; }
        public string UploadUserId { get; set; }
    }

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
