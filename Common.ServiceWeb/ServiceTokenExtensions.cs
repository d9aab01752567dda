/*
 * Sets or clears the token on the container's LoginInfo.Param; the service argument only provides
 * the extension target.
 */
using Autofac;
using Common.Model.Login;
using Common.ServiceLocator;

namespace Common.ServiceWeb
{
    /// <summary>
    /// 业务接口的令牌：存于容器的登录信息（DefaultServiceClient.GetToken 读取它），登录时写入，注销时清除
    /// </summary>
    public static class ServiceTokenExtensions
    {
        public static void InitToken(this AbstractServiceBase service, string id, string token)
        {
            // Requires AutofacLocator.Current to be set, since it resolves LoginInfo from it.
            var param = AutofacLocator.Current.Resolve<LoginInfo>().Param;
            // Before login Param is null, and the token is not stored anywhere.
            if (param != null)
                param.Token = token;
        }

        public static void ClearToken(this AbstractServiceBase service)
        {
            var param = AutofacLocator.Current.Resolve<LoginInfo>().Param;
            if (param != null)
                param.Token = null;
        }
    }
}
