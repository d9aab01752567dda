/*
 * Holds the phone link state as JSON: whether a phone is connected and the name of who is
 * connected.
 */
using Newtonsoft.Json;

namespace SolreVia.Model
{
    public class PhoneLinkStatus
    {
        [JsonProperty("status")]
        /// <summary>
        /// 是否链接
        /// </summary>
        public bool status { get; set; }

        [JsonProperty("name")]
        /// <summary>
        ///当前链接人
        /// </summary>
        public string name { get; set; }
    }
}
