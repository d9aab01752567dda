using Newtonsoft.Json;

namespace RalneNix.Models
{
    /// <summary>
    /// 课程信息
    /// </summary>
    public class CourseInfo
    {
        /// <summary>
        /// 课程Id
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; }
        /// <summary>
        /// 名称
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }
        /// <summary>
        /// 名称
        /// </summary>
        [JsonProperty("otherName")]
        public string OtherName { get; set; }
        /// <summary>
        /// 父Id
        /// </summary>
        [JsonProperty("parentId")]
        public string ParentId { get; set; }

        /// <summary>
        /// 子节点
        /// </summary>
        [JsonProperty("children")]
        public CourseInfo[] children { get; set; }
    }
}
