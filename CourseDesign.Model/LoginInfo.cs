namespace CourseDesign.Model
{
    /// <summary>
    /// 主程序传入的登录信息
    /// </summary>
    public class LoginInfo
    {
        /// <summary>
        /// 当前业务键（如课程Id）
        /// </summary>
        public string Key { get; set; }

        public LoginResultParam Param { get; set; }

        /// <summary>
        /// 登录信息原文
        /// </summary>
        public object LoginObject { get; set; }

        public string GetId()
        {
            return Param?.UserInfo?.Id;
        }
    }

    /// <summary>
    /// 登录结果
    /// </summary>
    public class LoginResultParam
    {
        public string Token { get; set; }

        public UserInfo UserInfo { get; set; }
    }

    public class UserInfo
    {
        public string Id { get; set; }

        public string Name { get; set; }

        /// <summary>IM 帐号</summary>
        public string ImId { get; set; }

        /// <summary>头像地址</summary>
        public string ImagePath { get; set; }
    }
}
