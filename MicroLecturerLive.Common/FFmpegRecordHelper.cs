/*
 * Records a live stream to disk with an external ffmpeg process and keeps per-live state in a JSON
 * file in that live's folder. An instance owns one process at a time: Record starts a stream copy
 * into a new timestamped .flv segment, and Stop asks it to quit, so pausing and resuming leaves
 * several segments. The static members work on the same folder without an instance. They read and
 * write record.json and delete recordings, and TryGetLiveVideoPath joins the segments into one
 * .mp4, which is reused once it exists.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Common.CommonLibrary.Extensions;
using Common.Log;

namespace MicroLecturerLive.Common
{
    /// <summary>
    /// 用 ffmpeg 把直播的拉流地址录成本地视频（LiveRecord\{liveId}\{liveId}.flv），
    /// 并在同一目录的 record.json 里记下是否录制、直播名称和上传完成后待提交的数据
    /// </summary>
    public class FFmpegRecordHelper
    {
        public static string RecordDir { get; set; } = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LiveRecord");

        private readonly string _ffmpegPath;
        private readonly string _pullUrl;
        private readonly string _liveId;
        /// <summary>
        /// Current ffmpeg process; null before the first Record and right after Stop.
        /// </summary>
        private Process _process;

        public FFmpegRecordHelper(string ffmpegPath, string pullUrl, string liveId, string name)
        {
            _ffmpegPath = ffmpegPath;
            _pullUrl = pullUrl;
            _liveId = liveId;
            // An existing record keeps its IsRecord flag and UploadRequestData; only a new record
            // defaults IsRecord to true. The name is overwritten either way, and writing also
            // creates the live's folder.
            var info = ReadInfo(liveId) ?? new RecordInfo { IsRecord = true };
            info.Name = name;
            WriteInfo(liveId, info);
        }

        /// <summary>
        /// 开始录制（追加到新的分段文件）
        /// </summary>
        public void Record()
        {
            // A process that is still running makes this a no-op, so repeated calls never start
            // two ffmpeg processes for one instance.
            if (_process != null && !_process.HasExited)
                return;
            var dir = GetDir(_liveId);
            // The 14-digit local timestamp makes ordinal sorting match start order, which the
            // merge relies on. Two starts within the same second would share a name, and -y would
            // overwrite the first.
            var part = Path.Combine(dir, $"{_liveId}_{DateTime.Now:yyyyMMddHHmmss}.flv");
            // -c copy stores the stream without re-encoding. Standard input is redirected so that
            // Stop can send the quit key.
            _process = Process.Start(new ProcessStartInfo(_ffmpegPath, $"-y -i \"{_pullUrl}\" -c copy \"{part}\"")
            {
                UseShellExecute = false, RedirectStandardInput = true, CreateNoWindow = true
            });
        }

        /// <summary>
        /// 停止录制：让 ffmpeg 正常结束（q）
        /// </summary>
        public Task<bool> Stop()
        {
            // The field is cleared before the task runs, so Record can start a new segment while
            // the old process is still finishing.
            var process = _process;
            _process = null;
            return Task.Run(() =>
            {
                if (process == null || process.HasExited)
                    return true;
                process.StandardInput.Write("q");
                process.StandardInput.Flush();
                // ffmpeg gets 10 seconds to finalise the file after "q" and is then killed. The
                // result is true in every path, including when there was nothing to stop.
                if (!process.WaitForExit(10000))
                    process.Kill();
                return true;
            });
        }

        public static void SaveIsRecord(string liveId, bool isRecord, string name)
        {
            // Only the flag and name change; a saved UploadRequestData is kept.
            var info = ReadInfo(liveId) ?? new RecordInfo();
            info.IsRecord = isRecord;
            info.Name = name;
            WriteInfo(liveId, info);
        }

        /// <summary>
        /// 是否录制；没有记录时为 null
        /// </summary>
        public static bool? GetIsRecord(string liveId, out string name, out string dir)
        {
            var info = ReadInfo(liveId);
            name = info?.Name;
            // dir is filled even when no record exists.
            dir = GetDir(liveId);
            return info?.IsRecord;
        }

        /// <summary>
        /// 不录制的直播，删除它留下的文件
        /// </summary>
        public static void DeleteInvalidLiveVideoFile(string liveId)
        {
            // Only an explicit false deletes; null, meaning no record.json, leaves the folder
            // untouched.
            if (GetIsRecord(liveId, out _, out _) == false)
                DeleteLiveVideoFile(liveId, true);
        }

        /// <summary>
        /// 删除录像；isDeleteAll 时连记录一起删除
        /// </summary>
        public static void DeleteLiveVideoFile(string liveId, bool isDeleteAll)
        {
            var dir = GetDir(liveId);
            if (!Directory.Exists(dir))
                return;
            try
            {
                // Deleting the whole folder also removes record.json, so GetIsRecord returns null
                // afterwards. The other branch removes only .flv and .mp4 files and keeps
                // record.json and parts.txt.
                if (isDeleteAll)
                {
                    Directory.Delete(dir, true);
                    return;
                }
                foreach (var file in Directory.GetFiles(dir, "*.flv"))
                    File.Delete(file);
                foreach (var file in Directory.GetFiles(dir, "*.mp4"))
                    File.Delete(file);
            }
            catch (Exception ex)
            {
                // IO errors are logged, not rethrown, and files deleted before the error stay
                // deleted.
                ComLogHelper.Error(ex);
            }
        }

        /// <summary>
        /// 上传已完成、提交接口失败时，记下上传进程的通知，下次直接提交
        /// </summary>
        public static void SaveLiveVideoUploadRequestData(string liveId, string notifyStr)
        {
            // Without a record, this creates one with IsRecord true and no Name.
            var info = ReadInfo(liveId) ?? new RecordInfo { IsRecord = true };
            info.UploadRequestData = notifyStr;
            WriteInfo(liveId, info);
        }

        /// <summary>
        /// 读出待提交的上传数据；没有录制记录时为 null
        /// </summary>
        public static bool? TryGetLiveVideoUploadRequestData(string liveId, out string notifyStr)
        {
            var info = ReadInfo(liveId);
            notifyStr = info?.UploadRequestData;
            // True whenever a record exists, even when notifyStr comes back null, so callers must
            // check notifyStr as well.
            return info == null ? (bool?)null : true;
        }

        /// <summary>
        /// 录像的 mp4：不存在时用 ffmpeg 把各分段 flv 按时间顺序合成
        /// </summary>
        public static bool TryGetLiveVideoPath(string liveId, out string filePath, Func<string> getFFmpegPath)
        {
            var dir = GetDir(liveId);
            filePath = Path.Combine(dir, liveId + ".mp4");
            // An existing mp4 is returned as is, and getFFmpegPath is called only when a merge is
            // needed.
            if (File.Exists(filePath))
                return true;
            if (!Directory.Exists(dir))
                return false;
            var parts = Directory.GetFiles(dir, "*.flv");
            if (parts.Length == 0)
                return false;
            Array.Sort(parts, StringComparer.Ordinal);
            var list = Path.Combine(dir, "parts.txt");
            // One line per segment, such as file '<dir>\42_<stamp>.flv'. The -safe 0 option lets
            // the concat demuxer accept these absolute paths.
            File.WriteAllLines(list, Array.ConvertAll(parts, p => $"file '{p}'"));
            var process = Process.Start(new ProcessStartInfo(getFFmpegPath(), $"-y -f concat -safe 0 -i \"{list}\" -c copy \"{filePath}\"")
            {
                UseShellExecute = false, CreateNoWindow = true
            });
            // Waits with no time limit. A nonzero exit code or a missing output gives false, while
            // filePath still names where the mp4 would be.
            process.WaitForExit();
            return process.ExitCode == 0 && File.Exists(filePath);
        }

        private static string GetDir(string liveId) => Path.Combine(RecordDir, liveId);

        private static string GetInfoPath(string liveId) => Path.Combine(GetDir(liveId), "record.json");

        private static RecordInfo ReadInfo(string liveId)
        {
            var path = GetInfoPath(liveId);
            // Null when the live has no record.json.
            return File.Exists(path) ? File.ReadAllText(path).JsonDeserializeObject<RecordInfo>() : null;
        }

        private static void WriteInfo(string liveId, RecordInfo info)
        {
            Directory.CreateDirectory(GetDir(liveId));
            File.WriteAllText(GetInfoPath(liveId), info.JsonSerializeObject());
        }

        private class RecordInfo
        {
            public bool IsRecord { get; set; }
            public string Name { get; set; }
            public string UploadRequestData { get; set; }
        }
    }
}
