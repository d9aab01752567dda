/*
 * Runs a named-pipe server, named after the current process id, that exchanges JSON-serialized
 * MessageInfo objects with other programs. StartTransfer has to run before SendMessage, because it
 * is what creates the server that SendMessage pushes through. Incoming strings arrive on the
 * server's ClientMessage event and are deserialized. An Exit message ends the process; any other
 * message is raised through ReceiveMessage, and errors from parsing or from subscribers are logged
 * rather than thrown.
 */
using System;
using System.Diagnostics;
using System.IO.Pipes;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading.Tasks;
using DoubleScreenTransferModel;
using Newtonsoft.Json;
using NamedPipeWrapper;
using Log.Common;
using PipeAccessRights = System.IO.Pipes.PipeAccessRights;

namespace DoubleScreenHookCore
{
    public class MessageTransfer:IMessageTransfer
    {
        private NamedPipeServer<string> _server;

        /// <summary>
        /// 启动信息传输
        /// </summary>
        public void StartTransfer()
        {
            // For a process with id 4321 the name is "DoubleScreenHookCore_4321", so a client has
            // to know this process's id to connect.
            var pipeName = GetTransferKey();
            StartPipeServer(pipeName);
        }

        /// <summary>
        /// 接收其它程序传来的消息
        /// </summary>
        public event Action<MessageInfo> ReceiveMessage;

        /// <summary>
        /// 发送消息
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public async Task SendMessage(MessageInfo info)
        {
            var message = JsonConvert.SerializeObject(info);
            _server.PushMessage(message);
        }

        private void NoticeMessage(string str)
        {
            try
            {
                var info = JsonConvert.DeserializeObject<MessageInfo>(str);
                // An Exit message terminates the whole process with code 0 before any
                // ReceiveMessage subscriber sees it.
                if (info.Type == MessageType.Exit)
                {
                    Environment.Exit(0);
                    return;
                }
                ReceiveMessage?.Invoke(info);
            }
            catch (Exception e)
            {
                ConsoleHelper.Info(e.ToString());
            }
        }

        /// <summary>
        /// 获取关键字
        /// </summary>
        /// <returns></returns>
        private string GetTransferKey()
        {
            return $"DoubleScreenHookCore_{Process.GetCurrentProcess().Id}";
        }

        /// <summary>
        /// 启动监听管道
        /// </summary>
        /// <param name="pipeName"></param>
        private void StartPipeServer(string pipeName)
        {
            var service = new PipeSecurity();
            using (var identity = WindowsIdentity.GetCurrent())
            {
                // The only rule grants read/write to the current user's SID, so the pipe's access
                // list gives no entry to other accounts.
                service.SetAccessRule(new PipeAccessRule(identity.User, PipeAccessRights.ReadWrite, AccessControlType.Allow));
            }
            _server = new NamedPipeServer<string>(pipeName, service);
            // Handlers are attached before Start so they are in place when the server begins
            // accepting connections.
            _server.ClientMessage += ServerOnClientMessage;
            _server.Error += ServerOnError;
            _server.Start();
        }

        private void ServerOnError(Exception ex)
        {
            ConsoleHelper.Info(ex.ToString());
        }

        private void ServerOnClientMessage(NamedPipeConnection<string, string> connection, string message)
        {
            NoticeMessage(message);
        }
    }
}
