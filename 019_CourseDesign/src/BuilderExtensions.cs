/*
 * Builds the Autofac container used by the whole application. Registrations are added in a fixed
 * chain: logging, view models, the UI synchronization context, token and file-transfer services
 * and views, then the config service, then the CefSharp handlers. An optional caller callback runs
 * next, and the container is built. The built container is also published through
 * CommonServiceLocator, so code created outside constructor injection, such as the resource
 * request handler's static URL check, can still resolve services. Because the UI
 * SynchronizationContext is captured during registration, InitContainer must run on the UI thread.
 */
using Autofac;
using CefSharp;
using CommonServiceLocator;
using System;
using System.Windows.Threading;
using Autofac.Extras.CommonServiceLocator;
using CourseDesign.Model;
using CourseDesign.ViewModel;
using Log.Common;
using Log.Common.Log4Net;
using ServiceWeb;
using System.Threading;
using CourseDesign.BoundObject;
using CourseDesign.IService;
using CourseDesign.Service;
using CourseDesign.Service.Transfer;
using CourseDesign.Service.FileUpload;
using CourseDesign.Handler;
using CommonLibrary.CefSharp.Handler;
using CourseDesign.Model.Config;

namespace CourseDesign
{
    static class BuilderExtensions
    {
        /// <summary>
        /// The callback runs after all built-in registrations, so under Autofac's
        /// last-registration-wins rule anything it registers for the same service overrides the
        /// defaults.
        /// </summary>
        public static IContainer InitContainer(Action<ContainerBuilder> config = null)
        {
          
            var builder = CreateBuilder().ConfigureBuilder().ConfigureAppsetting().ConfigureCefSharpHandler();
            config?.Invoke(builder);
            var container = builder.Build();
            return container.SetLocatorProvider();
        }
        /// <summary>
        /// 应用程序配置
        /// </summary>
        /// <param name="builder"></param>
        private static ContainerBuilder ConfigureBuilder(this ContainerBuilder builder)
        {
            // Types registered without SingleInstance get a new instance on every resolve; only
            // those marked SingleInstance are shared.
            builder.RegisterType<Log4NetLog>().As<ILog>().SingleInstance();
            builder.RegisterType<CourseDesignViewModel>();
            // Captured once at registration time; if this ran off the UI thread, Current could be
            // null and that null would be what every consumer receives.
            var syncContext = SynchronizationContext
                .Current; //WPF程序 在UITHREAD上运行,首先捕获WPF xaml程序正常运行的UI主线程的 SynchronizationContext上下文
            builder.Register(c => syncContext).SingleInstance();
            builder.RegisterType<ServiceClientToken>().As<AbstractServiceBase>().SingleInstance();
            builder.RegisterType<RefreshToken>().AsSelf();


            //文件传输服务
            builder.RegisterType<FileExtensionService>().As<IFileExtensionService>().SingleInstance();
            // Two implementations share ITransferService, and likewise AbstractTransfer below:
            // resolving IEnumerable of the service yields both, while a single resolve yields the
            // last one registered.
            builder.RegisterType<OssUploadService>().As<ITransferService>();
            builder.RegisterType<DownloadService>().As<ITransferService>();
            builder.RegisterType<TransferFactory>().SingleInstance();
            builder.RegisterType<UploadTransfer>().As<AbstractTransfer>();
            builder.RegisterType<DownloadTransfer>().As<AbstractTransfer>();
            builder.RegisterType<FileRequestService>().As<IFileUploadRequestService>();
            builder.RegisterType<FileUploadFactory>().AsSelf();
            builder.RegisterType<RecordService>().As<IRecordService>();
            builder.RegisterType<RecordPathService>().As<IRecordPathService>();
            builder.RegisterType<OssConfigService>().As<IOssConfigService>();
            // Shared LoginInfo instance; App passes the parsed login data to TransferFactory
            // directly rather than through this registration.
            builder.RegisterType<LoginInfo>().SingleInstance();

            builder.RegisterType<CourseDesignView>();
            builder.RegisterType<CourseDesignBoundObject>().AsSelf();
            builder.RegisterType<CourseCatalogTreeService>().As<ICourseCatalogTreeService>();
            return builder;
        }

        private static ContainerBuilder ConfigureAppsetting(this ContainerBuilder builder)
        {
            builder.RegisterType<ConfigService>().As<IConfigService>().SingleInstance();
            return builder;
        }

        /// <summary>
        /// 配置事件处理
        /// </summary>
        private static ContainerBuilder ConfigureCefSharpHandler(this ContainerBuilder builder)
        {
            // Handlers are per-dependency, so every resolve produces a fresh handler instance.
            builder.RegisterType<CourseDesignRequestHandler>().As<IRequestHandler>();
            builder.RegisterType<CourseDesignResourceRequestHandler>().As<IResourceRequestHandler>();
            builder.RegisterType<KeybordHandler>().As<IKeyboardHandler>();
            builder.RegisterType<ClearMenuHandler>().As<IContextMenuHandler>();
            return builder;
        }
        /// <summary>
        /// 设置ServiceLocator容器
        /// </summary>
        /// <param name="container"></param>
        /// <returns></returns>
        private static IContainer SetLocatorProvider(this IContainer container) {
            // ServiceLocator.Current invokes this lambda, which wraps the same container in a new
            // AutofacServiceLocator each time.
            ServiceLocator.SetLocatorProvider(() => new AutofacServiceLocator(container)); 
            return container;
        }
        private static ContainerBuilder CreateBuilder() => new ContainerBuilder();
    }
}
