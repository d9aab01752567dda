/*
 * Null-tolerant readers on the base LoginInfo: a missing Param or UserInfo gives null. On
 * Common.Model.Login.LoginInfo the same-named instance methods take precedence.
 */
namespace Common.Model.Login
{
    /// <summary>登录信息中的 IM 帐号与用户名</summary>
    public static class LoginInfoExtensions
    {
        public static string GetIMId(this CourseDesign.Model.LoginInfo loginInfo)
        {
            return loginInfo?.Param?.UserInfo?.ImId;
        }

        public static string GetUserName(this CourseDesign.Model.LoginInfo loginInfo)
        {
            return loginInfo?.Param?.UserInfo?.Name;
        }
    }
}
