/*
 * Sends a text message to another top-level window, located by its title, using WM_COPYDATA.
 * SendMessage looks the window up with FindWindow, fills a CopyDataStruct and sends it
 * synchronously. If no window has that title, nothing is sent and no error is raised.
 */
using System;
using System.Runtime.InteropServices;

namespace CourseDesign.Common
{
    public class LinkHelper
    {
        public const int WM_COPYDATA = 0x4A;

        [StructLayout(LayoutKind.Sequential)]
        public struct CopyDataStruct
        {
            public IntPtr dwData;
            public int cbData;
            /// <summary>
            /// Marshalled as a null-terminated ANSI string, matching the byte count computed from
            /// Encoding.Default.
            /// </summary>
            [MarshalAs(UnmanagedType.LPStr)]
            public string lpData;
        }

        [DllImport("User32.dll", EntryPoint = "SendMessage")]
        private static extern int SendMessage(IntPtr hWnd, int Msg, int wParam, ref CopyDataStruct lParam);

        [DllImport("User32.dll", EntryPoint = "FindWindow")]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll", ExactSpelling = true, CharSet = CharSet.Auto)]
        public static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        public static extern void SetForegroundWindow(IntPtr hwnd);

        /// <summary>
        /// 激活窗口
        /// </summary>
        /// <param name="hwnd"></param>
        /// <param name="nCmdShow">显示命令  </param>
        /// <returns></returns>
        [DllImport("user32.dll")]
        public static extern int ShowWindow(IntPtr hwnd, int nCmdShow);

        public static void SendMessage(string strMsg, string windowName = "微讲师板书工具")
        {
            // A null message is dropped. An empty string still sends one byte, the terminator.
            if (null == strMsg) return;

            IntPtr RenaWindow = FindWindow(null, windowName);

            if (IntPtr.Zero != RenaWindow)
            {
                CopyDataStruct cds;
                cds.dwData = IntPtr.Zero;
                cds.lpData = strMsg;
                // The count is the ANSI byte length plus one for the terminating null. For
                // example, "abc" gives 4.
                cds.cbData = System.Text.Encoding.Default.GetBytes(strMsg).Length + 1;
                // This fixed value is sent as wParam along with the data.
                int Type = 1034;
                // 发送消息
                SendMessage(RenaWindow, WM_COPYDATA, Type, ref cds);
            }
        }
    }

}
