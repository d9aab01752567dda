/*
 * Class record from the service: Id, Name and PersonNum, bound to the JSON keys id, name and
 * personNum, one entry per class a teacher can pick.
 */
using Newtonsoft.Json;

namespace RalneNix.Models
{
    /// <summary>
    /// 班级信息
    /// </summary>
    public class ClassInfo
    {
        /// <summary>
        /// 班级Id
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; }
        /// <summary>
        /// 名称
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("personNum")]
        public int PersonNum { get; set; }

    }
}
