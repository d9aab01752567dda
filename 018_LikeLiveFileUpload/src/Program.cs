/*
 * Entry point of the upload helper, which another process starts with four arguments. It parses
 * the arguments and starts a watcher that exits this process once the launching process has
 * exited. It then builds the container, overwrites the service and H5 addresses in the loaded
 * config with the passed ones, gives the login data to the transfer factory, and starts the upload
 * cache. Console.ReadKey keeps the main thread alive.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;

using Autofac;

using CourseDesign.Common.Json;
using CourseDesign.IService;
using CourseDesign.Model;
using CourseDesign.Model.Config;
using CourseDesign.Service.Transfer;

namespace LikeLiveFileUpload;

class Program
{
    static void Main(string[] args)
    {
        Console.WriteLine("仿直播文件上传工具启动");
        // Missing or unparsable arguments end the process with exit code 0.
        if (!TryGetArgs(args, out var processId, out var serverUrl, out var h5Url, out var loginInfo))
        {
            Environment.Exit(0);
            return;
        }  
        WaitMainProcessExit(processId);

        var container = BuilderHelper.InitContainer();
        
        var configService = container.Resolve<IConfigService>();
        var appSetting = configService.GetConfig();
        appSetting.ServiceUrl = serverUrl;
        appSetting.H5Url = h5Url;

        var transferFactory = container.Resolve<TransferFactory>();
        transferFactory.SetLoginInfo(loginInfo);
        
        var uploadCache = container.Resolve<UploadCache>();
        uploadCache.Start();

        Console.ReadKey();
    }

    /// <summary>
    /// Expected order: args[0] is the launching process id, args[1] the H5 address, args[2] the
    /// service address and args[3] the login result JSON. Extra arguments are ignored. The JSON is
    /// parsed twice, once into the typed LoginResultParam and once as a plain object kept as
    /// LoginObject. Any exception, such as a non-numeric id, is printed and gives false.
    /// </summary>
    private static bool TryGetArgs(string[] args,out int processId, out string serverUrl, out string h5Url,out LoginInfo loginInfo)
    {
        processId = 0;
        loginInfo = null;
        serverUrl = null;
        h5Url = null;
        try
        {
            if (args.Length < 4)
            {
                return false;
            }

            processId = int.Parse(args[0]);
            h5Url = args[1];
            serverUrl = args[2];

            var param = args[3].JsonFromString<LoginResultParam>();
            var outer = args[3].JsonFromString<object>();
            loginInfo = new LoginInfo
            {
                Param = param,
                LoginObject = outer
            };
            
            return true;
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex);
            return false;
        }
    }

    /// <summary>
    /// The wait runs on a long-running task so Main can continue. If the process id is not found or
    /// the wait throws, the catch falls through and the tool exits at once.
    /// </summary>
    private static void WaitMainProcessExit(int mainProcessId)
    {
        Task.Factory.StartNew(() =>
        {
            try
            {
                var process = Process.GetProcessById(mainProcessId);
                process.WaitForExit();
                // Mono returns from WaitForExit at once for a process it did not start: wait until it has really gone
                while (!process.HasExited) System.Threading.Thread.Sleep(1000);
            }
            catch (Exception)
            {
            }
            
            Environment.Exit(0);
            return;
        }, TaskCreationOptions.LongRunning);
    }
}
