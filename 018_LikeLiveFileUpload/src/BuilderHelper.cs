/*
 * Builds the Autofac container that the upload tool resolves its services from. InitContainer
 * creates a builder, adds the global registrations and then the config service registration, runs
 * an optional caller callback, and builds the container. Types marked SingleInstance share one
 * instance per container; the others get a new instance on each resolve.
 */
using System;

using Autofac;
using Log.Common;
using Log.Common.Log4Net;
using ServiceWeb;

using LikeLiveFileUpload.Service;

using CourseDesign.IService;
using CourseDesign.Model;
using CourseDesign.Service;
using CourseDesign.Service.Transfer;
using CourseDesign.Service.FileUpload;

namespace LikeLiveFileUpload;

internal static class BuilderHelper
{
    /// <summary>
    /// config runs after the built-in registrations, so a registration it adds for an already
    /// registered service takes over as the default, because Autofac uses the last registration.
    /// </summary>
    public static IContainer InitContainer(Action<ContainerBuilder> config = null)
    {
        var builder = CreateBuilder()
            .ConfigureBuilder()
            .ConfigureAppSetting();

        config?.Invoke(builder);

        return builder.Build();
    }

    /// <summary>
    /// 全局的配置注入
    /// </summary>
    private static ContainerBuilder ConfigureBuilder(this ContainerBuilder builder)
    {
        builder.RegisterType<Log4NetLog>().As<ILog>().SingleInstance();

        builder.RegisterType<ServiceClientToken>().As<AbstractServiceBase>().SingleInstance();
        builder.RegisterType<RefreshToken>().AsSelf();

        builder.RegisterType<FileExtensionService>().As<IFileExtensionService>().SingleInstance();
        builder.RegisterType<OssUploadService>().As<ITransferService>();
        builder.RegisterType<TransferFactory>().AsSelf().SingleInstance();
        builder.RegisterType<UploadTransfer>().As<AbstractTransfer>();
        builder.RegisterType<FileRequestService>().As<IFileUploadRequestService>();
        builder.RegisterType<FileUploadFactory>().AsSelf();

        builder.RegisterType<RecordService>().As<IRecordService>();

        builder.RegisterType<LikeLiveRecordPathService>().As<IRecordPathService>();
        builder.RegisterType<OssConfigService>().As<IOssConfigService>();
        // LoginInfo is a single instance, so every constructor that takes it, including
        // MessageTransfer's, gets the same object.
        builder.RegisterType<LoginInfo>().SingleInstance();

        // UploadCache and MessageTransfer are registered as themselves, with a new instance per
        // resolve. Program resolves UploadCache once, and that resolve also builds the
        // MessageTransfer it subscribes to.
        builder.RegisterType<UploadCache>();
        builder.RegisterType<MessageTransfer>();

        return builder;
    }

    /// <summary>
    /// 配置文件相关的注入
    /// </summary>
    private static ContainerBuilder ConfigureAppSetting(this ContainerBuilder builder)
    {
        builder.RegisterType<ConfigService>().As<IConfigService>().SingleInstance();

        return builder;
    }

    private static ContainerBuilder CreateBuilder()
    {
        return new ContainerBuilder();
    }
}
