/*
 * Chapter node as delivered by the service, nesting sub-chapters in Children to any depth. Id,
 * Name, ChapterId and IsExistsMain are read from the keys named in their attributes.
 */
using Newtonsoft.Json;

namespace RalneNix.Models
{
    /// <summary>
    /// 课程章节信息
    /// </summary>
    public class CourseChapterInfo
    {
        [JsonProperty("id")]
        public string Id { get; set; }
        /// <summary>
        /// 章节名称
        /// </summary>
        [JsonProperty("name")]

        public string Name { get; set; }

        /// <summary>
        /// 章节Id
        /// </summary>
        [JsonProperty("chapterId")]

        public string ChapterId { get; set; }

        /// <summary>
        /// 主讲
        /// </summary>
        [JsonProperty("isExistsMain")]

        public bool IsExistsMain { get; set; }

        /// <summary>
        /// 子节点
        /// </summary>
        [JsonProperty("children")]

        public CourseChapterInfo[] Children { get; set; }

        /// <summary>
        /// IsExpanded has no JsonProperty, so Json.NET maps it under the key IsExpanded.
        /// </summary>
        public bool IsExpanded { get; set; }

    }
}
