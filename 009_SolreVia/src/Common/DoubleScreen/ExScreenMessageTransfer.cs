/*
 * Relays JSON-serialized MessageInfo objects to a separate helper process over a named pipe, and
 * raises ReceiveMessage for messages that process sends back. Each send first calls
 * StartMessageTransfer. Under a one-slot semaphore, it reuses an existing pipe client, or finds or
 * launches the helper, derives the pipe name from its process id and connects. Pipe errors and
 * disconnects clear the shared client field, so the next send reconnects. Before a launch, the
 * helper executable is copied into a Program Files folder by an elevated batch script when it is
 * missing or its file version differs from the bundled copy.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using DoubleScreenTransferModel;
using Newtonsoft.Json;

namespace SolreVia.Common.DoubleScreen
{
    public class ExScreenMessageTransfer : IMessageTransfer
    {
        /// <summary>
        /// Created lazily by GetInstance; the constructor is private, so that is the only way to
        /// obtain an instance.
        /// </summary>
        private static ExScreenMessageTransfer _instance;

        /// <summary>
        /// Set under _slim in StartMessageTransfer and cleared from pipe callbacks, which is why
        /// readers use Volatile.Read and clearers Interlocked.Exchange.
        /// </summary>
        private NamedPipeWrapper.NamedPipeClient<string> _pipeClient;

        const String _transferFileName = "DoubleScreenHookCore.exe";
        /// <summary>
        /// Captured once; when false, SendAllowThreeFinger and SendNotSupportMoveWindow send
        /// nothing.
        /// </summary>
        readonly bool _isWin10;

        public event Action<MessageInfo> ReceiveMessage;

        public static ExScreenMessageTransfer GetInstance()
        {
            return _instance ?? (_instance = new ExScreenMessageTransfer());
        }

        private ExScreenMessageTransfer()
        {
            _isWin10 = ProcessHelper.GetIsWin10();
        }

        /// <summary>
        /// One-slot gate so concurrent sends cannot launch the helper or create a pipe client
        /// twice.
        /// </summary>
        private SemaphoreSlim _slim = new SemaphoreSlim(1, 1);

        public async Task SendMessage(MessageInfo info)
        {
            try
            {
                // Connects on demand; if starting fails, the error is logged there and the client
                // read below may be null, in which case the message is dropped without an
                // exception.
                await StartMessageTransfer();
                var sendStr = JsonConvert.SerializeObject(info);
                // Read once into a local because a pipe callback may null the field between the
                // check and the call.
                var client = Volatile.Read(ref _pipeClient);
                client?.PushMessage(sendStr);
            }
            catch (Exception e)
            {
                LogHelper.Error(e);
            }
        }

        public Task SendAllowThreeFinger(bool isAllow)
        {
            if (!_isWin10)
            {
                return Task.FromResult(false);
            }
            MessageInfo info = new MessageInfo()
            {
                Type = MessageType.AllowThreeFinger,
                AllowThreeFinger = isAllow
            };
            return SendMessage(info);
        }

        public Task SendNotSupportMoveWindow(Window window, bool isContinue=true)
        {
            if (!_isWin10)
            {
                return Task.FromResult(false);
            }
            // WindowInteropHelper gives a zero handle until the window's native handle exists, so
            // the window should already be shown.
            IntPtr hwnd = new WindowInteropHelper(window).Handle;
            // isContinue selects between the two message types; the handle travels as a 64-bit
            // number so it fits in JSON on either bitness.
            MessageInfo info = new MessageInfo()
            {
                Type = isContinue? MessageType.IsNotSupportForwardMoveEvent : MessageType.IsNotSupportForwardMoveEventV2,
                NotSupportMoveHWnd = hwnd.ToInt64()
            };
            return SendMessage(info);
        }

        private void NoticeMessage(string str)
        {
            try
            {
                // Malformed JSON from the helper is logged and does not raise ReceiveMessage.
                var info = JsonConvert.DeserializeObject<MessageInfo>(str);
                ReceiveMessage?.Invoke(info);
            }
            catch (Exception e)
            {
                LogHelper.Error(e);
            }
        }
        public async Task StartMessageTransfer()
        {
            await _slim.WaitAsync();
            try
            {
                // Already connected: the finally block still releases the gate.
                if (_pipeClient != null)
                {
                    return;
                }

                Process transferProcess = StartTransferProcess();
                // The pipe name embeds the helper's process id, so a reused running helper and a
                // freshly started one are both addressed by their own pipe.
                string key = GetTransferKey(transferProcess.Id);
                // Short pause giving the helper time to create its pipe server before the client
                // connects.
                await Task.Delay(50);
                LogHelper.Info("启动双大屏传输");
                _pipeClient = new NamedPipeWrapper.NamedPipeClient<string>(key);
                _pipeClient.Disconnected += PipeClientOnDisconnected;
                _pipeClient.ServerMessage += PipeClientOnServerMessage;
                _pipeClient.Error += PipeClientOnError;
                _pipeClient.Start();
                _pipeClient.WaitForConnection(5000);
                await Task.Delay(50);
            }
            catch (Exception e)
            {
                LogHelper.Error(e);
            }
            finally
            {
                _slim.Release();
            }
        }

        private void PipeClientOnError(Exception exception)
        {
            // Takes the client out atomically so only one caller stops it; the next send then
            // starts a fresh connection.
            var client = Interlocked.Exchange(ref _pipeClient, null);
            client?.Stop();
        }

        private void PipeClientOnServerMessage(NamedPipeWrapper.NamedPipeConnection<string, string> connection, string message)
        {
            //接收传输工具传过来的窗体操作消息
            NoticeMessage(message);
        }

        private void PipeClientOnDisconnected(NamedPipeWrapper.NamedPipeConnection<string, string> connection)
        {
            // Only clears the field; the next send reconnects.
            Interlocked.Exchange(ref _pipeClient, null);
        }

        private static String GetTransferKey(int id)
        {
            return string.Format("DoubleScreenHookCore_{0}", id);
        }

        private static Process StartTransferProcess()
        {
            var process = GetTransferProcess();
            if (process != null)
            {
                return process;
            }
            // No running helper was found, so the validated installed copy is launched with this
            // process's id as its only argument.
            return Process.Start(GetAndCopyValidTransferFile(), Process.GetCurrentProcess().Id.ToString());
        }

        public static Process GetTransferProcess()
        {
            string filePath = GetTransferFilePath();
            if (string.IsNullOrEmpty(filePath))
            {
                return null;
            }
            // Matches by executable name only, so any process with that name counts, whatever path
            // it runs from.
            Process process =
                Process.GetProcessesByName(Path.GetFileNameWithoutExtension(filePath))
                    .FirstOrDefault();
            return process;
        }

        private static string GetTransferFilePath()
        {
            return Path.Combine(GetTransferFileDir(), _transferFileName);
        }

        private static string GetTransferFileSrcDir()
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DoubleScreenHook");
        }

        private static string GetTransferCopyFilePath()
        {
            return Path.Combine(GetTransferFileSrcDir(), "Tools","copy.bat");
        }

        private static string GetTransferFileSrcName()
        {
            return Path.Combine(GetTransferFileSrcDir(), _transferFileName);
        }

        private static string GetTransferFileDir()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "ElleTia",
                "DoubleScreenHook");
        }

        public static string GetAndCopyValidTransferFile()
        {
            string destFilePath = GetTransferFilePath();
            // Missing target: copy. Present: compare the bundled and installed file versions and
            // copy only when they differ; a missing source gives a null version, which differs
            // from any non-null installed version.
            if (!File.Exists(destFilePath))
            {
                CopyTransferFile();
            }
            else
            {
                string srcFilePath = GetTransferFileSrcName();
                if (srcFilePath != destFilePath)
                {
                    string srcValidVersion = GetFileVersion(srcFilePath);
                    string destVersion = GetFileVersion(destFilePath);
                    if (srcValidVersion == destVersion)
                    {
                        return destFilePath;
                    }
                    CopyTransferFile();
                }
            }
            // The target path is returned whether or not the copy script succeeded.
            return destFilePath;
        }

        private static String GetFileVersion(string filePath)
        {
            if (!File.Exists(filePath))
            {
                return null;
            }
            var version = FileVersionInfo.GetVersionInfo(filePath);
            return version.FileVersion;
        }

        public static void CopyTransferFile()
        {
            ProcessAdmin(GetTransferCopyFilePath());
        }

        private static void InstallCert()
        {
            ProcessAdmin(Path.Combine(GetTransferFileSrcDir(), "Tools", "install.bat"));
        }

        private static void ProcessAdmin(string filePath)
        {
            // The runas verb starts the script elevated, with its window hidden.
            Process p = Process.Start(new ProcessStartInfo(filePath)
            {
                Verb = "runas",
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden
            });
            // Blocks until the script exits, so the copied file is in place before the caller
            // launches it.
            p.WaitForExit();
        }
    }
}
