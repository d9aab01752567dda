/*
 * Fetches IM settings and user signatures from the product server through the injected
 * AbstractServiceBase, unwrapping the JSON response envelope.
 */
using Common.IM.IService;
using Common.IM.Model;
using Common.Model.JsonBase;
using Common.ServiceWeb;
using System.Collections;
using System.Threading.Tasks;

namespace Common.IM.Service
{
    /// <summary>产品服务端的 IM 接口：im/config（IM 配置）、im/user-sign（用户签名）；status 200 为成功</summary>
    public class DefaultIMService : IIMService
    {
        private readonly AbstractServiceBase _client;

        public DefaultIMService(AbstractServiceBase client)
        {
            _client = client;
        }

        /// <summary>IM 配置；失败为 null</summary>
        public async Task<IMConfigInfo> GetConfigInfo()
        {
            var res = await _client.Get<JsonResponseResultBase<IMConfigInfo>>("im/config");
            // Any other status gives null even if a Result came back, so callers must check for
            // null before reading SdkAppId or Sign.
            return (int)res.Status == 200 ? res.Result : null;
        }

        /// <summary>用户签名；失败为 null</summary>
        public async Task<string> GetUserSign(string imId)
        {
            // The signature is requested per IM account, with imId passed as the single parameter
            // of the same name.
            var res = await _client.Get<JsonResponseResultBase<string>>("im/user-sign", new Hashtable { { "imId", imId } });
            return (int)res.Status == 200 ? res.Result : null;
        }
    }
}
