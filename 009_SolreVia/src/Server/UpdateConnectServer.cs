/*
 * Runs an endless background loop on a named pipe. Each time a client connects and its first byte
 * is 1, Closed is invoked; the pipe is then disposed and a new one is created for the next client.
 * Closed runs on a thread-pool thread, not the UI thread.
 */
using System;
using System.IO.Pipes;
using System.Threading.Tasks;
using SolreVia.Common;

namespace SolreVia.Server
{
    /// <summary>
    /// 与升级程序的连接：升级程序要替换文件前通过命名管道发来关闭命令（1），收到后调用 Closed 关闭白板
    /// </summary>
    public class UpdateConnectServer
    {
        private const string _pipeName = "JaldeLiaUpdateConnect_2020-7-29_7A9E14FF-97B4-4949-B27F-666E0716EB31";
        private const int _closeWindowCommand = 1;

        public Action Closed { get; set; }

        public void StartTask()
        {
            Task.Run(async () =>
            {
                while (true)
                {
                    try
                    {
                        // Only one server instance is allowed, and each connection gets its own
                        // stream, which is disposed after a single byte is read.
                        using (var pipeServer = new NamedPipeServerStream(_pipeName, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous))
                        {
                            await pipeServer.WaitForConnectionAsync();
                            // ReadByte returns -1 if the client disconnects without writing, so
                            // nothing is invoked.
                            if (pipeServer.ReadByte() == _closeWindowCommand)
                            {
                                Closed?.Invoke();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Error(ex);
                        // Waiting one second after any failure keeps the retry loop from spinning.
                        await Task.Delay(1000);
                    }
                }
            });
        }
    }
}
