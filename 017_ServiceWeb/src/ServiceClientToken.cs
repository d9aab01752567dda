/*
 * Binds AbstractServiceBase to shared login state. The address comes from configuration and the
 * token from LoginInfo, and both are read on every use, so changes apply to the next request.
 */
using CourseDesign.IService;
using CourseDesign.Model;

namespace ServiceWeb
{
    public class ServiceClientToken : AbstractServiceBase
    {
        private readonly LoginInfo configInfo;
        private readonly IConfigService _configService;
        public ServiceClientToken(LoginInfo configInfo, IConfigService configService)
        {
            this.configInfo = configInfo;
            _configService = configService;
        }

        protected override string _address => _configService.GetConfig().ServiceUrl;
        
        public override string GetToken()
        {
            return configInfo.Param.Token;
        }
    }
}
