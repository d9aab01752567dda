/*
 * Holds the signed-in user's profile for display: ids, occupation, names, the head image and its
 * path, the school logo, and whether the head image control is shown. Every member is a plain
 * field behind a property that raises no change notification, so a WPF binding reads a new value
 * only when it re-evaluates.
 */
using System.Windows.Media.Imaging;
using SolreVia.Enum;
using System.Windows;
using SolreVia.Services;
using SolreVia.ViewModel;
using Common.Model;

namespace SolreVia.Common
{
    public class WebCatUser
    {
        private Occupation _userOccupationType;

        private string _headImagePath;

        /// <summary>
        /// 业务方编码
        /// </summary>
        public string FromBusinessPartyCode { get; set; }

        /// <summary>
        /// 系统内部的的唯一标识
        /// </summary>
        public string UserId { get; set; }

        /// <summary>
        /// 微信的唯一标识
        /// </summary>
        public string UnionId { get; set; }

        /// <summary>
        /// 用户类型-学生/教师
        /// </summary>
        public Occupation UserOccupationType
        {
            get { return _userOccupationType; }
            set
            {
                _userOccupationType = value;
            }
        }

        public string NickName { get; set; }

        /// <summary>
        /// Starts as an empty string, while the other text and image members start as null.
        /// </summary>
        private string _userName = string.Empty;
        /// <summary>
        /// 用户姓名
        /// </summary>
        public string UserName
        {
            get { return _userName; }
            set
            {
                _userName = value;
            }
        }

        private BitmapImage _handImage;
        /// <summary>
        /// 用户头像
        /// </summary>
        public BitmapImage HeadImage
        {
            get { return _handImage; }
            set { _handImage = value; }
        }

        /// <summary>
        /// Starts as Collapsed, so the head image control stays hidden until this is set.
        /// </summary>
        private Visibility _handImageVisbil = Visibility.Collapsed;
        /// <summary>
        /// 用户头侧边像控件显示
        /// </summary>
        public Visibility HandImageVisbil
        {
            get { return _handImageVisbil; }
            set { _handImageVisbil = value; }
        }

        /// <summary>
        /// Setting the path does not load HeadImage; the two are assigned independently.
        /// </summary>
        public string HeadImagePath { get => _headImagePath; set => _headImagePath = value; }

        private BitmapImage _logoImage;
        /// <summary>
        /// 学校logo图片
        /// </summary>
        public BitmapImage LogoImage
        {
            get { return _logoImage; }
            set { _logoImage = value; }
        }
    }
}
