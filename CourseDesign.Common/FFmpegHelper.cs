using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace CourseDesign.Common
{
    /// <summary>
    /// 调用 ffmpeg：时长、转 m3u8、封面
    /// </summary>
    public static class FFmpegHelper
    {
        /// <summary> 视频时长（秒），取不到为0 </summary>
        public static async Task<decimal> GetDuration(string ffmpeg, string filePath)
        {
            var (_, output) = await Run(ffmpeg, $"-i \"{filePath}\"");
            var match = Regex.Match(output, @"Duration: (\d+):(\d+):(\d+(\.\d+)?)");
            if (!match.Success)
                return 0;
            return int.Parse(match.Groups[1].Value) * 3600 + int.Parse(match.Groups[2].Value) * 60
                + decimal.Parse(match.Groups[3].Value, CultureInfo.InvariantCulture);
        }

        /// <summary> 文件头是否为 mp4（第4字节起为 ftyp） </summary>
        public static bool CheckFileIsMp4(string filePath)
        {
            var head = new byte[8];
            using (var fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                if (fs.Read(head, 0, head.Length) < head.Length)
                    return false;
            }
            return head[4] == 'f' && head[5] == 't' && head[6] == 'y' && head[7] == 'p';
        }

        /// <summary> 转为 m3u8，返回索引文件与切片 </summary>
        public static async Task<(bool result, string index, string[] items)> ConvertToM3u8(string ffmpeg, string filePath, string name, string dir)
        {
            Directory.CreateDirectory(dir);
            var index = Path.Combine(dir, name + ".m3u8");
            var (code, _) = await Run(ffmpeg, $"-y -i \"{filePath}\" -c copy -f hls -hls_time 10 -hls_list_size 0 " +
                $"-hls_segment_filename \"{Path.Combine(dir, name + "_%05d.ts")}\" \"{index}\"");
            if (code != 0 || !File.Exists(index))
                return (false, null, null);
            var items = File.ReadAllLines(index).Where(line => line.EndsWith(".ts"))
                .Select(line => Path.Combine(dir, line)).ToArray();
            return (true, index, items);
        }

        /// <summary> 截取第1秒的画面为封面 </summary>
        public static async Task<bool> TryCreateCover(string ffmpeg, string filePath, string imgPath)
        {
            var (code, _) = await Run(ffmpeg, $"-y -ss 1 -i \"{filePath}\" -vframes 1 \"{imgPath}\"");
            return code == 0 && File.Exists(imgPath);
        }

        private static Task<(int code, string output)> Run(string ffmpeg, string arguments)
        {
            return Task.Run(() =>
            {
                var startInfo = new ProcessStartInfo(ffmpeg, arguments)
                {
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    RedirectStandardError = true,
                };
                using (var process = Process.Start(startInfo))
                {
                    var output = process.StandardError.ReadToEnd();
                    process.WaitForExit();
                    return (process.ExitCode, output);
                }
            });
        }
    }
}
