using Newtonsoft.Json;
using System.Runtime.Remoting.Contexts;

namespace RalneNix.Models
{
    /// <summary>
    /// 课堂提问返回结果
    /// </summary>
    public class QaTaskStatusInfo
    {
        /// <summary>
        /// 课堂提问Id
        /// </summary>
        [JsonProperty("taskId")]
        public string TaskId { get; set; }
        
        /// <summary>
        /// 剩余时间
        /// </summary>
        [JsonProperty("surplusTime")]
        public int SurplusTime { get; set; }

        /// <summary>
        /// 未提交人数
        /// </summary>
        [JsonProperty("notSubmittedNum")]
        public string NotSubmittedNum { get; set; }
        /// <summary>
        /// 已提交人数
        /// </summary>
        [JsonProperty("submittedNum")]
        public string SubmittedNum { get; set; }


    }

}
