/*
 * Records when a panel type joined and when it was first used; JsonProperty gives camelCase keys,
 * and FirstUsedTime stays null until the panel has been used.
 */
using SolreVia.Model;
using System;
using Newtonsoft.Json;

namespace SolreVia.Model
{
    public class PanelUsedInfo
    {
        /// <summary>
        /// 板类
        /// </summary>
        [JsonProperty("panelType")]
        public PanelType PanelType { get; set; }

        /// <summary>
        /// 板是否首次被使用的时间
        /// </summary>
        [JsonProperty("firstUsedTime")]
        public DateTime? FirstUsedTime { get; set; }

        /// <summary>
        /// 不论有没有被使用过，加入板的时间
        /// </summary>
        [JsonProperty("joinTime")]
        public DateTime JoinTime { get; set; }
    }
}
