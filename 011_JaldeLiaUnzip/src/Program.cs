using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace JaldeLia.Unzip
{
    class Program
    {
        static void Main(string[] args)
        {
            var (processId, name) = GetUpdateParam(args);

            if (!processId.HasValue || string.IsNullOrEmpty(name))
            {
                Console.WriteLine("参数无效，退出");
                return;
            }
            if (!StartUpdateProcessCheckTask(processId.Value))
            {
                Console.WriteLine("没有查找到父进程，退出");
                return;
            }
            Console.WriteLine("启动解压程序，开始启动通讯");

            UnzipServer unzipServer = new UnzipServer();
            unzipServer.StartServer(name, processId.Value);

            Console.ReadKey();
        }

        static (int? proId, string name) GetUpdateParam(string[] args)
        {
            if (args == null)
            {
                return default;
            }
            if (args.Length < 2)
            {
                return default;
            }
            if (!int.TryParse(args[0], out var proId))
            {
                return default;
            }


            return (proId, args[1]);
        }

        /// <summary>
        /// 检查father进程
        /// </summary>
        /// <param name="processId"></param>
        /// <returns></returns>
        static bool StartUpdateProcessCheckTask(int processId)
        {
            Process pro = null;

            try
            {
                pro = Process.GetProcessById(processId);
            }
            catch
            {
                pro = null;
            }

            if (pro == null)
            {
                return false;
            }
            Task.Run(() =>
            {
                pro.WaitForExit();
                Console.WriteLine("检测到父程序退出，当前程序也退出");
                Environment.Exit(0);
            });


            return true;
        }
    }
}
