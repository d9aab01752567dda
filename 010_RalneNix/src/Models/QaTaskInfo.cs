using Newtonsoft.Json;
using System.Collections.Generic;
using RalneNix.Enums;

namespace RalneNix.Models
{
    /// <summary>
    /// 课堂提问信息
    /// </summary>
    public class QaTaskInfo
    {
        /// <summary>
        /// 课程Id
        /// </summary>
        [JsonProperty("courseId")]
        public string CourseId { get; set; }
        /// <summary>
        /// 班级Id
        /// </summary>
        [JsonProperty("classIds")]
        public List<string> ClassIds { get; set; }
        /// <summary>
        /// 章节Id
        /// </summary>
        [JsonProperty("chapterId")]
        public string ChapterId { get; set; }
        /// <summary>
        /// 组Id
        /// </summary>
        [JsonProperty("groupId")]
        public string GroupId { get; set; }
        /// <summary>
        /// 截至时间
        /// </summary>
        [JsonProperty("expiredTime")]
        public int? ExpiredTime { get; set; }
        /// <summary>
        /// 问题类型，单选，多选，判断
        /// </summary>
        [JsonProperty("questionType")] 
        public QuestionType QuestionType { get; set; }
        /// <summary>
        /// 选项
        /// </summary>
        [JsonProperty("answerOptions")] 
        public List<string> AnswerOptions { get; set; }

        /// <summary>
        /// 触发来源
        /// </summary>
        [JsonProperty("source")] 
        public QaSourceType Source { get; set; }
        /// <summary>
        /// 直播对象编号
        /// </summary>
        [JsonProperty("liveInfoId")]
        public string LiveInfoId { get; set; }

    }
}
