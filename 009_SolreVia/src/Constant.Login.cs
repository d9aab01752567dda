/*
 * Keeps the organisation list. LoginParam resolves LoginInfo from the Autofac container on every
 * read and is null with no container or a non-LoginResultParam.
 */
using System.Collections.Generic;
using Autofac;
using Common.Model.Login;
using Common.ServiceLocator;

namespace SolreVia
{
    public static partial class Constant
    {
        /// <summary>
        /// 当前登录结果：登录写在容器的 LoginInfo.Param，注销时清空
        /// </summary>
        public static List<UserOrgInfo> ListUserOrg = new List<UserOrgInfo>();

        public static LoginResultParam LoginParam => AutofacLocator.Current?.Resolve<LoginInfo>().Param as LoginResultParam;
    }
}
