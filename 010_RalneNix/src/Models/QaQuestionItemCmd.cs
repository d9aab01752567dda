/*
 * Models an IM command in two layers: the outer message carries dataBody as a JSON string, and
 * that body in turn carries customContent as a string describing one question.
 */
using Newtonsoft.Json;

namespace RalneNix.Models
{
    //IM信息
    public class QaQuestionItemCmd
    {
        /// <summary>
        /// 信息类型   json string;
        /// </summary>
        [JsonProperty("dataType")]
        public string dataType { get; set; }
        /// <summary>
        /// 信息内容
        /// </summary>
        [JsonProperty("dataBody")]
        public string dataBody { get; set; }

        /// <summary>
        /// 信息内容,解析dataBody的值
        /// </summary>
       public QaQuestionItemCmdBody dataBodyItem { get; set; }

    }

    public class QaQuestionItemCmdBody
    {
        /// <summary>
        /// 业务类型 IM
        /// </summary>
        [JsonProperty("bizIdentifier")]
        public string  bizIdentifier { get; set; }
        /// <summary>
        ///命令类型
        /// </summary>
        [JsonProperty("command")]
        public string command { get; set; }
        /// <summary>
        ///自定义信息  string。。
        /// </summary>
        [JsonProperty("customContent")]
        public string customContent { get; set; }

        /// <summary>
        /// Holds the parsed form of customContent; the type does no parsing itself, and without
        /// JsonProperty it maps under its own name.
        /// </summary>
        public QaQuestionItem customContentItem { get; set; }
    }

  
}
