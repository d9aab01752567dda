/*
 * Envelope of an update-center reply: a nullable status code and a typed result.
 */
using Newtonsoft.Json;

namespace JaldeLia.Update.Model
{
    /// <summary>
    /// 更新中心的返回：status 0 成功，2 已经是最新版本
    /// </summary>
    public class ResponseBase<T>
    {
        /// <summary>
        /// Nullable, so a reply without a status reads as null rather than 0.
        /// </summary>
        [JsonProperty(PropertyName = "status")]
        public int? Status { get; set; }

        [JsonProperty(PropertyName = "result")]
        public T Result { get; set; }
    }
}
