/*
 * Starts a child process that hosts the course-design page in an embedded browser and keeps it
 * tied to the process that launched it. Startup first parses four command-line arguments, then
 * builds the container, writes both URLs into the config and passes the login info to the transfer
 * factory. It then configures CefSharp, starts JaldeLiaConnectServer on the thread pool and shows
 * the main window. A background task waits on the launching process and ends this process as soon
 * as that one exits. If the arguments can't be parsed, nothing else runs.
 */
using CourseDesign.BoundObject;
using CourseDesign.Common;
using CourseDesign.Common.Window;
using CourseDesign.Model;
using CourseDesign.Model.Config;
using CourseDesign.Service.Transfer;
using CourseDesign.ViewModel;
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using Autofac;
using CourseDesign.IService;
using CourseDesign.Common.Json;
using Mvvm.Common.WindowExtensions;
namespace CourseDesign
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : System.Windows.Application
    {
        private async void App_OnStartup(object sender, StartupEventArgs e)
        {
            Console.WriteLine("课程设计程序启动");
            // Argument parsing comes before any other setup, so malformed input exits with code 0
            // before CefSharp or the container is touched.
            if (!TryGetArgs(e.Args, out int mainProcessId,out string serverUrl,out string h5Url, out LoginInfo loginInfo))
            {
                Environment.Exit(0);
                return;
            }
            CefSharpInitHelper.InitResolver();

            // The watcher starts before the container is built, so the launching process exiting
            // ends this one even while setup is still running.
            WaitMainProcessExit(mainProcessId);
            var container = BuilderExtensions.InitContainer();
            var config = container.Resolve<IConfigService>().GetConfig();
            // The command-line URLs replace whatever the loaded config holds; the resource request
            // handler later compares request URLs against these two values to decide where the
            // Authorization header goes.
            config.ServiceUrl = serverUrl;
            config.H5Url = h5Url;
            container.Resolve<TransferFactory>().SetLoginInfo(loginInfo);
            InitCefSharpSettings(container);
            // Every WPF window in this process renders in software from here on.
            RenderOptions.ProcessRenderMode = RenderMode.SoftwareOnly;
            // Started fire-and-forget; an exception thrown by Start is not observed here.
            Task.Run(()=> { new JaldeLiaConnectServer().Start(); });
            var mainview = container.Resolve<CourseDesignView>();
            Current.MainWindow = mainview;
            // Topmost is true while Show runs, then set true and back to false, which raises the
            // window to the front once without leaving it pinned above other windows.
            mainview.Topmost = true;
            mainview
                .RegisterMinButton("BtnMin")
                .RegisterMaxButton("BtnMax")
                .RegisterCloseButton("BtnClose")
                .RegisterTitle("BrTitle")
                .Show();
            mainview.Topmost = true;
            mainview.Topmost = false;
        }

        private void InitCefSharpSettings(IContainer container)
        {
            var configService = container.Resolve<IConfigService>();
            var appSetting = configService.GetConfig();
            CefSharpInitHelper.InitSettings(appSetting.CefsharpDebugPort);
        }

        /// <summary>
        /// Expects at least four arguments in this order: launching process id, H5 URL, server URL,
        /// login JSON. The same JSON is parsed twice, once into LoginResultParam and once as a
        /// dynamic object. Any exception, such as a non-numeric id or invalid JSON, returns false;
        /// outs already assigned before the failure keep their values.
        /// </summary>
        private bool TryGetArgs(string[] args, out int processId, out string serverUrl ,out string h5Url, out LoginInfo loginInfo)
        {
            processId = 0;
            loginInfo = null;
            serverUrl = null;
            h5Url = null;
            try
            {
                #region 参数格式

                // 0.课程设计主程序的processId
                // 1.h5url
                // 2.服务器地址
                // 3.登录信息json

                #endregion
                if (args.Length < 4)
                {
                    return false;
                }
                // 获取当先课设程序的 processID 如果为0 说明启动错误
                processId = int.Parse(args[0]);
                h5Url = args[1];
                serverUrl = args[2];

                var loginParam = args[3].JsonFromString<LoginResultParam>();
                var obj = args[3].JsonFromString<dynamic>();
                loginInfo = new LoginInfo
                {
                    Param = loginParam,
                    LoginObject = obj
                };
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                return false;
            }
        }

        /// <summary>
        /// Runs on a pool thread so the blocking WaitForExit never holds up the UI.
        /// </summary>
        private void WaitMainProcessExit(int mainProcessId)
        {
            Task.Run(() =>
            {
                try
                {
                    // 等待主进程退出
                    // 当主程序退出后 Process.GetProcessById 会发生异常
                    var mainproc = Process.GetProcessById(mainProcessId);
                    mainproc?.WaitForExit();
                }
                catch (Exception)
                {
                    // ignore
                }
                // Reached both after a normal wait and when GetProcessById throws, for example
                // because the id no longer exists, so a missing launcher ends this process at
                // once.
                Environment.Exit(0);
            });
        }
    }
}
