/*
 * Drives the file work of the updater: it reads the update mode from the arguments, finds or stops
 * copies of executables running from the main program's folder, downloads the package and unpacks
 * it into that folder. Every path is resolved against GetMainRunDir, the parent of the updater's
 * base directory. Stopping processes, clearing UpdateTemp and moving files can go through an
 * UnzipClient, whose results are checked through IsSuccess and ErrorMsg. Download and unzip report
 * a (success, error message) pair instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Log.Common;
using UnzipModel;
using JaldeLia.Update.Model;
using JaldeLia.Update.Unzip;

namespace JaldeLia.Update.Common
{
	static class UpdateHelper
    {
        /// <summary>
        /// 获得系统更新的类型
        /// </summary>
	    public static UpdateType GetUpdateType(this string[] args)
	    {
	        // Only an exact, case-sensitive ManualUpdate as the first argument gives Manual; null,
	        // empty or any other arguments give Auto.
	        if (args != null && args.Length >= 1 && args[0] == "ManualUpdate")
	        {
	            return UpdateType.Manual;
	        }

	        return UpdateType.Auto;
	    }

	    /// <summary>
	    /// The result is lazy: nothing is killed until it is enumerated. A process that is killed
	    /// and has exited is passed over, so only names with a process that could not be killed are
	    /// yielded.
	    /// </summary>
	    public static IEnumerable<string> KillProgram(string[] exeNames)
	    {
	        return HandelPrograms(exeNames, p =>
	        {
	            try
	            {
	                p.Kill();
	                p.WaitForExit();
	                return true;
	            }
	            catch (Exception)
	            {
	                return false;
	            }
	        });
	    }

	    /// <summary>
	    /// For each non-blank name that exists as a file in the main run directory, it takes the
	    /// processes with that file name minus extension. It keeps those whose executable path
	    /// equals the full path, ignoring case, and skips any whose path can't be read. A match
	    /// yields the name when killFunc is null or returns false, and then handling of that name
	    /// stops, so each name appears at most once.
	    /// </summary>
	    private static IEnumerable<string> HandelPrograms(string[] exeNames, Func<Process,bool> killFunc)
	    {
	        if (exeNames == null || !exeNames.Any())
	        {
	            yield break;
	        }

	        string mainDir = GetMainRunDir();
	        //获得正在运行的进程
	        foreach (var exeName in exeNames)
	        {
	            if (string.IsNullOrWhiteSpace(exeName))
	            {
	                continue;
	            }

	            string runProgram = Path.Combine(mainDir, exeName);
	            runProgram = Path.GetFullPath(runProgram);
	            if (!File.Exists(runProgram))
	            {
	                continue;
	            }

	            //获得同名的进程
	            var programByName = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(runProgram));
	            if (!programByName.Any())
	            {
	                continue;
	            }

	            //比较两个的路径是否相同
	            try
	            {
	            foreach (var process in programByName)
	            {
	                string processExePath = null;
	                try
	                {
	                    processExePath = process.GetExecutablePath();
	                }
	                catch
	                {
	                    continue;
	                }

	                if (string.Compare(processExePath, runProgram, StringComparison.OrdinalIgnoreCase) != 0)
	                {
	                    continue;
	                }

	                if (killFunc != null)
	                {
	                    var isSuccess = killFunc(process);
	                    if (isSuccess)
	                    {
	                        continue;
	                    }
	                }
	                
	                yield return exeName;
	                //有停止失败的程序就停（这是返回一个遍历器）
	                break;
	            }
	            }
	            finally
	            {
	                // Runs after the inner loop, after the break, or when the caller stops
	                // enumerating early, so every Process fetched for this name is disposed.
	                foreach (var item in programByName)
	                {
	                    item.Dispose();
	                }
	            }
	        }
	    }

        /// <summary>
        /// 通过远程进程关闭某个应用程序
        /// </summary>
	    public static async Task<IList<string>> KillProgramFormUnzip(this UnzipClient unzipClient, string[] exeNames)
	    {
            // Unlike KillProgram, this runs eagerly and sends the full path to the unzip client
            // one name at a time. Names with no file on disk are skipped, and the list holds the
            // names whose kill request failed.
            List<string> list = new List<string>();
            if (exeNames == null || !exeNames.Any())
	        {
	            return list;
	        }

	        string mainDir = GetMainRunDir();
	        //获得正在运行的进程
	        foreach (var exeName in exeNames)
	        {
	            if (string.IsNullOrWhiteSpace(exeName))
	            {
	                continue;
	            }

	            string runProgram = Path.Combine(mainDir, exeName);
	            runProgram = Path.GetFullPath(runProgram);
	            if (!File.Exists(runProgram))
	            {
	                continue;
	            }
	            
	            var deleteInfo = await unzipClient.KillProgram(runProgram);
	            if (!deleteInfo.IsSuccess)
	            {
	               list.Add(exeName);
                }
	        }
	        return list;
	    }

        public static IEnumerable<string> GetRunningPrograms(string[] exeNames)
	    {
	        // With no kill function, every name that has a process running from the main run
	        // directory is yielded.
	        return HandelPrograms(exeNames, null);
	    }

        /// <summary>
        /// 下载更新文件
        /// </summary>
        /// <param name="downloadUrl">更新文件的下载URL</param>
        /// <param name="filePath">下载文件到本地目录</param>
        /// <param name="fileSize">更新文件的大小</param>
        /// <param name="downloadProgress">下载文件的进度条</param>
        public static async Task<(bool, string)> DownloadUpdateFile(string downloadUrl, string filePath,long? fileSize, Action<int> downloadProgress = null)
        {
            try
            {
                await WebRequestHelper.DownloadFileAsync(downloadUrl, filePath, (downloadSize =>
                {
                    if (downloadProgress == null)
                    {
                        return;
                    }

                    // A missing size becomes 0, so GetProcessPercent reports 100 from the first
                    // chunk on.
                    var percent = GetProcessPercent(fileSize ?? 0, downloadSize);
                    downloadProgress(percent);
                }));
                return (true, null);
            }
            catch (Exception e)
            {
                // Any exception, including one from the progress callback, becomes a failure
                // carrying the URL and the full exception text.
                return (false, $"下载文件失败，url：{downloadUrl} errorMsg:{e}");
            }
        }

        /// <summary>
        /// The size check comes first, so 0 of 0 gives 100, and a non-positive total also gives
        /// 100, which avoids division by zero. Example: 50 of 200 gives 50*100/200 = 25, truncated
        /// toward zero.
        /// </summary>
        private static int GetProcessPercent(long totalSize,long curSize)
        {
            if (curSize >= totalSize)
            {
                return 100;
            }

            if (totalSize <= 0)
            {
                return 100;
            }

            return (int)(curSize * 100 / totalSize);
        }

        /// <summary>
        /// 解压文件
        /// </summary>
        /// <param name="unzipProgress">解压进度条，以及当前解压的文件目录</param>
        public static async Task<(bool, string)> UnzipFile(this UnzipClient unzipClient,string filePath,Action<int,string> unzipProgress)
        {
            // Steps run in order: pick a fresh folder beside the archive, clear UpdateTemp through
            // the client, extract, then move each extracted file into the main run directory. The
            // first failure returns its message and leaves files already moved in place. Thrown
            // exceptions, including GetUnzipDir's, become a failure as well.
            string unZipDir;
            try
            {
                if (!File.Exists(filePath))
                {
                    return (false, "解压时没有找到压缩文件");
                }

                //创建解压目录
                unZipDir = GetUnzipDir(filePath);
                
                //删除更新程序的临时目录
                var result = await DeleteUpdateSelfTempDir(unzipClient);
                if (!result.IsSuccess)
                {
                    return (false, result.ErrorMsg);
                }
                //解压文件
                await Task.Run(() => ZipFile.ExtractToDirectory(filePath, unZipDir));

                //获得解压后的文件路径
                string runDir = GetMainRunDir();
                var filePaths = Directory.GetFiles(unZipDir, ".", SearchOption.AllDirectories);
                //拷贝路径
                long cout = 0;
                // Regex.Escape makes the backslashes and dots of the path literal, and ^ anchors
                // the match at the start. Example: with unZipDir C:\App\Update\pkg0 and runDir
                // C:\App, C:\App\Update\pkg0\bin\a.dll becomes C:\App\bin\a.dll.
                string replaceRegexPattern = "^" + Regex.Escape(unZipDir);
                foreach (var oldFile in filePaths)
                {
                    string copyFilePath = Regex.Replace(oldFile, replaceRegexPattern, runDir);
                    var deleteResult = await unzipClient.MoveFile(oldFile, copyFilePath);
                    if (!deleteResult.IsSuccess)
                    {
                        return (false, deleteResult.ErrorMsg);
                    }

                    if (unzipProgress != null)
                    {
                        // Progress counts files, not bytes: the third of twelve files reports 25.
                        var percent = GetProcessPercent(filePaths.Length, ++cout);
                        unzipProgress(percent, copyFilePath);
                    }

                    await Task.Delay(10);//稍等一会，防止太快体验不好
                }

                return (true, null);
            }
            catch (Exception e)
            {
                return (false, $"解压文件失败：{e}");
            }
        }

        /// <summary>
        /// 获得解压目录
        /// </summary>
	    private static string GetUnzipDir(string filePath)
	    {
	        // Tries the archive's name plus 0 to 9 in the archive's folder, e.g. update.zip gives
	        // update0, then update1. An existing folder is deleted first; if that fails, the error
	        // is logged and the next index is tried. The path is returned without being created,
	        // and ten failures throw.
	        var directory = Path.GetDirectoryName(filePath);
	        var unZipFolderName = Path.GetFileNameWithoutExtension(filePath);

	        const int maxCout = 10;//最大循环次数
	        int i = 0;
	        for (; i < maxCout; i++)
	        {
	            var unzipDir = Path.Combine(directory, $"{unZipFolderName}{i}");
	            if (Directory.Exists(unzipDir))
	            {
	                try
	                {
	                    Directory.Delete(unzipDir, true);
	                }
	                catch (Exception e)
	                {
	                    LogHelper.Error($"获取解压目录时，判断解压目录已经存在，在删除这个目录时出现错误，这里只是记录错误，程序本身不抛出错误，错误目录:{unzipDir}", e, true);
	                    continue;
	                }
	            }
	            return unzipDir;
	        }

	        throw new DirectoryNotFoundException($"循环{i}次，都没有找到一个有效的解压目录。");
	    }

        /// <summary>
        /// 删除更新程序的临时目录
        /// </summary>
	    private static async Task<UnZipReceiveInfo> DeleteUpdateSelfTempDir(UnzipClient unzipClient)
	    {
	        // A missing folder sends nothing to the client and counts as success.
	        string updateTempDir = GetUpdateSelfTempDir();
            if (!Directory.Exists(updateTempDir))
	        {
	            return new UnZipReceiveInfo()
	            {
	                IsSuccess = true
	            };
	        }
	        return await unzipClient.DeleteDir(updateTempDir);
        }

        private static string GetUpdateSelfTempDir()
	    {
	        return Path.Combine(GetMainRunDir(), "UpdateTemp");
        }

	    /// <summary>
	    /// Only the value 1 marks a mandatory update.
	    /// </summary>
	    public static bool GetIsMustUpdate(this UpdateFileInfo info)
	    {
	        return info.IsMustUpdate == 1;
	    }

        /// <summary>
        /// 获得更新文件的目录
        /// </summary>
	    public static string GetUpdateDir()
	    {
	        return AppDomain.CurrentDomain.BaseDirectory;// 程序所在目录（Mono下主模块是运行时本身）
	    }

        /// <summary>
        /// 获得主程序的运行目录（这里假定更新程序在主程序下的一个子目录下）
        /// </summary>
	    public static string GetMainRunDir()
	    {
	        // Example: a base directory of C:\App\Update\ gives C:\App. At a drive root, Parent is
	        // null and this call throws.
	        return new DirectoryInfo(GetUpdateDir()).Parent.FullName;
	    }

        /// <summary>
        /// 获得要显示的版本号
        /// </summary>
	    public static string GetVersionShow(this string version)
	    {
	        // Makes the version exactly ten characters by keeping the last ten or left-padding
	        // with zeros. It then splits it 2-1-7 into v{qian}.{zhong}.{hou} and drops one leading
	        // zero of qian. Examples: 2103150001 gives v21.0.3150001; 123 pads to 0000000123 and
	        // gives v0.0.0000123.
	        string showVersion = string.Empty;
	        if (string.IsNullOrEmpty(version))
	        {
	            return showVersion;
	        }

            if (version.Length > 10)
	        {
                showVersion = version.Substring(version.Length - 10);
	        }else if (version.Length < 10)
	        {
                showVersion = version.PadLeft(10, '0');
	        }
	        else
	        {
	            showVersion = version;
	        }

	        var qian = showVersion.Substring(0, 2);
	        if (qian[0] == '0')
	        {
	            qian = qian.Substring(1);
	        }
	        var zhong = showVersion.Substring(2, 1);
	        var hou = showVersion.Substring(3);
	        showVersion = "v" + qian + "." + zhong + "." + hou;
	        return showVersion;
	    }

	    public static string GetByteSizeStr(this long? fileSize)
	    {
	        string fileSizeStr = "";
	        // Null counts as zero bytes. The thresholds are powers of 1024 and two decimals are
	        // always shown, e.g. 1536 gives 1.50K and 512 gives 512.00 Byte.
	        double size = fileSize??0;
	        if (size < 1024)
	        {
	            fileSizeStr = size.ToString("F2") + " Byte";
	        }
	        else if (size >= 1024 && size < 1048576)
	        {
	            fileSizeStr = (size / 1024.0).ToString("F2") + "K";
	        }
	        else if (size >= 1048576 && size < 1073741824)
	        {
	            fileSizeStr = (size / 1024.0 / 1024.0).ToString("F2") + "M";
	        }
	        else if (size >= 1073741824)
	        {
	            fileSizeStr = (size / 1024.0 / 1024.0 / 1024.0).ToString("F2") + "G";
	        }

	        return fileSizeStr;
	    }

        /// <summary>
        /// 关闭应用程序
        /// </summary>
        public static void ShutDown()
	    {
	        // Uses Application.Current directly, so it needs a running WPF Application in this
	        // process.
	        System.Windows.Application.Current.Shutdown();
	    }
    }
}
