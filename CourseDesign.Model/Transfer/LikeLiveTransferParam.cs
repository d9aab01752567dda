/*
 * Message exchanged in both directions over the pipe, serialized as JSON under the camel-case
 * names set by the JsonProperty attributes. Options and NotifyStr are themselves JSON strings
 * nested inside the message.
 */
using Newtonsoft.Json;

namespace LikeLiveFileUpload.Model;

public class LikeLiveTransferParam
{
    /// <summary>
    /// 参数标识（指令标识）
    /// </summary>
    [JsonProperty("key")]
    public string Key { get; set; }
    /// <summary>
    /// 序列化（指令标识）
    /// </summary>
    [JsonProperty("seq")]
    public long Seq { get; set; }
    /// <summary>
    /// 参数类型
    /// </summary>
    [JsonProperty("paramType")]
    public LiveLiveTransferParamType ParamType { get; set; }

    /// <summary>
    /// 操作所需要的参数，比如获取文件列表
    /// </summary>
    [JsonProperty("options")]
    public string Options { get; set; }

    /// <summary>
    /// 通知消息参数（文件上传完成后传输的参数，比如：转码状态通知）
    /// </summary>
    [JsonProperty("notifyStr")]
    public string NotifyStr { get; set; }

    /// <summary>
    /// 文件路径
    /// </summary>
    [JsonProperty("filePath")]
    public string FilePath { get; set; }
}

/// <summary>
/// Members take values from 0 in declaration order, from GetLiveFileList 0 to Exit 8. Unless the
/// serializer writes names, reordering or inserting members changes the numbers exchanged with the
/// other process.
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
