/*
 * Holds the application's Autofac container and resolves from fresh child scopes.
 */
using Autofac;

namespace Common.ServiceLocator
{
    /// <summary>
    /// 程序的Autofac容器（启动时由程序设置）
    /// </summary>
    public static class AutofacLocator
    {
        public static IContainer Current { get; set; }

        /// <summary>
        /// 在新的生命周期范围里取 T（一个窗口一套按范围注册的对象，随窗口存在）
        /// </summary>
        public static T ResolveScope<T>(IContainer container)
        {
            // Each call begins a new scope, so two calls give two separate scoped instances.
            return container.BeginLifetimeScope().Resolve<T>();
        }
    }
}
