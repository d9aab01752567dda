/*
 * Plain data classes for IM: call results carrying an SDK error code, conversations, server-issued
 * IM settings, and the shape of a REST online-state query result.
 */
using Common.IM.TIMEnum;

namespace Common.IM.Model
{
    /// <summary>接口调用结果</summary>
    public partial class CommResultInfo
    {
        /// <summary>
        /// SUCC means success, and the implicit bool conversion tests exactly that.
        /// </summary>
        public TIMErrCode ErrCode { get; set; }
        public string ErrDesc { get; set; }
    }

    /// <summary>会话</summary>
    public class ConvInfo
    {
        public string Id { get; set; }
        public TIMConvType ConvType { get; set; }
    }

    /// <summary>IM配置（服务端下发）</summary>
    public class IMConfigInfo
    {
        public uint SdkAppId { get; set; }
        public string Sign { get; set; }
        public string Domain { get; set; }
    }

    /// <summary>REST 查询在线状态结果</summary>
    public class QueryStateResult
    {
        public int ErrorCode { get; set; }
        public string ErrorInfo { get; set; }
        public QueryStateItem[] QueryResult { get; set; }
    }

    public class QueryStateItem
    {
        /// <summary>
        /// Property names match the REST JSON field names, so deserialization maps them directly.
        /// </summary>
        public string To_Account { get; set; }
        public string Status { get; set; }
    }
}
