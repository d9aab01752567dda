/*
 * Sends IM cloud REST requests as the admin account. Init stores the app id and admin signature
 * that each request carries, so it must be called before Querystate.
 */
using Common.IM.IService;
using Common.IM.Model;
using ImSDK;
using Newtonsoft.Json;
using System.Configuration;
using System.Threading.Tasks;

namespace Common.IM.Service
{
    /// <summary>IM 云 REST 接口：请求发往 IM 云的 REST 服务（此处为 stubs/ImSDK 的 TIMRest）</summary>
    public class TimRestService : ITimRestAPI
    {
        /// <summary>
        /// Null until Init and sent unchanged with each request.
        /// </summary>
        string sdkAppId;
        string adminSign;

        /// <summary>管理员帐号，appSettings["IMAdminUserId"]，默认 administrator</summary>
        public string AdminUserId => ConfigurationManager.AppSettings["IMAdminUserId"] ?? "administrator";

        public void Init(string sdkAppId, string adminSign)
        {
            this.sdkAppId = sdkAppId;
            this.adminSign = adminSign;
        }

        public Task<QueryStateResult> Querystate(string[] accounts, int isNeedDetail)
        {
            // Anonymous-object names become the JSON field names. For example, accounts {"a","b"}
            // and 1 give {"To_Account":["a","b"],"IsNeedDetail":1}.
            var body = JsonConvert.SerializeObject(new { To_Account = accounts, IsNeedDetail = isNeedDetail });
            // The blocking request runs on a thread pool task, and AdminUserId is re-read from app
            // settings on each call.
            return Task.Run(() => JsonConvert.DeserializeObject<QueryStateResult>(TIMRest.Request("openim/querystate", body, sdkAppId, AdminUserId, adminSign)));
        }
    }
}
