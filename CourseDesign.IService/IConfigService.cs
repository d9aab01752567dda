using CourseDesign.Model.Config;

namespace CourseDesign.IService
{
    /// <summary>
    /// 程序配置
    /// </summary>
    public interface IConfigService
    {
        AppSettingInfo GetConfig();

        /// <summary> ffmpeg.exe 的完整路径 </summary>
        string GetFFmpegPath();
    }
}
