/*
 * Adds a typed payload, read from and written to the customContent key, to an IM system custom
 * message.
 */
using Common.IM.TIMEntity;
using Common.IM.TIMEntity.SysMsg;
using Newtonsoft.Json;

namespace RalneNix.Models
{
    /// <summary>
    /// 自定义IM消息格式
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public  class QaCustomMsgContent<T>: IMSysCustomMsg
    {
        [JsonProperty("customContent")]
        public T CustomContent { get; set; }
    }

}
