using System.ComponentModel;

namespace CourseDesign.Model.Config
{
    /// <summary>
    /// 程序配置
    /// </summary>
    public class AppSettingInfo
    {
        /// <summary>
        /// 业务接口地址
        /// </summary>
        public string ServiceUrl { get; set; }

        /// <summary>
        /// H5页面地址
        /// </summary>
        public string H5Url { get; set; }
    }
}
