using Newtonsoft.Json;

namespace RalneNix.Models
{
    /// <summary>
    /// 查看提交结果的用户
    /// </summary>
    public class QaUserInfo
    {
        /// <summary>
        /// 作答人姓名
        /// </summary>
        [JsonProperty("joinerName")]
        public string JoinerName { get; set; }
        /// <summary>
        /// 课堂提问情况
        /// </summary>
        [JsonProperty("isRight")]
        public string IsRight { get; set; }
    }
}
