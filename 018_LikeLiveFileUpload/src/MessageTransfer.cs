/*
 * Runs a named pipe server through which another process sends JSON commands and this process
 * sends back replies. Start opens the pipe under a name built from this process id. Each incoming
 * message is parsed into a LikeLiveTransferParam and raised through ReceiveParam. Send serializes
 * a parameter and pushes it to connected clients, and it does nothing until Start has created the
 * server.
 */
using System;
using System.Diagnostics;
using System.IO.Pipes;
using System.Security.AccessControl;
using System.Security.Principal;

using NamedPipeWrapper;

using CourseDesign.Common.Json;
using CourseDesign.Model;

using LikeLiveFileUpload.Model;

namespace LikeLiveFileUpload;

class MessageTransfer
{
    private readonly LoginInfo _loginInfo;

    private NamedPipeServer<string> _server;
    /// <summary>
    /// 接收到数据
    /// </summary>
    public event Action<LikeLiveTransferParam> ReceiveParam;
    
    public MessageTransfer(LoginInfo loginInfo)
    {
        _loginInfo = loginInfo;
    }

    public void Start()
    {
        var pipeName = GetTransferKey();

        StartPipeServer(pipeName);
    }

    public void Send(LikeLiveTransferParam param)
    {
        var str = param.JsonToString();
        _server?.PushMessage(str);
    }

    /// <summary>
    /// For example, process id 4321 gives "LikeLiveFileUpload_4321", so a client must know this
    /// process's id to connect.
    /// </summary>
    private string GetTransferKey()
    {
        var key = $"LikeLiveFileUpload_{Process.GetCurrentProcess().Id}";
        return key;
    }

    private void StartPipeServer(string pipeName)
    {
        // The rule gives the current Windows user read and write access to the pipe.
        var sec = new PipeSecurity();
        try
        {
            var currentUser = WindowsIdentity.GetCurrent().User;
            sec.SetAccessRule(new PipeAccessRule(currentUser, PipeAccessRights.ReadWrite, AccessControlType.Allow));
        }
        catch (NotImplementedException)
        {
            // Mono has no Windows user to grant the pipe to: it opens without the rule
            sec = null;
        }
            
        _server = new NamedPipeServer<string>(pipeName,sec);
        _server.ClientMessage += ServerOnClientMessage;
        _server.Error += ServerOnError;
        _server.Start();
    }

    private void ServerOnError(Exception ex)
    {
    }

    /// <summary>
    /// The raw text is echoed to the console first, and messages that do not deserialize to a
    /// parameter object are dropped.
    /// </summary>
    private void ServerOnClientMessage(NamedPipeConnection<string, string> connection, string message)
    {
        Console.WriteLine(message);
        var param = message.JsonFromString<LikeLiveTransferParam>();
        if (param == null)
        {
            return;
        }

        ReceiveParam?.Invoke(param);
    }
}
