/*
 * Listens on a named pipe so another process can bring this app's main window to the front. The
 * pipe name contains the current process id, so a client must know that id. For example, process
 * 4321 listens on "CourseDesign_4321". Each loop pass creates a pipe instance, waits for one
 * client and reads one message of at most 1024 bytes. If that message is exactly "open", the main
 * window is activated on the UI thread, and the instance is then disposed before the next pass.
 */
using System;
using System.Diagnostics;
using System.IO.Pipes;
using System.Security.AccessControl;
using System.Text;
using System.Windows;

namespace CourseDesign.Common
{
    public class JaldeLiaConnectServer
    {
        /// <summary>
        /// Start is async void and never returns to an awaiting caller. Everything up to the first
        /// ReadAsync, including the blocking WaitForConnection, runs on the thread that calls
        /// Start.
        /// </summary>
        public async void Start()
        {
            var pipeName = GetCourseDesignPipeName(Process.GetCurrentProcess().Id);
            PipeSecurity ps = new PipeSecurity();
            // Grants read and write access to the account named "Everyone", so processes under
            // other users can connect.
            ps.SetAccessRule(new PipeAccessRule("Everyone", PipeAccessRights.ReadWrite, AccessControlType.Allow));
            while (true)
            {
                try
                {
                    // Allows up to 10 server instances, uses message mode, and sets 1024-byte in
                    // and out buffers.
                    using (var pipeServer = new NamedPipeServerStream(pipeName,
                        PipeDirection.InOut,
                        10,
                        PipeTransmissionMode.Message,
                        PipeOptions.Asynchronous, 1024, 1024, ps))
                    {
                        pipeServer.WaitForConnection();
                        var bs = new byte[1024];
                        var read = await pipeServer.ReadAsync(bs, 0, bs.Length);
                        // Only the exact text "open" triggers anything. Other messages are
                        // ignored, and a message longer than 1024 bytes is judged on the first
                        // chunk read.
                        switch (Encoding.UTF8.GetString(bs, 0, read))
                        {
                            case "open":
                                ShowMainWindow();
                                break;
                        }
                    }
                }
                catch (Exception e)
                {
                    // Any error is printed and the loop goes on with a new pipe instance.
                    Console.WriteLine(e);
                }
            }
        }

        private string GetCourseDesignPipeName(int processId)
        {
            return $"CourseDesign_{processId}";
        }

        private void ShowMainWindow()
        {
            Application.Current.Dispatcher.Invoke(() =>
                                                  {
                                                      NativeMethods.ActivateWindow(Application.Current.MainWindow);
                                                  });
        }
    }
}
