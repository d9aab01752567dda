/*
 * Downloads a URL to a local file on a background thread, resumes from a partial file when one
 * exists, and reports the outcome through M_Action_LoadComplete. DownloadFile starts a thread,
 * kept in t1 so Stop can abort it, and runs Download there. It passes the file name on success or
 * an empty string on any failure. Download takes one of two branches: an existing file is extended
 * with an HTTP Range request, and a missing one is created and filled from the start. The class
 * also declares Win32 window-message calls and a WM_COPYDATA sender that finds its window by
 * title.
 */
using System;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace SolreVia.Server
{
    public class SourcesDownloadServer
    {
        /// <summary>
        /// Called on the worker thread with the local path on success or "" on failure. Every path
        /// calls it without a null check, so it needs a handler before DownloadFile runs.
        /// </summary>
        public /* delegate */ Action<string> M_Action_LoadComplete;
        /// <summary>
        /// 线程
        /// </summary>
        Thread t1;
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

        //定义传递的消息结构
        public struct CopyDataStruct
        {
            public IntPtr dwData;
            public int cbData;
            [MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)]
            public string lpData;
        }

        /// <summary>
        /// Success needs a true result from Download and the file still present after a 400 ms
        /// pause. Each call replaces t1, so Stop reaches only the latest thread.
        /// </summary>
        public void DownloadFile(string url, string filename)
        {
            t1 = new Thread(() =>
            {
                try
                {
                    bool ok = Download(url, filename);
                    Thread.Sleep(400);
                    if (ok && File.Exists(filename))
                    {
                        M_Action_LoadComplete(filename);
                    }
                    else
                    {
                        M_Action_LoadComplete("");
                    }
                }
                catch (Exception)
                {
                    M_Action_LoadComplete("");
                }
            });
            t1.Start();
        }

        /// <summary>
        /// Returns true only when the read loop ends normally. Any exception, including a
        /// non-success HTTP status that makes GetResponse throw, gives false and leaves the partly
        /// written file on disk; a later call resumes from that file.
        /// </summary>
        public bool Download(string url, string localfile)
        {
            bool Flag = false;
            long SPosition = 0;

            //打开上次下载的文件或新建文件
            if (File.Exists(localfile))
            {
                // File.OpenWrite opens the file at position 0 without truncating it; the Seek from
                // the current position then moves to the end, so new bytes are appended.
                using (FileStream FStream_File = File.OpenWrite(localfile))
                {
                    //获取已经下载的长度
                    SPosition = FStream_File.Length;
                    FStream_File.Seek(SPosition, SeekOrigin.Current);

                    HttpWebRequest webRequest = null;
                    HttpWebResponse webResponse = null;
                    Stream WStream_File = null;
                    // DefaultConnectionLimit is a process-wide setting, so the value 200 set here
                    // applies to every later HTTP connection in the program.
                    try
                    {
                        //设置每个hostname 允许的最大连接数
                        System.Net.ServicePointManager.DefaultConnectionLimit = 200;
                        // Create a request for the specified remote file name
                        webRequest = (HttpWebRequest)WebRequest.Create(url);
                        // Timeout bounds GetResponse; reads from the body stream are governed by
                        // ReadWriteTimeout, which keeps its default.
                        webRequest.Timeout = 60000;//1min
                        // For example, a 1000-byte partial file sends "Range: bytes=1000-" so the
                        // server can return only the rest.
                        if (SPosition > 0)
                        {
                            webRequest.AddRange((int)SPosition);
                        }
                        webResponse = (HttpWebResponse)webRequest.GetResponse();
                        // A server that ignores the range replies with the whole body instead of
                        // 206 Partial Content. Truncating to zero and rewinding then rewrites the
                        // file from scratch instead of appending a full copy after the old bytes.
                        if (SPosition > 0 && webResponse.StatusCode != HttpStatusCode.PartialContent)
                        {
                            FStream_File.SetLength(0);
                            FStream_File.Seek(0, SeekOrigin.Begin);
                        }
                        WStream_File = webResponse.GetResponseStream();

                        // Read the file from the server & write to destination
                        // destination can be a file stream, memory stream etc...
                        byte[] btBuffer = new byte[512];
                        // Copies 512 bytes at a time until Read returns 0, which marks the end of
                        // the body.
                        int retval = WStream_File.Read(btBuffer, 0, btBuffer.Length);
                        while (retval > 0)
                        {
                            FStream_File.Write(btBuffer, 0, retval);
                            retval = WStream_File.Read(btBuffer, 0, btBuffer.Length);
                        }
                        Flag = true;
                    }
                    catch (Exception)
                    {
                        Flag = false;
                    }
                    finally
                    {
                        // Cleanup runs on both success and failure; the file stream closed here is
                        // disposed again by the enclosing using, and a second dispose has no
                        // effect.
                        if (WStream_File != null)
                            WStream_File.Close();
                        if (FStream_File != null)
                        {
                            FStream_File.Close();
                            FStream_File.Dispose();
                        }
                        if (webResponse != null) webResponse.Close();
                        if (webRequest != null) webRequest.Abort();
                    }
                }
            }
            else
            {
                // FileMode.Create makes a new empty file, and SPosition is 0 in this branch, so no
                // Range header is added and the full body is written.
                using (FileStream FStream_File = new FileStream(localfile, FileMode.Create))
                {
                    SPosition = 0;
                    HttpWebRequest webRequest = null;
                    HttpWebResponse webResponse = null;
                    Stream WStream_File = null;
                    try
                    {
                        //设置每个hostname 允许的最大连接数
                        System.Net.ServicePointManager.DefaultConnectionLimit = 200;
                        // Create a request for the specified remote file name
                        webRequest = (HttpWebRequest)WebRequest.Create(url);
                        webRequest.Timeout = 60000;//1min
                        //设置下载点
                        if (SPosition > 0)
                        {
                            webRequest.AddRange((int)SPosition);
                        }
                        // Get the data stream
                        //没有找到返回失败
                        webResponse = (HttpWebResponse)webRequest.GetResponse();
                        WStream_File = webResponse.GetResponseStream();

                        // Read the file from the server & write to destination
                        // destination can be a file stream, memory stream etc...
                        byte[] btBuffer = new byte[512];
                        int retval = WStream_File.Read(btBuffer, 0, btBuffer.Length);
                        while (retval > 0)
                        {
                            FStream_File.Write(btBuffer, 0, retval);
                            retval = WStream_File.Read(btBuffer, 0, btBuffer.Length);
                        }
                        Flag = true;
                    }
                    catch (Exception)
                    {
                        Flag = false;
                    }
                    finally
                    {
                        if (WStream_File != null)
                            WStream_File.Close();
                        if (FStream_File != null)
                        {
                            FStream_File.Close();
                            FStream_File.Dispose();
                        }
                        if (webResponse != null) webResponse.Close();
                        if (webRequest != null) webRequest.Abort();
                    }
                }
            }
            return Flag;
        }

        /// <summary>
        /// Aborts only the thread most recently started by DownloadFile; whatever had been written
        /// stays on disk for a later resume.
        /// </summary>
        public void Stop()
        {
            if(t1!=null)
            { 
                t1.Abort();
            }

        }

        /// <summary>
        /// Finds the window by title and sends WM_COPYDATA with wParam zero. It returns 0 on every
        /// path, including a null message or a missing window.
        /// </summary>
        private int SendMessage(string windowName, string strMsg)
        {
            int bResult = 0;
            if (strMsg == null)
                return 0;
            IntPtr MeetingMain_Handle = FindWindow(null, windowName);
            if (MeetingMain_Handle != System.IntPtr.Zero)
            {
                CopyDataStruct cds; // COPYDATASTRUCT 的一个结构实例。
                cds.dwData = System.IntPtr.Zero;
                cds.lpData = strMsg;  //要发送的数据  消息
                //内容的长度不同部分数据发送出去就会失败
                cds.cbData = System.Text.Encoding.Default.GetBytes(strMsg).Length + 1;//获取发送数据的长度因为汉字占2个字节，计算长度的时候就要计算字符的实际内存大小  并转换成字节
                int data = (int)IntPtr.Zero;
                SendMessage(MeetingMain_Handle, WM_COPYDATA, data, ref cds);
            }
            return bResult;
        }


    }
}
