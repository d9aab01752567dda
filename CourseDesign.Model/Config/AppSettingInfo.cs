using System.ComponentModel;

namespace CourseDesign.Model.Config
{
    /// <summary>
    /// 程序配置
    /// </summary>
    public partial class AppSettingInfo
    {
        /// <summary>
        /// 业务接口地址
        /// </summary>
        public string ServiceUrl { get; set; }

        /// <summary>
        /// H5页面地址
        /// </summary>
        public string H5Url { get; set; }

        /// <summary>
        /// 浏览器调试端口
        /// </summary>
        [Description("cefsharpDebugPort")]
        public int CefsharpDebugPort { get; set; }

        /// <summary>
        /// ffmpeg.exe 路径
        /// </summary>
        [Description("ffmpegPath")]
        public string FfmpegPath { get; set; }

        /// <summary>
        /// ffmpeg 目录（其下 x64、x86）
        /// </summary>
        [Description("ffmpegDir")]
        public string FfmpegDir { get; set; }
    }
}
