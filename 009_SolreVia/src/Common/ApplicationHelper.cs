/*
 * Static helpers for the tool: starting programs, checking processes, network and clock, making
 * thumbnails and video frames, cleaning file names and copying folders. The clock checks share
 * GetServerUtcTime, which reads the Date header of a HEAD request to Constant.RedirectUrl. That
 * field is filled at startup, so these checks work only after App_OnStartup.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;

namespace SolreVia.Common
{
    public static class ApplicationHelper
    {
        /// <summary>
        /// 启动程序
        /// </summary>
        public static void StartApp(string appPath, string arguments)
        {
            try
            {
                // The working directory is the program's own folder; failures are logged, never
                // thrown.
                Process.Start(new ProcessStartInfo(appPath, arguments) { WorkingDirectory = Path.GetDirectoryName(appPath) });
            }
            catch (Exception ex)
            {
                LogHelper.Error("启动程序失败：" + appPath, ex);
            }
        }

        /// <summary>
        /// 进程是否在运行
        /// </summary>
        public static bool FindProc(string processName)
        {
            // GetProcessesByName takes the name without the .exe extension.
            return Process.GetProcessesByName(processName).Length > 0;
        }

        /// <summary>
        /// 任一主机能 ping 通即联网，timeout 为往返毫秒数
        /// </summary>
        public static bool MyPing(string[] hosts, out int timeout)
        {
            timeout = 0;
            // Hosts are tried in order with a 3-second timeout each; an exception from one host
            // moves on to the next, and timeout stays 0 when none answers.
            foreach (var host in hosts)
            {
                try
                {
                    using (var ping = new Ping())
                    {
                        var reply = ping.Send(host, 3000);
                        if (reply?.Status == IPStatus.Success)
                        {
                            timeout = (int)reply.RoundtripTime;
                            return true;
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            return false;
        }

        /// <summary>
        /// 生成缩略图；mode 为 "Cut" 时按目标比例居中裁剪后缩放，否则拉伸到目标尺寸
        /// </summary>
        public static void MakeThumbnail(string originalImagePath, string thumbnailPath, int width, int height, string mode)
        {
            using (var original = Image.FromFile(originalImagePath))
            {
                var source = new Rectangle(0, 0, original.Width, original.Height);
                if (mode == "Cut")
                {
                    // Example: 1000×500 into 200×200 has ratio 2 > 1, so the source becomes 500
                    // wide starting at X 250, a centred square; integer division rounds down.
                    if ((double)original.Width / original.Height > (double)width / height)
                    {
                        source.Width = original.Height * width / height;
                        source.X = (original.Width - source.Width) / 2;
                    }
                    else
                    {
                        source.Height = original.Width * height / width;
                        source.Y = (original.Height - source.Height) / 2;
                    }
                }
                using (var bitmap = new Bitmap(width, height))
                using (var graphics = Graphics.FromImage(bitmap))
                {
                    graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    graphics.Clear(Color.Transparent);
                    graphics.DrawImage(original, new Rectangle(0, 0, width, height), source, GraphicsUnit.Pixel);
                    Directory.CreateDirectory(Path.GetDirectoryName(thumbnailPath));
                    // Written as JPEG whatever the extension of thumbnailPath; the folder is
                    // created first.
                    bitmap.Save(thumbnailPath, ImageFormat.Jpeg);
                }
            }
        }

        /// <summary>
        /// 用 ffmpeg 截取视频第1秒的画面
        /// </summary>
        public static void GetVideoPic(string videoPath, string picPath)
        {
            var ffmpeg = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ffmpeg.exe");
            // Uses ffmpeg.exe beside the program if present, else the one found on PATH; -y
            // overwrites picPath and -ss 1 seeks one second in.
            var info = new ProcessStartInfo(File.Exists(ffmpeg) ? ffmpeg : "ffmpeg", $"-y -ss 1 -i \"{videoPath}\" -vframes 1 \"{picPath}\"")
            {
                UseShellExecute = false,
                CreateNoWindow = true
            };
            using (var process = Process.Start(info))
            {
                // Waits at most 30 seconds; after that it returns while the process keeps running.
                process.WaitForExit(30000);
            }
        }

        /// <summary>
        /// 去掉文件名中不能用的字符
        /// </summary>
        public static string FilterChar(string text)
        {
            // Null gives an empty string.
            return new string((text ?? string.Empty).Where(c => !Path.GetInvalidFileNameChars().Contains(c)).ToArray());
        }

        /// <summary>
        /// 把目录复制到目标目录之下（保留目录名）
        /// </summary>
        public static void CopyFolder(string sourceFolder, string destParentFolder)
        {
            // Trailing slashes are trimmed so GetFileName returns the folder's name, not an empty
            // string.
            var dest = Path.Combine(destParentFolder, Path.GetFileName(sourceFolder.TrimEnd('\\', '/')));
            Directory.CreateDirectory(dest);
            foreach (var file in Directory.GetFiles(sourceFolder))
            {
                // Existing files are overwritten; subfolders recurse with this new folder as
                // parent.
                File.Copy(file, Path.Combine(dest, Path.GetFileName(file)), true);
            }
            foreach (var folder in Directory.GetDirectories(sourceFolder))
            {
                CopyFolder(folder, dest);
            }
        }

        /// <summary>
        /// 服务器的北京时间（取服务端应答的 Date）；取不到时用本机时间
        /// </summary>
        public static DateTime GetBeijingTime()
        {
            // Beijing time is UTC plus eight hours; with no server time the local UTC clock is
            // used.
            return (GetServerUtcTime() ?? DateTime.UtcNow).AddHours(8);
        }

        /// <summary>
        /// 本机时钟与服务器相差不超过15分钟（OSS 签名要求）
        /// </summary>
        public static bool IsBeijingTime()
        {
            var server = GetServerUtcTime();
            // When the server time can't be read this returns true, so the check passes.
            return server == null || Math.Abs((server.Value - DateTime.UtcNow).TotalMinutes) < 15;
        }

        private static DateTime? GetServerUtcTime()
        {
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(Constant.RedirectUrl);
                request.Method = "HEAD";
                request.Timeout = 5000;
                using (var response = GetResponse(request))
                {
                    var date = response.Headers[HttpResponseHeader.Date];
                    // DateTime.Parse gives local time for the header's date, converted back to UTC
                    // here.
                    return string.IsNullOrEmpty(date) ? (DateTime?)null : DateTime.Parse(date).ToUniversalTime();
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("获取服务器时间失败", ex);
                return null;
            }
        }

        private static WebResponse GetResponse(WebRequest request)
        {
            try
            {
                return request.GetResponse();
            }
            catch (WebException ex) when (ex.Response != null)
            {
                // An error status still returns its response, whose Date header is used; only
                // failures with no response throw.
                return ex.Response;
            }
        }
    }
}
