// Stand-in for the Tencent IM SDK wrapper (Common.IM): a message, its elements, and the custom element's {dataType, dataBody} JSON.
using System.Collections.Generic;
using Common.IM.Enums;
using Common.IM.TIMEnum;
using Newtonsoft.Json;

namespace Common.IM.TIMEntity.Message
{
    public class Message
    {
        public string ConvId { get; set; }

        public TIMConvType ConvType { get; set; }

        public IList<Elem.Elem> Elems { get; set; } = new List<Elem.Elem>();

        /// <summary>
        /// 消息的唯一id（发送时分配）
        /// </summary>
        public ulong UniqueId { get; set; }
    }
}

namespace Common.IM.TIMEntity.Message.Elem
{
    public class Elem
    {
        public TIMElemType Type { get; set; }
    }

    public class CustomElem : Elem
    {
        public CustomElem()
        {
            Type = TIMElemType.Custom;
        }

        /// <summary>
        /// json：{dataType, dataBody}
        /// </summary>
        public string Data { get; set; }

        public void SetData(CustomDataType type, object body)
        {
            Data = JsonConvert.SerializeObject(new CustomDataInfo { Type = type, Body = JsonConvert.SerializeObject(body) });
        }

        public CustomDataInfo GetData()
        {
            try
            {
                return JsonConvert.DeserializeObject<CustomDataInfo>(Data);
            }
            catch (JsonException)
            {
                return null;
            }
        }
    }

    public class CustomDataInfo
    {
        [JsonProperty("dataType")]
        public CustomDataType Type { get; set; }

        /// <summary>
        /// 消息内容（json字符串）
        /// </summary>
        [JsonProperty("dataBody")]
        public string Body { get; set; }

        public T GetBody<T>()
        {
            return JsonConvert.DeserializeObject<T>(Body);
        }
    }
}

namespace Common.IM.TIMEntity.SysMsg
{
    /// <summary>
    /// 系统自定义消息：{bizIdentifier, command, customContent, commandType}
    /// </summary>
    public class IMSysCustomMsg
    {
        [JsonProperty("bizIdentifier")]
        public string BizIdentifier { get; set; }

        [JsonProperty("command")]
        public string Command { get; set; }

        [JsonProperty("customContent")]
        public string CustomContent { get; set; }

        [JsonProperty("commandType")]
        public ServerCommandType CommandType { get; set; }
    }
}
