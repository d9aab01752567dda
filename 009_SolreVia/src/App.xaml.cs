/*
 * Application startup for the whiteboard tool. It builds the Autofac container from the live, IM
 * and QA registrations plus its own singletons, and publishes it through AutofacLocator and the
 * common service locator. It then copies configured URLs, keys and paths into static fields.
 * Cef.Initialize comes last, after the container and settings exist and before the startup
 * window's browsers are created.
 */
using System.Configuration;
using System.IO;
using System.Threading;
using System.Windows;
using Autofac;
using Autofac.Extras.CommonServiceLocator;
using CefSharp;
using CefSharp.Wpf;
using Common.CommonLibrary.FunctionControl;
using Common.Model.Login;
using Common.ServiceLocator;
using CommonServiceLocator;
using LibUsbDotNet.DeviceNotify;
using Log.Common;
using Log.Common.Log4Net;
using MicroLecturerLive.IServices;
using MicroLecturerLive.View;
using MicroLecturer.Views;
using RalneNix;
using SolreVia.CefSharpHandler;
using SolreVia.Common.PptControl;
using SolreVia.Server;
using SolreVia.Services;
using SolreVia.Services.IServices;
using SolreVia.Services.PluginService;

namespace SolreVia
{
    /// <summary>
    /// 板书工具的启动：建容器、填写全局地址与路径、初始化浏览器，然后由 StartupUri 打开 StartUp
    /// </summary>
    public partial class App : Application
    {
        private void App_OnStartup(object sender, StartupEventArgs e)
        {
            LiveSdkHelper.InitResolver();
            var builder = new ContainerBuilder();
            builder.ConfigureLiveBuilder();
            builder.ConfigureIMBuilder();
            builder.RegisterQAType();
            // CourseDesign's IConfigService is served by casting the resolved IConfigService, so
            // the registered implementation must implement both interfaces or resolving it throws
            // InvalidCastException.
            builder.Register(c => (CourseDesign.IService.IConfigService)c.Resolve<IConfigService>());
            builder.RegisterType<LoginInfo>().SingleInstance();
            builder.RegisterType<LoginBoundObject>();
            builder.RegisterType<PptControlHelper>().SingleInstance();
            builder.RegisterType<MicroLecturerServer>().SingleInstance();
            builder.RegisterType<IMConnectEntityManager>().SingleInstance();
            builder.RegisterType<FunctionEntityManager>().SingleInstance();
            builder.RegisterType<WindowFunctionEntity>();
            // Captured inside Startup, which runs on the UI thread, so services given this context
            // post back to that thread.
            var syncContext = SynchronizationContext.Current;
            builder.Register(c => syncContext).SingleInstance();
            builder.RegisterType<Log4NetLog>().As<ILog>().SingleInstance();
            builder.RegisterType<WhiteBoardService>().As<IWhiteBoardService>().SingleInstance();
            builder.RegisterType<MobileControlMefService>().SingleInstance();
            builder.RegisterType<ClassRoomAttendanceMefService>().SingleInstance();
            builder.RegisterType<CefKeybordHandler>().As<IKeyboardHandler>();
            AutofacLocator.Current = builder.Build();
            var container = AutofacLocator.Current;
            // The static AutofacLocator and ServiceLocator.Current give the same container.
            ServiceLocator.SetLocatorProvider(() => new AutofacServiceLocator(container));

            // Resolved after Build, since the config service comes from the registrations above.
            var config = AutofacLocator.Current.Resolve<IConfigService>().GetConfig();
            Constant.H5Url = config.H5Url;
            Constant.RedirectUrl = ConfigurationManager.AppSettings["RedirectUrl"];
            Common.BaiduOCR.APIKey = ConfigurationManager.AppSettings["BaiduOCRAPIKey"];
            Common.BaiduOCR.SecretKey = ConfigurationManager.AppSettings["BaiduOCRSecretKey"];
            Common.SpeechModel.DefaultAPIKey = ConfigurationManager.AppSettings["SpeechAPIKey"];
            Common.SpeechModel.DefaultAPISecretKey = ConfigurationManager.AppSettings["SpeechAPISecretKey"];
            // Recorded audio goes in a RecordAudio folder beside the ini file; only the ini file's
            // folder is created here.
            Constant.recordAudioPath = Path.Combine(Path.GetDirectoryName(Constant.iniFile), "RecordAudio");
            Directory.CreateDirectory(Path.GetDirectoryName(Constant.iniFile));
            Constant.UsbDeviceNotifier = DeviceNotifier.OpenDeviceNotifier();

            // CefSharp allows one initialization per process, and it must precede any
            // ChromiumWebBrowser.
            Cef.Initialize(new CefSettings());
        }
    }
}
