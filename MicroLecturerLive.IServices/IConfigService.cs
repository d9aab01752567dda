namespace MicroLecturerLive.IServices
{
    /// <summary>
    /// 程序配置（GetConfig：ServiceUrl、H5Url），与课程设计的配置服务同一个
    /// </summary>
    public interface IConfigService : CourseDesign.IService.IConfigService
    {
    }
}
