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
            return string.IsNullOrEmpty(LoginJson) ? null : (string)JObject.Parse(LoginJson).SelectToken("userInfo.imId");
        }

        public string GetUserName()
        {
            return Param?.UserInfo?.Name;
        }
    }
}
