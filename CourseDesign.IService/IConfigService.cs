using CourseDesign.Model.Config;

namespace CourseDesign.IService
{
    /// <summary>
    /// 程序配置
    /// </summary>
    public interface IConfigService
    {
        AppSettingInfo GetConfig();
    }
}
