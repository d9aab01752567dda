using Newtonsoft.Json;

namespace CourseDesign.Model
{
    /// <summary>
    /// 课程目录（导出、导入）
    /// </summary>
    public class CatalogTreeInfo
    {
        [JsonProperty("fileName")]
        public string FileName { get; set; }

        [JsonProperty("content")]
        public string Content { get; set; }

        /// <summary> 导出的zip路径 </summary>
        [JsonIgnore]
        public string ZipFileName { get; set; }
    }
}
