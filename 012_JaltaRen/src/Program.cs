using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using Autofac;
using Autofac.Extras.CommonServiceLocator;
using CommonServiceLocator;
using Log.Common;
using Log.Common.Log4Net;

namespace JaltaRen
{
    /// <summary>
    /// PPT控制器：隐藏窗口“微讲师PPT控制器”接收白板用 WM_COPYDATA 发来的命令（ANSI字符串）
    /// </summary>
    public static class Program
    {
        public const string WindowTitle = "微讲师PPT控制器";
        private const int WM_COPYDATA = 0x004A;

        [StructLayout(LayoutKind.Sequential)]
        private struct CopyDataStruct
        {
            public IntPtr dwData;
            public int cbData;
            public IntPtr lpData;
        }

        [DllImport("User32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("User32.dll")]
        private static extern int SendMessage(IntPtr hWnd, int msg, int wParam, ref CopyDataStruct lParam);

        [STAThread]
        public static void Main()
        {
            var builder = new ContainerBuilder();
            builder.RegisterType<Log4NetLog>().As<ILog>().SingleInstance();
            var container = builder.Build();
            ServiceLocator.SetLocatorProvider(() => new AutofacServiceLocator(container));
            using (var window = new CommandWindow())
            {
                window.CreateHandle(new CreateParams { Caption = WindowTitle });
                Application.Run();
            }
        }

        /// <summary>
        /// 读出 WM_COPYDATA 的字符串并执行
        /// </summary>
        public static bool ReceiveCopyData(IntPtr lParam)
        {
            var data = Marshal.PtrToStructure<CopyDataStruct>(lParam);
            return HandleCommand(Marshal.PtrToStringAnsi(data.lpData));
        }

        /// <summary>
        /// 执行白板的命令，没有对应操作的命令返回false
        /// </summary>
        public static bool HandleCommand(string command)
        {
            PPTController.check();
            var args = command.Split('|');
            switch (args[0])
            {
                case "up":
                    PPTController.PPTPrePage();
                    return true;
                case "down":
                    PPTController.PPTNextPage();
                    return true;
                case "cursor":
                    PPTController.SetPPTCursor();
                    return true;
                case "play":
                    PPTController.StartPlay();
                    return true;
                case "stop":
                    PPTController.ClosePPT();
                    return true;
                case "savePPT":
                    // savePPT|saveFolder|pictureFolder|count|fileName；保存成功后通知白板（saveok），失败只记日志
                    try
                    {
                        LogHelper.Info("保存PPT文件：" + PPTFileSaver.SavePPT(args[1], args[2], int.Parse(args[3]), args[4]));
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Error("保存PPT文件失败：" + command, ex);
                        return true;
                    }
                    try
                    {
                        SendMessage("微讲师板书工具", "saveok");
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Error("通知白板保存完成失败", ex);
                    }
                    return true;
                default:
                    LogHelper.Info("PPT控制器没有对应的操作：" + command);
                    return false;
            }
        }

        /// <summary>
        /// 向指定标题的窗口发送 WM_COPYDATA 字符串（与白板相同的格式）
        /// </summary>
        public static int SendMessage(string windowTitle, string msg)
        {
            var hWnd = FindWindow(null, windowTitle);
            if (hWnd == IntPtr.Zero || msg == null)
                return 0;
            var bytes = Encoding.Default.GetBytes(msg + "\0");
            var cds = new CopyDataStruct { cbData = bytes.Length, lpData = Marshal.AllocHGlobal(bytes.Length) };
            try
            {
                Marshal.Copy(bytes, 0, cds.lpData, bytes.Length);
                return SendMessage(hWnd, WM_COPYDATA, 0, ref cds);
            }
            finally
            {
                Marshal.FreeHGlobal(cds.lpData);
            }
        }

        private class CommandWindow : NativeWindow, IDisposable
        {
            protected override void WndProc(ref Message m)
            {
                if (m.Msg == WM_COPYDATA)
                {
                    ReceiveCopyData(m.LParam);
                    m.Result = (IntPtr)1;
                    return;
                }
                base.WndProc(ref m);
            }

            public void Dispose()
            {
                DestroyHandle();
            }
        }
    }
}
