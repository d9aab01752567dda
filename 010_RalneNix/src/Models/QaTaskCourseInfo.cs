using Newtonsoft.Json;
using System.Collections.Generic;

namespace RalneNix.Models
{
    /// <summary>
    /// 课堂提问同步开始的课程信息
    /// </summary>
    public class QaTaskCourseInfo
    {
        /// <summary>
        /// 课堂提问Id
        /// </summary>
        [JsonProperty("classQATaskId")]
        public string ClassQATaskId { get; set; }
        /// <summary>
        /// 课程Id
        /// </summary>
        [JsonProperty("courseId")]
        public string CourseId { get; set; }
        /// <summary>
        /// 章节Id
        /// </summary>
        [JsonProperty("chapterId")]
        public string ChapterId { get; set; }
        /// <summary>
        /// 班级Id
        /// </summary>
        [JsonProperty("classIds")]
        public List<string> ClassIds { get; set; }
    }
}
