/*
 * Manages the separate upload helper executable and a named-pipe client connected to it. The pipe
 * is created lazily on the first SendMessage. The helper is either found by its executable name or
 * started with this process's id, two configured URLs and the login JSON as arguments, and the
 * pipe name is built from the helper's process id. Replies are deserialised into
 * LikeLiveTransferParam and raised through ReceiveParam. On disconnect the client is dropped, so
 * the next send connects again; Stop closes the pipe and kills the helper.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Autofac;
using Common.CommonLibrary.Extensions;
using Common.Log;
using Common.Model.Login;
using Common.ServiceLocator;
using MicroLecturerLive.IServices;
using NamedPipeWrapper;
using MicroLecturerLive.Models.LikeLiveUpload;
using LikeLiveFileUpload.Model;

namespace MicroLecturerLive.ViewModel.Upload
{
    public class UploadMessageTransfer
    {
        /// <summary>
        /// Null until a connection is set up, and null again after a disconnect; its being null is
        /// what makes the next send reconnect.
        /// </summary>
        private NamedPipeClient<string> _pipeClient;

        private readonly object _startLock = new object();

        public event Action<LikeLiveTransferParam> ReceiveParam;

        public void Start()
        {
            // The returned ValueTask is discarded, so Start does not wait for the connection.
            StartMessageTransfer();
        }

        public void Stop()
        {
            _pipeClient?.Stop();
            // The helper is found by executable name, so the first running process with that name
            // is killed, whoever started it.
            GetTransferProcess()?.Kill();
        }

        public async void SendMessage(string message)
        {
            try
            {
                // Errors from starting the helper or connecting are logged here instead of thrown,
                // because the method is async void.
                await StartMessageTransfer();
                // If no helper could be started, the client stays null and the message is not
                // pushed.
                _pipeClient?.PushMessage(message);
                ComLogHelper.Info("发送消息到上传进程" + message);
            }
            catch (Exception exception)
            {
                ComLogHelper.Error(exception);
            }

        }

        private ValueTask StartMessageTransfer()
        {
            // Fast path without the lock. The check is repeated inside the lock so that concurrent
            // callers create only one client.
            if (_pipeClient != null)
            {
                return default;
            }

            return new ValueTask(Task.Run(() =>
            {
                lock (_startLock)
                {
                    if (_pipeClient != null)
                    {
                        return;
                    }

                    var sProcess = StartTransferProcess();
                    if (sProcess == null)
                    {
                        return;
                    }

                    // The pipe name comes from the helper's own process id, so a reused helper is
                    // reached through its own pipe.
                    var transferKey = GetTransferKey(sProcess.Id);
                    // 增加睡眠，防止未启动监听
                    System.Threading.Thread.Sleep(100);
                    _pipeClient = new NamedPipeClient<string>(transferKey);
                    _pipeClient.ServerMessage += PipeClientOnServerMessage;
                    _pipeClient.Disconnected += PipeClientOnDisconnected;
                    _pipeClient.Error += PipeClientOnError;
                    _pipeClient.Start();

                    // Waits up to five seconds for the connection, then carries on whether or not
                    // it connected.
                    _pipeClient.WaitForConnection(5000);
                    System.Threading.Thread.Sleep(50);
                }
            }));
        }

        private void PipeClientOnError(Exception exception)
        {
            ComLogHelper.Info($"上传进程处理异常：{exception}");
        }

        private void PipeClientOnServerMessage(NamedPipeConnection<string, string> connection, string message)
        {
            try
            {
                // With no subscribers the message is not even deserialised. Parse and handler
                // errors are caught and logged, so this callback never throws.
                if (ReceiveParam == null)
                {
                    return;
                }

                var param = message.JsonDeserializeObject<LikeLiveTransferParam>();
                ReceiveParam?.Invoke(param);
            }
            catch (Exception exception)
            {
                ComLogHelper.Error(exception);
            }
        }

        private void PipeClientOnDisconnected(NamedPipeConnection<string, string> connection)
        {
            // Unhooking and nulling the client lets the next SendMessage set up a fresh
            // connection.
            _pipeClient.ServerMessage -= PipeClientOnServerMessage;
            _pipeClient.Disconnected -= PipeClientOnDisconnected;
            _pipeClient.Stop();
            _pipeClient = null;
        }

        private static Process StartTransferProcess()
        {
            var filePath = GetTransferFilePath();
            if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
            {
                return null;
            }

            // The first running process with the same executable name is reused instead of
            // starting another one.
            var hasProcess = GetTransferProcess(filePath);
            if (hasProcess != null)
            {
                return hasProcess;
            }

            var processId = Process.GetCurrentProcess().Id;
            LoginInfo loginInfo = AutofacLocator.Current.Resolve<LoginInfo>();
            var configInfo = AutofacLocator.Current.Resolve<IConfigService>().GetConfig();
            var json = loginInfo.LoginJson;
            // The arguments are, in order, this process's id, the H5 URL, the service URL and the
            // login JSON. Each one is quoted, so spaces and quotes inside the JSON survive the
            // command line.
            var arguments = new[] {processId.ToString(), configInfo.H5Url, configInfo.ServiceUrl, json };
            var join = string.Join(" ", arguments.Select(QuoteArgument));
            //start
            var process = Process.Start(new ProcessStartInfo(filePath, join)
            {
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden
            });
            return process;
        }

        /// <summary>
        /// Quotes one argument by the Windows command-line convention. Backslashes stay literal
        /// unless they come before a quote or the end of the string. For example, a\"b becomes
        /// "a\\\"b", C:\dir\ becomes "C:\dir\\", and null becomes "".
        /// </summary>
        private static string QuoteArgument(string arg)
        {
            var builder = new StringBuilder("\"");
            var backslashes = 0;
            foreach (var c in arg ?? string.Empty)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }

                // A run of n backslashes before a quote becomes 2n+1 backslashes, so the quote
                // stays literal; before any other character the run is copied unchanged.
                builder.Append('\\', c == '"' ? backslashes * 2 + 1 : backslashes);
                builder.Append(c);
                backslashes = 0;
            }

            // Trailing backslashes are doubled so they do not escape the closing quote.
            builder.Append('\\', backslashes * 2);
            builder.Append('"');
            return builder.ToString();
        }

        private static Process GetTransferProcess()
        {
            var filePath = GetTransferFilePath();
            if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
            {
                return null;
            }

            return GetTransferProcess(filePath);
        }

        public static Process GetTransferProcess(string filePath)
        {
            var fileName = Path.GetFileNameWithoutExtension(filePath);
            var processesByName = Process.GetProcessesByName(fileName);
            return processesByName.FirstOrDefault();
        }

        private static string GetTransferFilePath()
        {
            var path = ConfigurationManager.AppSettings["likeLiveUploadPath"];
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }

            // The configured path is relative to the application base directory; if the setting is
            // missing, no helper can be found or started.
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path);
        }

        private static string GetTransferKey(int id)
        {
            return $"LikeLiveFileUpload_{id}";
        }
    }
}
