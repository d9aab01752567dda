/*
 * Holds one group chat member for binding in the chat view: the member's IM user id, group role,
 * display name, header icon, and online and teacher flags. DisplayName, HeaderIcon and IsTeacher
 * raise change notifications through ViewModelBase.Set. CompareTo orders members by role value
 * (higher first), then online before offline, then by name ignoring case.
 */
using Common.IM.TIMEnum;
using GalaSoft.MvvmLight;
using MicroLecturer.Model;
using System;
using System.Windows.Media;

namespace MicroLecturer.ViewModel.Chat
{
    //群成员用户去chat 上的实体方式
    public class MemberNodeVO : ViewModelBase, System.IComparable, IHeaderInfo, INameInfo
    {
        private String userIdOfTim;
        private TIMGroupMemberRole roleType;

        private string headericonstr;

        private ImageSource imageSource;

        private String _displayName;
        private bool isTeacher;

        public MemberNodeVO(String usid)
        {
            userIdOfTim = usid;
        }
        public MemberNodeVO(string usid, TIMGroupMemberRole role)
        {
            userIdOfTim = usid;
            roleType = role;
        }
        public string ID
        {
            get
            {
                return userIdOfTim;
            }
        }

        /// <summary>
        /// Reads the same field as DisplayName, so it changes whenever DisplayName is set, but only
        /// DisplayName raises the change notification.
        /// </summary>
        public string Name
        {
            get
            {
                return _displayName;
            }
        }
        public string HeaderIconStr
        {
            get { return headericonstr; }
            set
            {
                // Empty or null input, or this one fixed value, is replaced by the default header
                // URL, so the field is never left empty through this setter.
                if (string.IsNullOrEmpty(value) || value.Equals("http://www.qq.com"))
                {
                    value = CommonDataHelper.UserHeaderDefaultUrl;
                }
                headericonstr = value;
            }
        }
        public ImageSource HeaderIcon
        {
            get { return imageSource; }
            set { Set("HeaderIcon", ref imageSource, value); }
        }
        public String DisplayName
        {
            get { return _displayName; }
            set
            {
                if (value == _displayName)
                    return;
                Set("DisplayName", ref _displayName, value);
            }
        }
        public Boolean IsOwner
        {
            get
            {
                return this.roleType == TIMGroupMemberRole.Owner;
            }
        }
        public int UserType { get; set; }
        public Boolean IsOnline { get; set; }//用户上线状态true:在线；false：离线
        public bool IsTeacher
        {
            get { return isTeacher; }
            set { Set(() => IsTeacher, ref isTeacher, value); }
        }
        /// <summary>
        /// A negative result places this member before the other in a sorted list.
        /// </summary>
        public int CompareTo(object obj)
        {
            var node = obj as MemberNodeVO;
            if(node.userIdOfTim==null)
            {
                return 1;
            }
            // A greater role enum value sorts first; for example, if this member's role is
            // greater, the method returns -1.
            if(this.roleType<node.roleType)
            {
                return 1;
            }
            if(this.roleType>node.roleType)
            {
                return -1;
            }
            int result=0;
            if(this.IsOnline && !node.IsOnline)
            {
                result = -1;
            }
            else if (!this.IsOnline && node.IsOnline)
            {
                result = 1;
            }
            else
            {
                // Used only when role and online state tie; the comparison ignores case, and a
                // null name sorts before any non-null name.
                result = String.Compare(this.DisplayName, node.DisplayName,true);
            }
            return result;
        }
    }
}
