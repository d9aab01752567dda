/*
 * Builds the Autofac container for the updater and publishes it through the common service
 * locator. InitContainer chains the steps: registrations, the update configuration singleton,
 * Build, then SetLocatorProvider. SetLocatorProvider needs the built container, so it comes last.
 */
using Autofac;
using Autofac.Builder;
using Autofac.Extras.CommonServiceLocator;
using CommonServiceLocator;
using Log.Common;
using Log.Common.Log4Net;
using System.Threading;
using JaldeLia.Update.Model;
using JaldeLia.Update.Service;
using JaldeLia.Update.Service.IService;
using JaldeLia.Update.UpdateHandel;
using JaldeLia.Update.Unzip;
using JaldeLia.Update.ViewModels;

namespace JaldeLia.Update.Common
{
    static class BuilderExtensions
    {
        public static IContainer InitContainer()
        {
            return CreateBuilder()
             .ConfigureBuilder()
             .ConfigUpdateInfo()
             .Build()
             .SetLocatorProvider();
        }

        private static ContainerBuilder ConfigureBuilder(this ContainerBuilder builder)
        {
            builder.RegisterType<Log4NetLog>().As<ILog>().SingleInstance();
            builder.RegisterType<UpdateViewModel>().SingleInstance();

            // The context is captured when InitContainer runs, so InitContainer must be called on
            // the UI thread for the registered context to be that thread's. On another thread it
            // may be null.
            var syncContext = SynchronizationContext.Current;
            builder.Register(c => syncContext).SingleInstance();
            // These are not single instance, so each keyed resolve by UpdateType creates a new
            // AutoUpdate or ManualUpdate.
            builder.RegisterType<AutoUpdate>().Keyed<AbstractUpdate>(UpdateType.Auto);
            builder.RegisterType<ManualUpdate>().Keyed<AbstractUpdate>(UpdateType.Manual);
            builder.RegisterType<UploadError>().SingleInstance();
            builder.RegisterType<UnzipClient>().SingleInstance();
            builder.RegisterType<ConfigService>().As<IConfigService>();
            return builder;
        }

        private static IContainer SetLocatorProvider(this IContainer container)
        {
            ServiceLocator.SetLocatorProvider(() => new AutofacServiceLocator(container));
            return container;
        }

        private static ContainerBuilder ConfigUpdateInfo(this ContainerBuilder builder)
        {
            // This instance holds only the ini values. The addresses and program lists are filled
            // in by ConfigService.Get.
            builder.Register(c => UpdateConfigHelper.GetConfigInfo()).SingleInstance();
            return builder;
        }

        private static ContainerBuilder CreateBuilder()
        {
            return new ContainerBuilder();
        }
    }
}
