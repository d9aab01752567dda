/*
 * Starts or brings up the separate course-design program. Open looks for a running process whose
 * name matches the configured executable. If one is alive, it sends the text open over a named
 * pipe keyed by that process's id. Otherwise it launches the executable with the current process
 * id, two configured URLs and the login data as JSON. The executable path comes from the
 * courseDesignPath app setting, resolved against the application's base directory.
 */
using Common.Model.Login;
using Mvvm.Common;
using Newtonsoft.Json;
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using Autofac;
using Common.ServiceLocator;
using SolreVia.Common;
using SolreVia.Model;
using SolreVia.ViewModel.ControlModel;
using SolreVia.Views;

namespace SolreVia.ViewModel.PanelModel
{
    public class CourseDesignPanelModel : AbstractPanelModel
    {
        public override PanelType PanelType => PanelType.CourseDesign;

        protected override void Initialize()
        {
            base.Initialize();
            ToolTip = "创建与编辑课程知识内容体系";
            Content = "课程设计";
        }

        public override void Open(object param)
        {
            Process process = GetCourseDesignProcess();
            // A null process makes this null rather than false, so both a missing process and an
            // exited one take the launch branch.
            if (process?.HasExited == false)
            {
                Show(process);
            }
            else
            {
                OpenCourseDesignProcess(Constant.LoginParam);
            }
        }

        /// <summary>
        /// 打开课程设计窗口
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        private bool OpenCourseDesignProcess(LoginResultParam param)
        {
            try
            {
                string filePath = GetCourseDesignFilePath();
                // File.Exists returns false for a null path, so a missing courseDesignPath setting
                // also returns here.
                if (!File.Exists(filePath))
                {
                    return false;
                }

                int processId = Process.GetCurrentProcess().Id;
                string json = JsonConvert.SerializeObject(param);
                // Quotes inside the JSON are doubled so it stays one quoted argument after the
                // join below; for example {"a":1} is passed as "{""a"":1}".
                string[] paramArray = new[] { processId.ToString(), Constant.H5Url, Constant.RedirectUrl, json.Replace("\"", "\"\"") };
                string arguments = String.Join(" ", paramArray.Select(arg => "\"" + arg + "\""));
                Process.Start(filePath, arguments);
                return true;
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
                return false;
            }
        }


        /// <summary>
        /// 获取课程设计程序的文件路径
        /// </summary>
        /// <returns></returns>
        private static string GetCourseDesignFilePath()
        {
            string filePath = ConfigurationManager.AppSettings["courseDesignPath"];
            if (string.IsNullOrEmpty(filePath))
            {
                return null;
            }
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, filePath);
        }

        /// <summary>
        /// 获取打开课程设计的进程
        /// </summary>
        /// <returns></returns>
        public static Process GetCourseDesignProcess()
        {
            string filePath = GetCourseDesignFilePath();
            if (string.IsNullOrEmpty(filePath))
            {
                return null;
            }
            // Matched by file name only, so the first process with that name is taken.
            return Process.GetProcessesByName(Path.GetFileNameWithoutExtension(filePath)).FirstOrDefault();
        }

        private string GetCourseDesignPipeName(int processId)
        {
            return $"CourseDesign_{processId}";
        }

        private void Show(Process process)
        {
            // Runs off the calling thread because Connect can block for up to one second.
            Task.Run(() =>
            {
                try
                {
                    NamedPipeClientStream pipeClient =
                        new NamedPipeClientStream(".", GetCourseDesignPipeName(process.Id), PipeDirection.InOut);
                    // Connect throws TimeoutException when no server answers within a second; the
                    // catch below logs it.
                    pipeClient.Connect(1000);
                    if (!pipeClient.IsConnected)
                    {
                        LogHelper.Info("打开课程设计窗口，连接失败");
                        return;
                    }

                    byte[] buff = Encoding.UTF8.GetBytes("open");
                    pipeClient.Write(buff, 0, buff.Length);
                    pipeClient.Flush();
                    pipeClient.Dispose();
                }
                catch (Exception ex)
                {
                    LogHelper.Error(ex);
                }
            });
        }
    }
}
