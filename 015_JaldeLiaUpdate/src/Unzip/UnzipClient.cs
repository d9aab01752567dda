/*
 * Client for a separate helper program, Unzip.exe, which performs file and process operations on
 * request over a named pipe. Start launches the helper elevated, passing this process id and a
 * fresh pipe name, then connects to it. Every later request is one JSON UnzipSendInfo written to
 * the pipe and one JSON UnZipReceiveInfo read back. The request methods turn a missing connection
 * or an exception into an UnZipReceiveInfo carrying the type and, for exceptions, the error text,
 * instead of throwing.
 */
using Log.Common;
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading.Tasks;
using JaldeLia.Update.Common;
using CourseDesign.Common.Json;
using UnzipModel;

namespace JaldeLia.Update.Unzip
{
    public class UnzipClient
    {
        /// <summary>
        /// Created by StartNamePipeClient and shared by all requests; it is null until Start has
        /// run.
        /// </summary>
        private NamedPipeClientStream _pipeClient;
        private readonly ILog _log;

        public UnzipClient(ILog log)
        {
            _log = log;
        }

        /// <summary>
        /// 连接命名管道
        /// </summary>
        /// <param name="pipeName"></param>
        /// <returns></returns>
        private async Task<bool> StartNamePipeClient(string pipeName)
        {
            // Gives the freshly launched helper time to create its pipe server before the first
            // attempt.
            await Task.Delay(200);// 延迟启动

            return await Task.Run(() =>
            {
                _pipeClient = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut);
                // Makes up to five one-second attempts, and a timeout moves to the next one. A
                // helper that never listens therefore yields false after about 5.2 seconds,
                // counting the initial delay.
                for (int i = 0; i < 5; i++)
                {
                    try
                    {
                        _pipeClient.Connect(1000);
                    }
                    catch (TimeoutException)
                    {
                        continue;
                    }
                    if (_pipeClient.IsConnected)
                    {
                        return true;
                    }
                }

                return false;
            });
        }

        /// <summary>
        /// 开启进程
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public Task<UnZipReceiveInfo> StartProgram(string fileName)
        {
            return HandelProgram(UnzipType.StartProgram, fileName);
        }

        /// <summary>
        /// 关闭进程
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public Task<UnZipReceiveInfo> KillProgram(string fileName)
        {
            return HandelProgram(UnzipType.KillProgram, fileName);
        }

        public Task<UnZipReceiveInfo> DeleteDir(string dir)
        {
            return HandelProgram(UnzipType.DeleteDir, dir);
        }

        private async Task<UnZipReceiveInfo> HandelProgram(UnzipType type, string fileName)
        {
            // With no connection, no request is sent, and the result carries only the operation
            // type.
            if (_pipeClient == null || !_pipeClient.IsConnected)
            {
                return new UnZipReceiveInfo()
                {
                    Type = type
                };
            }
            UnzipSendInfo sendInfo = new UnzipSendInfo()
            {
                Type = type,
                ProgramInfo = new ProgramInfo()
                {
                    FileName = fileName
                }
            };

            try
            {
                return await SendInfo(sendInfo);
            }
            catch (Exception ex)
            {
                return new UnZipReceiveInfo()
                {
                    Type = sendInfo.Type,
                    ErrorMsg = ex.ToString()
                };
            }
        }

        /// <summary>
        /// 启动
        /// </summary>
        public async Task<bool> Start()
        {
            // A random name per run gives each helper instance its own pipe.
            var pipeName = Guid.NewGuid().ToString("N");
            // The helper is launched first so that it can create the pipe server this method then
            // connects to.
            StartUnzipProgram(pipeName);
            return await StartNamePipeClient(pipeName);
        }

        private async Task<UnZipReceiveInfo> SendInfo(UnzipSendInfo info)
        {
            if (!_pipeClient.IsConnected)
            {
                return new UnZipReceiveInfo()
                {
                    Type = info.Type
                };
            }

            // Each request is one UTF-8 JSON message with no length prefix, and the helper's reply
            // is likewise read as a single message.
            string sendStr = info.JsonToString();
            byte[] writeBytes = Encoding.UTF8.GetBytes(sendStr);

            await _pipeClient.WriteAsync(writeBytes, 0, writeBytes.Length);
            await _pipeClient.FlushAsync();

            byte[] receiveBytes = new byte[1024 * 10];
            // A single read into a 10,240-byte buffer; only the bytes actually read are decoded
            // and parsed.
            int receiveCount = await _pipeClient.ReadAsync(receiveBytes, 0, receiveBytes.Length);
            return Encoding.UTF8.GetString(receiveBytes, 0, receiveCount).JsonFromString<UnZipReceiveInfo>();
        }

        public async Task<UnZipReceiveInfo> MoveFile(string srcPath, string dstPath)
        {
            UnzipSendInfo sendInfo = new UnzipSendInfo()
            {
                Type = UnzipType.MoveFile,
                FileMoveInfo = new FileMoveInfo()
                {
                    SrcPath = srcPath,
                    DstPath = dstPath
                }
            };

            try
            {
                var receiveInfo = await SendInfo(sendInfo);
                // A successful move is returned as is; the checks below only run on failure.
                if (receiveInfo.IsSuccess)
                {
                    return receiveInfo;
                }

                // 如果程序运行时拷贝失败，那么可能是文件存在，那么判断下文件是否存在,版本号是否完全一致
                if (!File.Exists(dstPath))
                {
                    return receiveInfo;
                }

                var srcInfo = new FileInfo(srcPath);
                var dstInfo = new FileInfo(dstPath);
                if (srcInfo.Length != dstInfo.Length)// 大小不一致
                {
                    return receiveInfo;
                }

                var srcVersion = FileVersionInfo.GetVersionInfo(srcPath);
                var dstVersion = FileVersionInfo.GetVersionInfo(dstPath);
                // FileVersionInfo reads the version resource. Files without one give a null
                // FileVersion, and two nulls compare equal.
                if (string.Compare(srcVersion.FileVersion, dstVersion.FileVersion, StringComparison.OrdinalIgnoreCase) != 0)// 版本号不相等
                {
                    return receiveInfo;
                }

                _log.Info($"文件{dstPath}拷贝失败，但是判断文件版本号和大小都没有变化，所以以拷贝成功处理");

                // The helper's reply object is reused with IsSuccess set to true, keeping its Type
                // and message.
                receiveInfo.IsSuccess = true;
                return receiveInfo;
            }
            catch (Exception ex)
            {
                return new UnZipReceiveInfo()
                {
                    Type = sendInfo.Type,
                    ErrorMsg = ex.ToString()
                };
            }
        }

        public async Task<UnZipReceiveInfo> ChangeVersionInfo(ChangeVersionInfo info)
        {
            UnzipSendInfo sendInfo = new UnzipSendInfo()
            {
                Type = UnzipType.ChangeVersion,
                ChangeVersionInfo = info
            };
            try
            {
                return await SendInfo(sendInfo);
            }
            catch (Exception ex)
            {
                return new UnZipReceiveInfo()
                {
                    Type = sendInfo.Type,
                    ErrorMsg = ex.ToString()
                };
            }
        }


        private void StartUnzipProgram(string pipeName)
        {
            var thisId = Process.GetCurrentProcess().Id;
            // The helper is expected next to this executable.
            var unzipExePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Unzip.exe");
            ProcessStartInfo processStartInfo = new ProcessStartInfo()
            {
                UseShellExecute = true,
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
                FileName = unzipExePath,
                Verb = "runas",
                Arguments = $"{thisId} {pipeName}",
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden
            };
            Process.Start(processStartInfo);
        }
    }
}
