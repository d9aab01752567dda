/*
 * Adds login state and IM identity to LoginInfo. IsLogin follows whether Param is set, while
 * GetIMId reads userInfo.imId from the stored raw JSON, not from Param.
 */
using Newtonsoft.Json.Linq;

namespace Common.Model.Login
{
    public partial class LoginInfo
    {
        /// <summary>
        /// 已登录（登录结果已读出）
        /// </summary>
        public bool IsLogin => Param != null;

        /// <summary>
        /// 登录返回的 userInfo.imId
        /// </summary>
        public string GetIMId()
        {
            // Parses on every call. A null or empty LoginJson or a missing token gives null, and
            // malformed JSON throws.
            return string.IsNullOrEmpty(LoginJson) ? null : (string)JObject.Parse(LoginJson).SelectToken("userInfo.imId");
        }

        /// <summary>
        /// 退出登录时调用（参数：是否提示），白板窗口注册
        /// </summary>
        public System.Action<bool> ExitLogined { get; set; }

        public string GetUserName()
        {
            return Param?.UserInfo?.Name;
        }
    }
}
