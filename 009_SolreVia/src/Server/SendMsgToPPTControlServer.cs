/*
 * Sends text commands to another process's window, found by title, with the standard WM_COPYDATA
 * message. Both public overloads hand the work to Task.Run and return at once. The enum overload
 * sends the action's ToString text, and the string overload sends the text as given. The private
 * SendMessage locates the window with FindWindow and blocks its pool thread until the target has
 * handled the message.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using SolreVia.Enum;

namespace SolreVia.Server
{
    public class SendMsgToPPTControlServer
    {
        // API定义/*窗口消息定位类 即哪个窗口要接受修改  ,更改方式就是接受windows消息 然后处理den*/
        public const int WM_COPYDATA = 0x004A;

        
        #region 引入依赖 for操作

        //发送信息到指定的窗口的windows消息队列上
        [DllImport("User32.dll", EntryPoint = "SendMessage")]
        private static extern int SendMessage(IntPtr hWnd,           // 信息发往的窗口的句柄
                    int Msg,           // 消息ID
                    int wParam,        // 参数1
                    ref CopyDataStruct lParam         // 参数2
        );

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
        /// <summary>
        /// FindWindowEx （父窗口句柄，子窗口起始句柄--传0则查找所有子窗口，类名，标题名）
        /// </summary>
        /// <param name="hwndParent"></param>
        /// <param name="hwndChildAfter"></param>
        /// <param name="lpszClass"></param>
        /// <param name="lpszWindow"></param>
        /// <returns></returns>
        [DllImport("user32.dll", EntryPoint = "FindWindowEx")]
        private static extern IntPtr FindWindowEx(IntPtr hwndParent, uint hwndChildAfter, string lpszClass, string lpszWindow);
        #endregion

        public struct CopyDataStruct
        {
            public IntPtr dwData;
            public int cbData;
            /// <summary>
            /// The fields follow COPYDATASTRUCT's order, and lpData is marshalled as a pointer to a
            /// null-terminated ANSI copy, so cbData counts Encoding.Default bytes plus one; a
            /// 4-character ASCII message gives 5.
            /// </summary>
            [MarshalAs(UnmanagedType.LPStr)]
            public string lpData;
        }
        /// <summary>
        /// The action travels as its ToString text, which for a defined enum member is the member
        /// name and for an undefined value is its number.
        /// </summary>
        public void SendMsgToPPTControl(PPTControlAction action)
        {
            Task.Run(() =>
            {
                SendMessage("微讲师PPT控制器",action.ToString());
            });
        }

        public void SendMsgToPPTControl(string msg)
        {
            Task.Run(() =>
            {
                SendMessage("微讲师PPT控制器", msg);
            });
        }

        /// <summary>
        /// A null message returns 0 before any lookup, and a missing window means nothing is sent.
        /// bResult is never reassigned, so every path returns 0 and the SendMessage result is not
        /// passed back.
        /// </summary>
        private int SendMessage(string windowName, string strMsg)
        {
            int bResult = 0;
            if (strMsg == null)
                return 0;
            System.IntPtr MeetingMain_Handle = FindWindow(null, windowName);
            if (MeetingMain_Handle != System.IntPtr.Zero)
            {
                CopyDataStruct cds; // COPYDATASTRUCT 的一个结构实例。
                cds.dwData = System.IntPtr.Zero;
                cds.lpData = strMsg;  //要发送的数据  消息
                //内容的长度不同部分数据发送出去就会失败
                cds.cbData = System.Text.Encoding.Default.GetBytes(strMsg).Length + 1;//获取发送数据的长度因为汉字占2个字节，计算长度的时候就要计算字符的实际内存大小  并转换成字节
                // wParam is zero, so the receiver of WM_COPYDATA gets no sender window handle.
                int data = (int)IntPtr.Zero;
                SendMessage(MeetingMain_Handle, WM_COPYDATA, data, ref cds);
            }
            return bResult;
        }

    }
}
