/*
 * A concrete service client that takes its base address from configuration and its token from the
 * injected LoginInfo each time they are needed.
 */
using Common.Model.Login;
using CourseDesign.IService;

namespace Common.ServiceWeb
{
    /// <summary>
    /// 业务接口：地址取自程序配置的ServiceUrl，token取自登录信息
    /// </summary>
    public class DefaultServiceClient : AbstractServiceBase
    {
        private readonly IConfigService _configService;
        private readonly LoginInfo _loginInfo;

        public DefaultServiceClient(IConfigService configService, LoginInfo loginInfo)
        {
            _configService = configService;
            _loginInfo = loginInfo;
        }

        /// <summary>
        /// Re-read through GetConfig on every access rather than stored.
        /// </summary>
        protected override string _address => _configService.GetConfig().ServiceUrl;

        public override string GetToken()
        {
            // Null before login, when Param is null, or when no token has been set.
            return _loginInfo?.Param?.Token;
        }
    }
}
