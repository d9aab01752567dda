/*
 * Registers the live client's view models, services, H5 bound objects and windows in an Autofac
 * builder, then adds the player's registrations and returns the same builder for chaining.
 */
using Autofac;
using CommonLibrary.CefSharp;
using Common.IM.IService;
using Common.IM.Service;
using Common.ServiceWeb;
using MicroLecturer.Player;
using MicroLecturerLive.Common;
using MicroLecturerLive.IServices;
using MicroLecturerLive.Services;
using MicroLecturerLive.View.BoundObjects;
using MicroLecturerLive.View.Upload;
using MicroLecturerLive.View.Views;
using MicroLecturerLive.ViewModel;
using MicroLecturerLive.ViewModel.Upload;
using MicroLecturerLive.ViewModel.LiveUser;

namespace MicroLecturerLive.View
{
    public static class BuilderHelper
    {
        public static ContainerBuilder ConfigureLiveBuilder(this ContainerBuilder builder)
        {
            // Live view models get one instance per lifetime scope and property injection that
            // tolerates circular references, so view models sharing a scope can reference each
            // other through properties.
            builder.RegisterType<LiveViewModel>().PropertiesAutowired(PropertyWiringOptions.AllowCircularDependencies).InstancePerLifetimeScope();
            builder.RegisterType<LiveUserControlModel>().PropertiesAutowired(PropertyWiringOptions.AllowCircularDependencies).InstancePerLifetimeScope();
            builder.RegisterType<UserListControlModel>().PropertiesAutowired(PropertyWiringOptions.AllowCircularDependencies).InstancePerLifetimeScope();
            builder.RegisterType<SpeakManageViewModel>().PropertiesAutowired(PropertyWiringOptions.AllowCircularDependencies).InstancePerLifetimeScope();
            //直播端使用的，用于上传录像
            builder.RegisterType<UploadLiveVideoViewModel>();
            builder.RegisterType<LiveIMChatUIViewModel>();
            // The service client, system time, configuration, head download and upload helpers are
            // singletons shared app-wide; types registered without a lifetime, such as IIMService
            // and ILiveService, get a new instance on every resolve.
            builder.RegisterType<DefaultServiceClient>().As<AbstractServiceBase>().SingleInstance();          
            builder.RegisterType<SystemTimeService>().SingleInstance();
            builder.RegisterType<DefaultIMService>().As<IIMService>();
            builder.RegisterType<LiveService>().As<ILiveService>();
            builder.RegisterType<MixTranCodeBuilder>().As<IMixTranCodeBuilder>();
            builder.RegisterType<ConfigService>().As<IConfigService>().SingleInstance();
            builder.RegisterType<DownloadUserHeadHelper>().SingleInstance();
            // Adds the CefSharp handler registrations to the same builder.
            CefSharpInitHelper.RegisterCefSharpHandel(builder);

            // Bound objects use property injection, so their dependencies arrive as properties
            // after construction.
            builder.RegisterType<LiveListBoundObject>().PropertiesAutowired();
            builder.RegisterType<LiveBoundObject>().PropertiesAutowired();
            builder.RegisterType<LiveListView>();
            builder.RegisterType<LiveJoinUserView>();
            builder.RegisterType<LiveJoinUserBoundObject>().PropertiesAutowired();
            builder.RegisterType<CreateLiveBoundObject>().PropertiesAutowired();
            builder.RegisterType<LikeLiveFileUploadHelper>().SingleInstance();
            builder.RegisterType<UploadMessageTransfer>().SingleInstance();
            builder.RegisterType<UploadLiveVideo>().SingleInstance();
            // Player registrations are added last; if they register a service already registered
            // above, theirs becomes the default.
            MicroLecturer.Player.BuilderHelper.BuilderPlayerIOC(builder);
            return builder;
        }
    }
}
