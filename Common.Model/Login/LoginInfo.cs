/*
 * Extends the course-design LoginInfo with the raw JSON text returned by login.
 */
namespace Common.Model.Login
{
    /// <summary>
    /// 登录信息（与课程设计的登录信息同一个），附带登录返回的原文json
    /// </summary>
    public partial class LoginInfo : CourseDesign.Model.LoginInfo
    {
        public string LoginJson { get; set; }
    }
}
