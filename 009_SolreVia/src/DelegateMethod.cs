/*
 * Delegates for login success, which receives the result, and for authorization success.
 */
using Common.Model.Login;

namespace SolreVia
{
    public delegate void LoginSuccessHandel(LoginResultParam param);
    /// <summary>
    /// 授权成功委托
    /// </summary>
    public delegate void ApplySuccessHandel();
}
