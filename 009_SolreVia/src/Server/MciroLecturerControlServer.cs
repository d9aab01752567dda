/*
 * Controls two external processes, "MicroLecturer" and "ResourcesUpload", through window messages,
 * and launches them when they are absent. Every command method except NoteMicroLecturer starts a
 * new thread, which replaces t1, and looks the process up by name. It then posts WM_MICMSGREF with
 * a command number in wParam and the text "1" in a CopyDataStruct. The target handle is read from
 * microconfig.ini under roaming ApplicationData, with a search by window title as the fallback.
 * The Setup methods start the app with an argument only when no process of that name runs.
 * GetMicroLecturerRecordStatus uses the blocking SendMessage to read a reply. The try blocks
 * swallow exceptions, and callbacks run on the worker thread.
 */
using MediaInfoDotNet;
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using SolreVia.Common;

namespace SolreVia.Server
{
    public class MciroLecturerControlServer
    {
        /// <summary>
        /// Invoked with true from the worker thread after the suspend, continue, stop, hide and
        /// both capture commands. Only the two capture commands check it for null first.
        /// </summary>
        public /* delegate */ Action<bool> M_Action_Progress;
        /// <summary>
        /// Receives Constant.IsRecord from GetMicroLecturerRecordStatus's worker thread once the
        /// check ends, whether or not it succeeded.
        /// </summary>
        public /* delegate */ Action<bool> M_Action_IsRecord;
        /// <summary>
        /// 线程
        /// </summary>
        Thread t1;
        // API定义/*窗口消息定位类 即哪个窗口要接受修改  ,更改方式就是接受windows消息 然后处理den*/
        public const int WM_MICMSGREF = 0xFBB;

        #region 引入依赖 for操作

        //发送信息到指定的窗口的windows消息队列上
        [DllImport("User32.dll", EntryPoint = "SendMessage")]
        private static extern int SendMessage(IntPtr hWnd,           // 信息发往的窗口的句柄
                    int Msg,           // 消息ID
                    int wParam,        // 参数1
                    ref CopyDataStruct lParam         // 参数2
        );

        /// <summary>
        /// Queues the message and returns at once without waiting for the target window to handle
        /// it; the private overload that takes a window name wraps this call.
        /// </summary>
        [DllImport("User32.dll", EntryPoint = "PostMessage")]
        public static extern int PostMessage(
            IntPtr hWnd,         // 接收该消息的窗口的句柄
            int Msg,            // 消息类型
            int wParam,        // 指定附加的消息指定信息
            ref CopyDataStruct lParam         // 参数2
        );
        /// <summary>
        ///SetForegroundWindow:设置此窗口为活动窗口。
        /// </summary>
        /// <param name="hwnd"></param>
        [DllImport("user32.dll", EntryPoint = "SetForegroundWindow")]
        public static extern void SetForegroundWindow(IntPtr hwnd);

        /// <summary>
        /// ShowWindow：设置窗口的显示状态。
        ///cmdShow:=0:关闭,=1:按原状态显示,=2:最小化,=3:最大化，=5:按原状态显示
        /// </summary>
        /// <param name="hwnd"></param>
        /// <param name="nCmdShow"></param>
        /// <returns></returns>
        [DllImport("user32.dll", EntryPoint = "ShowWindow")]
        public static extern int ShowWindow(IntPtr hwnd, int nCmdShow);

        /// <summary>
        /// 找父窗口
        /// lpClassName窗口类名，如果仅指定lpClassName (即lpWindowName参数为NULL)，则查找符合窗口类名的第一个顶层窗口。
        ///lpWindowName窗口标题名，如果仅指定lpWindowName (即lpClassName参数为NULL)，则查找符合
        // 窗口标题名的第一个顶层窗口。
        /// </summary>
        /// <param name="lpClassName"></param>
        /// <param name="lpWindowName"></param>
        /// <returns></returns>
        [DllImport("User32.dll", EntryPoint = "FindWindow")]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
        #endregion

        //用来做参数传递的结构
        public struct CopyDataStruct
        {
            public IntPtr dwData;
            public int cbData;
            /// <summary>
            /// lpData is passed as a pointer to a null-terminated ANSI copy of the string, which is
            /// why cbData counts Encoding.Default bytes plus one.
            /// </summary>
            [MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)]
            public string lpData;
        }

        /// <summary>
        /// Posts 1067 once for each process named "MicroLecturer". With none running nothing is
        /// posted, but M_Action_Progress(true) is still called.
        /// </summary>
        public void SuspendRcord()
        {
            t1 = new Thread(() =>
            {
                try
                {
                    foreach (Process process in Process.GetProcessesByName("MicroLecturer"))
                    {
                        PostMessage("MicroLecturer", "1", 1067);
                    }
                    M_Action_Progress(true);
                }
                catch
                {
                }
            });
            t1.Start();
        }

        /// <summary>
        /// Same flow as SuspendRcord, with command 1066.
        /// </summary>
        public void ContinueRcord()
        {
            t1 = new Thread(() =>
            {
                try
                {
                    foreach (Process process in Process.GetProcessesByName("MicroLecturer"))
                    {
                        PostMessage("MicroLecturer", "1", 1066);
                    }
                    M_Action_Progress(true);
                }
                catch
                {
                }
            });
            t1.Start();
        }

        /// <summary>
        /// Same flow as SuspendRcord, with command 1068.
        /// </summary>
        public void StopRcord()
        {
            t1 = new Thread(() =>
            {
                try
                {
                    foreach (Process process in Process.GetProcessesByName("MicroLecturer"))
                    {
                        PostMessage("MicroLecturer", "1", 1068);
                    }
                    M_Action_Progress(true);
                }
                catch
                {
                }
            });
            t1.Start();
        }

        /// <summary>
        /// Posts the caller's number as wParam and reports nothing back.
        /// </summary>
        public void ShowMicroLecturer(int message)
        {
            t1 = new Thread(() =>
            {
                try
                {
                    foreach (Process process in Process.GetProcessesByName("MicroLecturer"))
                    {
                        PostMessage("MicroLecturer", "1", message);
                    }
                }
                catch
                {
                }
            });
            t1.Start();
        }

        /// <summary>
        /// Targets "ResourcesUpload" through PostUploadToolMessage, so it uses the IssueCfg handle
        /// from the ini file instead of the record handle.
        /// </summary>
        public void ShowVideoUploadApp(int message)
        {
            t1 = new Thread(() =>
            {
                try
                {
                    foreach (Process process in Process.GetProcessesByName("ResourcesUpload"))
                    {
                        PostUploadToolMessage("ResourcesUpload", "1", message);
                    }
                }
                catch
                {
                }
            });
            t1.Start();
        }

        /// <summary>
        /// Posts 6, then calls the progress callback only if one is set.
        /// </summary>
        public void ShowCameraChaptureForm()
        {
            t1 = new Thread(() =>
            {
                try
                {
                    foreach (Process process in Process.GetProcessesByName("MicroLecturer"))
                    {
                        PostMessage("MicroLecturer", "1", 6);
                    }
                    if (M_Action_Progress != null)
                    {
                        M_Action_Progress(true);
                    }

                }
                catch
                {
                }
            });
            t1.Start();
        }

        /// <summary>
        /// 做题发起拍照
        /// </summary>
        public void CourseTestShowCameraChaptureForm()
        {
            // Same as ShowCameraChaptureForm, with command 9.
            t1 = new Thread(() =>
            {
                try
                {
                    foreach (Process process in Process.GetProcessesByName("MicroLecturer"))
                    {
                        PostMessage("MicroLecturer", "1", 9);
                    }
                    if (M_Action_Progress != null)
                    {
                        M_Action_Progress(true);
                    }

                }
                catch
                {
                }
            });
            t1.Start();
        }

        /// <summary>
        /// Posts 2 without any callback.
        /// </summary>
        public void ShowCameraForm()
        {
            t1 = new Thread(() =>
            {
                try
                {
                    foreach (Process process in Process.GetProcessesByName("MicroLecturer"))
                    {
                        PostMessage("MicroLecturer", "1", 2);
                    }
                }
                catch
                {
                }
            });
            t1.Start();
        }

        /// <summary>
        /// Posts 3, then reports progress.
        /// </summary>
        public void HideCameraForm()
        {
            t1 = new Thread(() =>
            {
                try
                {
                    foreach (Process process in Process.GetProcessesByName("MicroLecturer"))
                    {
                        PostMessage("MicroLecturer", "1", 3);
                    }
                    M_Action_Progress(true);
                }
                catch
                {
                }
            });
            t1.Start();
        }

        /// <summary>
        /// Posts 4, with no callback.
        /// </summary>
        public void CloseMicroLecturer()
        {
            t1 = new Thread(() =>
            {
                try
                {
                    foreach (Process process in Process.GetProcessesByName("MicroLecturer"))
                    {
                        PostMessage("MicroLecturer", "1", 4);
                    }
                }
                catch
                {
                }
            });
            t1.Start();
        }

        /// <summary>
        /// Unlike the other commands, this runs on the caller's thread, so the ini read and
        /// FindWindow happen before it returns; it posts 8 to the upload tool.
        /// </summary>
        public void NoteMicroLecturer()
        {
            try
            {
                foreach (Process process in Process.GetProcessesByName("ResourcesUpload"))
                {
                    PostUploadToolMessage("ResourcesUpload", "1", 8);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Posts 1088, with no callback.
        /// </summary>
        public void Upload()
        {
            t1 = new Thread(() =>
            {
                try
                {
                    foreach (Process process in Process.GetProcessesByName("MicroLecturer"))
                    {
                        PostMessage("MicroLecturer", "1", 1088);
                    }
                }
                catch
                {
                }
            });
            t1.Start();
        }

        /// <summary>
        /// Starts appPath with commonStr as its argument only when no "MicroLecturer" process
        /// exists; a running copy receives neither a new process nor a message.
        /// </summary>
        public void SetupMicroLecturer(string appPath, string commonStr)
        {
            t1 = new Thread(() =>
            {
                try
                {
                    if (Process.GetProcessesByName("MicroLecturer").Length == 0)
                    {
                        ApplicationHelper.StartApp(appPath, commonStr);
                    }
                }
                catch
                {
                }
            });
            t1.Start();
        }
        /// <summary>
        /// Same guard as SetupMicroLecturer, applied to "ResourcesUpload".
        /// </summary>
        public void SetupResourcesUpload(string appPath, string commonStr)
        {
            t1 = new Thread(() =>
            {
                try
                {
                    if (Process.GetProcessesByName("ResourcesUpload").Length == 0)
                    {
                        ApplicationHelper.StartApp(appPath, commonStr);
                    }
                }
                catch
                {
                }
            });
            t1.Start();
        }

        /// <summary>
        /// This method and the next three pass fixed arguments instead of commonStr: "setup",
        /// "camera", "cameraCapture" and "CoursrTestCamera"; each starts the app only when it is
        /// not already running.
        /// </summary>
        public void InitSetupMicroLecturer(string appPath)
        {
            t1 = new Thread(() =>
            {
                try
                {
                    if (Process.GetProcessesByName("MicroLecturer").Length == 0)
                    {
                        ApplicationHelper.StartApp(appPath, "setup");
                    }
                }
                catch
                {
                }
            });
            t1.Start();
        }

        public void SetupMicroLecturerAndShowCamera(string appPath)
        {
            t1 = new Thread(() =>
            {
                try
                {
                    if (Process.GetProcessesByName("MicroLecturer").Length == 0)
                    {
                        ApplicationHelper.StartApp(appPath, "camera");
                    }
                }
                catch
                {
                }
            });
            t1.Start();
        }

        public void SetupMicroLecturerAndShowCameraCapture(string appPath)
        {
            t1 = new Thread(() =>
            {
                try
                {
                    if (Process.GetProcessesByName("MicroLecturer").Length == 0)
                    {
                        ApplicationHelper.StartApp(appPath, "cameraCapture");
                    }
                }
                catch
                {
                }
            });
            t1.Start();
        }

        /// <summary>
        /// 做题拍照
        /// </summary>
        /// <param name="appPath"></param>
        public void CoursrTestSetupMicroLecturerAndShowCameraCapture(string appPath)
        {
            t1 = new Thread(() =>
            {
                try
                {
                    if (Process.GetProcessesByName("MicroLecturer").Length == 0)
                    {
                        ApplicationHelper.StartApp(appPath, "CoursrTestCamera");
                    }
                }
                catch
                {
                }
            });
            t1.Start();
        }

        /// <summary>
        /// Reads RecordPath from the ini file, creating the ini folder when it is missing. It asks
        /// the process for its status only when that path is non-empty and the process is found.
        /// </summary>
        public void GetMicroLecturerRecordStatus()
        {
            t1 = new Thread(() =>
            {
                try
                {
                    string appdataPath = string.Empty;
                    string iniPath = string.Empty, recordDataPath = string.Empty;
                    appdataPath = $@"{Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)}\YNSoft\MicroLecturer\";
                    if (Directory.Exists(appdataPath))
                    {
                        iniPath = Path.Combine(appdataPath, @"microconfig.ini");
                        if (File.Exists(iniPath))
                        {
                            recordDataPath = OperateIniFile.ReadIniData("RecordCfg", "RecordPath", "", iniPath);
                        }
                    }
                    else
                    {
                        Directory.CreateDirectory(appdataPath);
                    }
                    bool IsOpen = ApplicationHelper.FindProc("MicroLecturer");
                    if (recordDataPath != "" & IsOpen)
                    {
                        // A reply of 101 or 102 sets Constant.IsRecord to true. Nothing here sets
                        // it to false, so any other reply, a missing window or an error leaves the
                        // earlier value in place.
                        int result = SendMessageReturnValue("MicroLecturer", "1", 5);
                        if (result == 101 || result == 102)
                            Constant.IsRecord = true;
                    }
                }
                catch
                {
                }
                // This call sits outside the try, so the current Constant.IsRecord is reported
                // even after a failure.
                M_Action_IsRecord(Constant.IsRecord);
            });
            t1.Start();
        }


        /// <summary>
        /// Blocking variant: SendMessage waits until the target window has processed the message.
        /// The handle comes from the ini value first and from a title search second.
        /// </summary>
        private void SendMessage(string windowName, string strMsg, int fromWindowHandler)
        {
            IntPtr MeetingMain_Handle = GetMicroLecturerWinHandle();
            if (MeetingMain_Handle == System.IntPtr.Zero)
                MeetingMain_Handle = FindWindow(null, windowName);
            if (MeetingMain_Handle != System.IntPtr.Zero)
            {
                CopyDataStruct cds; // COPYDATASTRUCT 的一个结构实例。
                cds.dwData = System.IntPtr.Zero;
                cds.lpData = strMsg;  //要发送的数据  消息
                //内容的长度不同部分数据发送出去就会失败
                cds.cbData = System.Text.Encoding.Default.GetBytes(strMsg).Length + 1;//获取发送数据的长度因为汉字占2个字节，计算长度的时候就要计算字符的实际内存大小  并转换成字节
                                                                                       //SendMessage返回值不为0即发送消息成功
                SendMessage(MeetingMain_Handle, WM_MICMSGREF, fromWindowHandler, ref cds);
            }
        }

        /// <summary>
        /// Resolves the target the same way as SendMessage, then queues the message. If neither the
        /// ini handle nor a window titled windowName exists, nothing is sent and no error is
        /// raised. For strMsg "1", cbData is 2: one byte plus the terminator.
        /// </summary>
        private void PostMessage(string windowName, string strMsg, int fromWindowHandler)
        {
            IntPtr MeetingMain_Handle = GetMicroLecturerWinHandle();
            if (MeetingMain_Handle == System.IntPtr.Zero)
                MeetingMain_Handle = FindWindow(null, windowName);
            if (MeetingMain_Handle != System.IntPtr.Zero)
            {
                CopyDataStruct cds; // COPYDATASTRUCT 的一个结构实例。
                cds.dwData = System.IntPtr.Zero;
                cds.lpData = strMsg;  //要发送的数据  消息
                //内容的长度不同部分数据发送出去就会失败
                cds.cbData = System.Text.Encoding.Default.GetBytes(strMsg).Length + 1;//获取发送数据的长度因为汉字占2个字节，计算长度的时候就要计算字符的实际内存大小  并转换成字节
                PostMessage(MeetingMain_Handle, WM_MICMSGREF, fromWindowHandler, ref cds);
            }
        }
        /// <summary>
        /// Same as PostMessage, except the handle comes from HandDataIssue in IssueCfg.
        /// </summary>
        private void PostUploadToolMessage(string windowName, string strMsg, int fromWindowHandler)
        {
            IntPtr MeetingMain_Handle = GetUploadToolWinHandle();
            if (MeetingMain_Handle == System.IntPtr.Zero)
                MeetingMain_Handle = FindWindow(null, windowName);
            if (MeetingMain_Handle != System.IntPtr.Zero)
            {
                CopyDataStruct cds; // COPYDATASTRUCT 的一个结构实例。
                cds.dwData = System.IntPtr.Zero;
                cds.lpData = strMsg;  //要发送的数据  消息
                //内容的长度不同部分数据发送出去就会失败
                cds.cbData = System.Text.Encoding.Default.GetBytes(strMsg).Length + 1;//获取发送数据的长度因为汉字占2个字节，计算长度的时候就要计算字符的实际内存大小  并转换成字节
                PostMessage(MeetingMain_Handle, WM_MICMSGREF, fromWindowHandler, ref cds);
            }
        }
        /// <summary>
        /// Returns IntPtr.Zero when the folder, the file or the value is missing, or when the value
        /// is "0". Otherwise it parses the value as a decimal Int32, so "132456" becomes handle
        /// 132456, while non-numeric text throws FormatException into the caller's try.
        /// </summary>
        private IntPtr GetMicroLecturerWinHandle()
        {

            IntPtr Wnd = IntPtr.Zero;
            string value = "0";
            string appdataPath = string.Empty;
            string iniPath = string.Empty;
            appdataPath = $@"{Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)}\YNSoft\MicroLecturer\";
            if (Directory.Exists(appdataPath))
            {
                iniPath = Path.Combine(appdataPath, @"microconfig.ini");
                if (File.Exists(iniPath))
                {
                    value = OperateIniFile.ReadIniData("RecordCfg", "HandData", "", iniPath);
                }
            }
            if (value != "0" && value != "")
            {

                int h = Convert.ToInt32(value);
                Wnd = new IntPtr(h);
            }

            return Wnd;
        }

        /// <summary>
        /// Same lookup as GetMicroLecturerWinHandle, but reads HandDataIssue from IssueCfg.
        /// </summary>
        private IntPtr GetUploadToolWinHandle()
        {

            IntPtr Wnd = IntPtr.Zero;
            string value = "0";
            string appdataPath = string.Empty;
            string iniPath = string.Empty;
            appdataPath = $@"{Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)}\YNSoft\MicroLecturer\";
            if (Directory.Exists(appdataPath))
            {
                iniPath = Path.Combine(appdataPath, @"microconfig.ini");
                if (File.Exists(iniPath))
                {
                    value = OperateIniFile.ReadIniData("IssueCfg", "HandDataIssue", "", iniPath);
                }
            }
            if (value != "0" && value != "")
            {
                int h = Convert.ToInt32(value);
                Wnd = new IntPtr(h);
            }

            return Wnd;
        }

        /// <summary>
        /// Returns 100 when no window has that title or an error occurs, and the target's reply
        /// otherwise. Unlike the other senders, it never consults the ini handle.
        /// </summary>
        private int SendMessageReturnValue(string windowName, string strMsg, int fromWindowHandler)
        {
            int result = 100;
            try
            {
                IntPtr MeetingMain_Handle = FindWindow(null, windowName);
                if (MeetingMain_Handle != System.IntPtr.Zero)
                {
                    CopyDataStruct cds; // COPYDATASTRUCT 的一个结构实例。
                    cds.dwData = System.IntPtr.Zero;
                    cds.lpData = strMsg;  //要发送的数据  消息
                                          //内容的长度不同部分数据发送出去就会失败
                    cds.cbData = System.Text.Encoding.Default.GetBytes(strMsg).Length + 1;//获取发送数据的长度因为汉字占2个字节，计算长度的时候就要计算字符的实际内存大小  并转换成字节
                                                                                           //SendMessage返回值不为0即发送消息成功
                    result = SendMessage(MeetingMain_Handle, WM_MICMSGREF, fromWindowHandler, ref cds);

                }
            }
            catch (Exception)
            {

            }
            return result;
        }
    }
}
