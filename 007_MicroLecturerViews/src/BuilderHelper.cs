/*
 * Registers the client's services, view models and windows with an Autofac container.
 * ConfigureIMBuilder is the entry point: it first scans two assemblies by naming convention
 * through RegisterImpl and SetAotoLoadIService, then adds explicit registrations. Scanned services
 * become singletons exposed as their interfaces, with settable properties injected. View models
 * and windows registered without a lifetime get a new instance on every resolve.
 */
using Autofac;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace MicroLecturer.Views
{
    public static class BuilderHelper
    {
        /// <summary>
        /// 即时通讯相关注入
        /// </summary>
        /// <param name="builder"></param>
        /// <returns></returns>
        public static ContainerBuilder ConfigureIMBuilder(this ContainerBuilder builder)
        {
            // Registers the types in the Common.IM.Service namespace of the Common.IM assembly
            // whose names end in "Service".
            builder.RegisterImpl("Common.IM", "Service", "Common.IM.Service");
            // Scanned registrations come before the explicit ones. Autofac resolves the last
            // registration of a service by default, so the ITIMServercs line below wins over any
            // scanned type exposing the same interface.
            builder.SetAotoLoadIService();
            // IM 连接与客户端（同一连接）
            builder.RegisterType<Common.IM.IMApi.IMBase>().SingleInstance();
            builder.RegisterType<Common.IM.IMClient>().SingleInstance();
            
            // 即时通讯接口服务
            builder.RegisterType<Services.TIMServercs>().As<IServices.ITIMServercs>().SingleInstance();
            // 底部公共图标栏
            builder.RegisterType<ViewModel.UserControlViewModel.AppModelBarViewModel>();
            // 消息通知提示视图模型
            builder.RegisterType<ViewModel.UserControlViewModel.MessageNotifyTipViewModel>();
            // 托盘通知视图模型
            builder.RegisterType<ViewModel.NotifyViewModel>();
            // 聊呗右侧，通知会话列表VM
            builder.RegisterType<ViewModel.UserControlViewModel.MessageNotifyListViewModel>();
            // 登录视图模型
            builder.RegisterType<ViewModel.LoginViewModel>();
            // 课程列表视图模型
            builder.RegisterType<ViewModel.CourseListViewModel>();
            // 聊呗左侧，会话列表视图模型
            builder.RegisterType<ViewModel.MessageConvListViewModel>();
            // 聊呗右侧，联系人列表视图模型
            builder.RegisterType<ViewModel.UserGroupViewModel>();
            // 聊呗左侧，系统通知会话列表视图模型
            builder.RegisterType<ViewModel.SysMessageListViewModel>();
            // 聊呗主界面视图模型
            builder.RegisterType<ViewModel.MainViewModel>().PropertiesAutowired();
            // 聊呗主界面
            builder.RegisterType<IMMsgMainView>();

            // This has no lifetime set, so every resolve creates a new tray icon. The main window
            // takes one through its constructor.
            builder.RegisterType<H.NotifyIcon.TaskbarIcon>();

            // After construction, Autofac fills the object's public settable properties that it
            // can resolve.
            builder.RegisterType<BoundObjects.LiveBoundObject>().PropertiesAutowired(PropertyWiringOptions.None);
            builder.RegisterType<MicroLecturer.Views.LoginWarn>();

            return builder;
        }

        /// <summary>
        /// Loads the MicroLecturer.Services assembly by name and registers every type whose name
        /// ends in "Service" as a singleton under all the interfaces it implements.
        /// </summary>
        public static ContainerBuilder SetAotoLoadIService(this ContainerBuilder builder)
        {
            try
            {
                List<Assembly> assembies = new List<Assembly>();
                //加载Service程序集
                assembies.Add(Assembly.Load("MicroLecturer.Services"));
                //加载Service 以Service结尾的类
                builder.RegisterAssemblyTypes(assembies.ToArray())
                      .Where(t => t.Name.EndsWith("Service"))
                      .AsImplementedInterfaces().PropertiesAutowired().SingleInstance();
                return builder;
            }
            catch (Exception ex)
            {
                // A failure to load the assembly reaches the caller, so container setup stops.
                throw ex;
            }
        }

        /// <summary>
        /// 通过类命名规则自动加载服务到注入容器
        /// </summary>
        /// <param name="builder">注入容器对象</param>
        /// <param name="assemblyName">程序集名称</param>
        /// <param name="serviceEndStr">服务类结尾字符串，如果为空， 则根据命名空间加载</param>
        /// <param name="nameSpace">服务类命名空间</param>
        public static void RegisterImpl(this ContainerBuilder builder, string assemblyName, string serviceEndStr, string nameSpace = null, string className = null)
        {
            try
            {
                Assembly assembly = Assembly.Load(assemblyName);
                // A non-null className registers nothing at all.
                if (className == null)
                {
                    // With a suffix, a type must match both the suffix and the exact namespace. A
                    // null nameSpace then matches only types with no namespace.
                    if (!string.IsNullOrEmpty(serviceEndStr))
                        builder.RegisterAssemblyTypes(assembly).Where(t => t.Name.EndsWith(serviceEndStr) && t.Namespace == nameSpace).AsImplementedInterfaces().PropertiesAutowired().SingleInstance();
                    else
                    {
                        // With an empty suffix and a null namespace, EndsWith("") is true for
                        // every name, so every type in the assembly is registered. An empty suffix
                        // with a non-null namespace registers nothing.
                        if (string.IsNullOrEmpty(serviceEndStr) && nameSpace == null)
                            builder.RegisterAssemblyTypes(assembly).Where(t => t.Name.EndsWith(serviceEndStr)).AsImplementedInterfaces().PropertiesAutowired().SingleInstance();
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

    }
}
