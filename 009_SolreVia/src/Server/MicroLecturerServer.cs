/*
 * Finds, starts and signals the external MicroLecturer process. Show uses a running process or
 * launches one with an argument, and otherwise sends a command to its window.
 * InitMicroLecturerProcess blocks a thread-pool thread on WaitForExit, then clears _microProcess
 * and raises ProcessExit. Messages resolve the window through TryGetMicroLecturerWinHandle, and
 * InitStatus reads the same ini file and queries the window for a ready state.
 */
using log4net;
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using MicroLecturerLive.IServices;
using System.Linq;
using SolreVia.Common;
using System.IO;
using Common.CommonLibrary;

namespace SolreVia.Server
{
    public class MicroLecturerServer
    {
        private readonly IConfigService _configService;
        private readonly string _microLecturerFilePath;
        private Process _microProcess;
        /// <summary>
        /// Id of the process a watcher is currently blocked on, or 0; changed with Interlocked so
        /// only one watcher waits per process.
        /// </summary>
        private int _waitingProcessId;

        /// <summary>
        /// Shared message id for posted and sent messages; the command itself travels as wParam.
        /// </summary>
        public const int WM_MICMSGREF = 0x0FC9;   //消息id
                                              
        private IntPtr _microLecturerHandel;
        public event Action ProcessExit;

        public MicroLecturerServer(IConfigService configService)
        {
            _configService = configService;
            _microLecturerFilePath = _configService.GetMicroLecturerFilePath();
            // Not awaited: after a one-second delay, the returned task attaches a watcher if the
            // process is already running.
            InitMicroLecturerProcess();//先检测系统当中是否存在微课宝的进程
        }

        /// <summary>
        /// 显示微课宝
        /// </summary>
        /// <param name="message">1显示 4关闭</param>
        /// <param name="argument">启动参数</param>
        public void Show(int message,string argument)
        {
            // The cached process is used first; the lookup by name runs only when nothing is
            // cached, and a found process gets a watcher that is not awaited.
            Process process = _microProcess;
            if (process == null)
            {
                process = GetProcess();
                if (process != null)
                {
                    _microProcess = process;
                    InitMicroLecturerProcess(process);
                }
            }

            //微课宝程序没起，启动它
            if (process == null)
            {
                // Nothing is sent to the window in this branch; the argument only reaches the
                // newly started program.
                StartMicroLecturerProcess(argument);
                return;
            }

            ShowMicroLecturer(message);
        }

        //显示微课宝4关闭
        public void ShowMicroLecturer(int message)
        {
            // Without a known process nothing is sent, so after a launch, messages are only
            // delivered once a watcher has set _microProcess.
            if (_microProcess == null)
            {
                return;
            }

            try
            {
                //窗口显示唤醒
                PostMessage(message);
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }

        public void CloseMicroLecturer()
        {
            ShowMicroLecturer(4);
        }

        /// <summary>
        /// 加载微课宝
        /// </summary>
        public async void StartMicroLecturerProcess(string argument)
        {
            try
            {
                ApplicationHelper.StartApp(_microLecturerFilePath, argument);
                await InitMicroLecturerProcess();
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }

        private async Task InitMicroLecturerProcess(Process process = null)
        {
            //等待1秒钟让微课程序启动
            await Task.Delay(1000).ConfigureAwait(false);

            if (process == null)
            {
                process = GetProcess();
            }

            _microProcess = process;
            if (process == null)
            {
                return;
            }

            // If a watcher already waits on this id, this call returns at once, so overlapping
            // calls from the constructor and Show raise ProcessExit only once.
            if (Interlocked.Exchange(ref _waitingProcessId, process.Id) == process.Id)
            {
                return;
            }

            process.WaitForExit();
            // Resets the slot to 0 only if it still holds this id, so a watcher registered for a
            // newer process is not erased.
            Interlocked.CompareExchange(ref _waitingProcessId, 0, process.Id);
            _microProcess = null;

            if (ProcessExit != null)
            {
                ProcessExit();
            }
        }

        private Process GetProcess()
        {
            return Process.GetProcessesByName("MicroLecturer").FirstOrDefault();
        }

        public Task<bool> InitStatus()
        {
            return Task.Run<bool>(() =>
            {
                string iniPath = string.Empty;
                string recordPath = string.Empty;
                string iniFolder = string.Format("{0}\\ElleTia\\MicroLecturer\\", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
                if (Directory.Exists(iniFolder))
                {
                    iniPath = Path.Combine(iniFolder, @"microconfig.ini");
                    if (File.Exists(iniPath))
                    {
                        recordPath = OperateIniFile.ReadIniData("RecordCfg", "RecordPath", "", iniPath);
                    }
                }
                else
                {
                    Directory.CreateDirectory(iniFolder);
                }
                bool flag = ApplicationHelper.FindProc("MicroLecturer");
                // The window is queried only when a recording path is configured and the process
                // runs; & evaluates both sides but gives the same result as &&.
                if (recordPath != "" & flag)
                {
                    var value = SendMessageReturnValue(5);
                    // Only replies of 101 or 102 count; -1 from a missing window handle or any
                    // other value gives false.
                    if (value == 101 || value == 102)
                    {
                        return true;
                    }
                }
                return false;
            });
        }

        /// <summary>
        /// 添加图片进微课播放，1为显示，2为隐藏，0为检测微课程序是否启动，3为添加图片进播放
        /// </summary>
        private void PostMessage(int fromWindowHandler)
        {
            IntPtr winHandel = IntPtr.Zero;

            if (!TryGetMicroLecturerWinHandle(out winHandel))
            {
                return;
            }

            string newAdd = "1";
            //C#往c++传string类型数据
            NativeMethods.CopyDataStruct cds;
            cds.dwData = IntPtr.Zero;
            cds.lpData = newAdd;
            // Byte length in the system default encoding plus one for the terminating null, so "1"
            // gives 2.
            cds.cbData = System.Text.Encoding.Default.GetBytes(newAdd).Length + 1;

            //向微课发起消息
            NativeMethods.PostMessage(winHandel, WM_MICMSGREF, fromWindowHandler, ref cds);
        }

        /// <summary>
        /// 获取微课宝句柄
        /// </summary>
        private bool TryGetMicroLecturerWinHandle(out IntPtr handel)
        {
            try
            {
                // Resolution order: a cached handle that still names a window, then a top-level
                // window titled MicroLecturer, then the handle value stored in the ini file.
                if (_microLecturerHandel != IntPtr.Zero && NativeMethods.IsWindow(_microLecturerHandel))
                {
                    handel = _microLecturerHandel;
                    return true;
                }

                _microLecturerHandel = NativeMethods.FindWindow(null, "MicroLecturer");
                if (_microLecturerHandel != IntPtr.Zero)
                {
                    handel = _microLecturerHandel;
                    return true;
                }

                _microLecturerHandel = GetHandel();
                if (_microLecturerHandel != IntPtr.Zero && NativeMethods.IsWindow(_microLecturerHandel))
                {
                    handel = _microLecturerHandel;
                    return true;
                }

                handel = default(IntPtr);
                return false;
            }
            catch(Exception ex)
            {
                handel = default(IntPtr);
                LogHelper.Error(ex);
                return false;
            }
        }

        private IntPtr GetHandel()
        {
            IntPtr winHandel = IntPtr.Zero;
            string handel = "0";
            string microIniFolderPath = string.Empty;
            string microIniFilePath = string.Empty;
            microIniFolderPath = string.Format("{0}\\ElleTia\\MicroLecturer\\", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));

            if (Directory.Exists(microIniFolderPath))
            {
                microIniFilePath = Path.Combine(microIniFolderPath, @"microconfig.ini");
                if (File.Exists(microIniFilePath))
                {
                    handel = OperateIniFile.ReadIniData("RecordCfg", "HandData", "", microIniFilePath);
                }
            }
            // Both "0" and empty mean no handle; a value such as "1312" is parsed as decimal and
            // used as the handle, and a non-numeric value throws into
            // TryGetMicroLecturerWinHandle's catch.
            if (handel != "0" && handel != "")
            {
                int mHWndValue = Convert.ToInt32(handel);
                winHandel = (IntPtr)mHWndValue;
            }
            return winHandel;
        }

        /// <summary>
        /// 发送消息获得返回值
        /// </summary>
        /// <param name="fromWindowHandler"></param>
        /// <returns></returns>
        private int SendMessageReturnValue(int fromWindowHandler)
        {
            IntPtr winHandel = IntPtr.Zero;

            if (!TryGetMicroLecturerWinHandle(out winHandel))
            {
                return -1;
            }

            // Unlike PostMessage, SendMessage waits until the window has handled the message and
            // returns its reply, which InitStatus checks against 101 and 102.
            string newAdd = "1";
            //C#往c++传string类型数据
            NativeMethods.CopyDataStruct cds;
            cds.dwData = IntPtr.Zero;
            cds.lpData = newAdd;
            cds.cbData = System.Text.Encoding.Default.GetBytes(newAdd).Length + 1;

            //向微课发起消息
            return NativeMethods.SendMessage(winHandel, WM_MICMSGREF, fromWindowHandler, ref cds);
        }
    }
}
