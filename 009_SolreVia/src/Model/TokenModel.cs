/*
 * Shapes the token request and reply. TokenParam carries accessKeyId, timeStamp and the two
 * signatures described in its comments. TokenJsonResult returns the outcome, where code 1000 means
 * success and result then holds the token string.
 */
using System;

namespace SolreVia.Model
{
    public class TokenParam
    {
        /// <summary>
        /// 班牌ID
        /// </summary>
        public String accessKeyId { get; set; }
        /// <summary>
        /// 当前时间戳加（accessKeyId,signature,timestamp）算法MD5      
        /// </summary>
        public String bizSign { get; set; }
        /// <summary>
        /// 时间戳
        /// </summary>
        public long timeStamp { get; set; }
        /// <summary>
        /// 当前时间戳加accessKeyId的算法     
        /// </summary>
        public String signature { get; set; }
    }


    public class TokenJsonResult
    {
        /// <summary>
        /// 返回的信息 1001 未找到班牌 1000 获取Token成功
        /// </summary>
        public int code { get; set; }

        /// <summary>
        /// 返回的信息
        /// </summary>
        public String msg { get; set; }
        /// <summary>
        /// 返回的信息
        /// </summary>
        public String result { get; set; }

        /// <summary>
        /// 返回的提示信息
        /// </summary>
        public bool ok { get; set; }
    }
}
