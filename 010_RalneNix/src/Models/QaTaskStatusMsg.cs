/*
 * Carries a task id with its uncommitted and committed counts, both as strings; the JSON keys
 * unCommitCount and commitCount differ from the property names.
 */
using Newtonsoft.Json;

namespace RalneNix.Models
{
    public class QaTaskStatusMsg
    {
        /// <summary>
        /// 当前任务Id通过这个Id来判断当前人员是否已经作答完成;
        /// </summary>
        [JsonProperty("classQATaskId")]
        public string ClassQATaskId { get; set; }

        /// <summary>
        ///未提交人数
        /// </summary>
        [JsonProperty("unCommitCount")]
        public string NotSubmitedNum { get; set; }
        /// <summary>
        /// 提交人数
        /// </summary>
        [JsonProperty("commitCount")]
        public string AnsweredNum { get; set; }

    }
}
