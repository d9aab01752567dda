/*
 * Contracts for the two servers IM depends on. The product server supplies SDK configuration and
 * per-user signatures; the IM cloud REST API is called as an administrator.
 */
using Common.IM.Model;
using System.Threading.Tasks;

namespace Common.IM.IService
{
    /// <summary>产品服务端的 IM 接口：配置与用户签名</summary>
    public interface IIMService
    {
        Task<IMConfigInfo> GetConfigInfo();
        Task<string> GetUserSign(string imId);
    }

    /// <summary>IM 云 REST 接口（以管理员身份调用）</summary>
    public interface ITimRestAPI
    {
        /// <summary>
        /// Account sent with REST requests together with the admin signature given to Init.
        /// </summary>
        string AdminUserId { get; }
        void Init(string sdkAppId, string adminSign);
        /// <summary>查询帐号在线状态（每次最多 500 个）</summary>
        Task<QueryStateResult> Querystate(string[] accounts, int isNeedDetail);
    }
}
