using System.ComponentModel;

namespace CourseDesign.Model.Config
{
    public partial class AppSettingInfo
    {
        /// <summary>
        /// 直播邀请、申请发言的等待时间（毫秒）
        /// </summary>
        [Description("liveTimeout")]
        public long LiveTimeout { get; set; }
    }
}
