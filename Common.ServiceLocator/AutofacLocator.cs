using Autofac;

namespace Common.ServiceLocator
{
    /// <summary>
    /// 程序的Autofac容器（启动时由程序设置）
    /// </summary>
    public static class AutofacLocator
    {
        public static IContainer Current { get; set; }
    }
}
