/*
 * The whiteboard login result model. LoginToken gives the course-design result type a new name,
 * LoginResultParam adds the organizations, and UserInfo and UserOrgInfo add profile fields and
 * identity lists. LoginResultParam's UserInfo hides the base property with a typed view over the
 * same stored value.
 */
using System.Collections.Generic;

namespace Common.Model.Login
{
    /// <summary>
    /// 登录令牌（登录返回结果的基类）
    /// </summary>
    public class LoginToken : CourseDesign.Model.LoginResultParam
    {
    }

    /// <summary>
    /// 白板登录返回的结果：用户信息与所在机构
    /// </summary>
    public class LoginResultParam : LoginToken
    {
        public new UserInfo UserInfo
        {
            // Because the getter uses as, it returns null when the base holds a plain CourseDesign
            // UserInfo, even though base.UserInfo is set.
            get => base.UserInfo as UserInfo;
            set => base.UserInfo = value;
        }

        /// <summary>
        /// Starts empty, so a new instance can be enumerated without a null check.
        /// </summary>
        public List<UserOrgInfo> OrgList { get; set; } = new List<UserOrgInfo>();

        public UserOrgInfo DefaultOrg { get; set; }
    }

    /// <summary>
    /// IdEntityList holds plain ints; IdEntityEnum.Lecturer (2) is one such value.
    /// </summary>
    public class UserInfo : CourseDesign.Model.UserInfo
    {
        public string NickName { get; set; }

        public string ImagePath { get; set; }

        public string PhoneNumber { get; set; }

        public string WorkAddress { get; set; }

        public string FromCode { get; set; }

        /// <summary>
        /// 身份列表
        /// </summary>
        public List<int> IdEntityList { get; set; } = new List<int>();
    }

    /// <summary>
    /// Unlike UserInfo, its identity list has no initializer and may be null.
    /// </summary>
    public class UserOrgInfo
    {
        public string Id { get; set; }

        public string OrgName { get; set; }

        public string BusinessPartyCode { get; set; }

        public string FromCode { get; set; }

        public bool IsDrareren { get; set; }

        /// <summary>
        /// 在该机构的身份列表
        /// </summary>
        public List<int> IdEntityList { get; set; }
    }
}
