/*
 * Starts the external updater program and installs updater files staged beside the app.
 * StartUpdate stops any updater it launched earlier, then runs Update\Update.exe from the app's
 * base directory, passing "ManualUpdate" only when isAuto is false. StartSelfUpdate copies the
 * files staged in UpdateTemp over the Update folder, and it removes UpdateTemp only when every
 * copy succeeded. The static _lastProcess is the only state shared between calls.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows;

namespace SolreVia.Common
{
    public class UpdateHelper
    {
        /// <summary>
        /// Last updater process started here; it is static so a later StartUpdate can stop it
        /// before launching another.
        /// </summary>
        private static Process _lastProcess = null;

        /// <summary>
        /// 启动更新程序
        /// </summary>
        /// <returns></returns>
        public static bool StartUpdate(bool isAuto)
        {
            try
            {
                // A null process compares as null, which is not equal to false, so only a
                // recorded, still-running updater is killed; if killing fails, the error is logged
                // and the launch still goes ahead.
                if (_lastProcess?.HasExited == false)
                {
                    _lastProcess.Kill();
                    _lastProcess.WaitForExit();
                    _lastProcess = null;
                }
            }
            catch (Exception ex)
            {
                Common.LogHelper.Error("启动更新程序时杀死上一个更新程序失败", ex);
            }

            try
            {
                var appUpdateFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Update", "Update.exe");
                if (!File.Exists(appUpdateFilePath))
                {
                    //更新程序文件不存在
                    return false;
                }
                if (isAuto)
                {
                    _lastProcess = Process.Start(appUpdateFilePath);
                }
                else
                {
                    _lastProcess = Process.Start(appUpdateFilePath, "ManualUpdate");
                }
                return true;
            }
            catch (Exception ex)
            {
                Common.LogHelper.Error("启动更新程序失败", ex);
            }
            return false;
        }

        /// <summary>
        /// 启动自我更新
        /// </summary>
        public static void StartSelfUpdate()
        {
            //更新程序的更新文件覆盖到用户程序目录下的 Update 文件夹
            var sourceDirPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UpdateTemp");
            if (!Directory.Exists(sourceDirPath))
            {
                return;
            }
            var destDirPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Update");
            var rSourceFilePath = "^" + Regex.Escape(sourceDirPath);
            var files = Directory.GetFiles(sourceDirPath, ".", SearchOption.AllDirectories);
            var isSuccess = true;
            foreach (var sourceFilePath in files)
            {
                // Swaps the leading UpdateTemp path for the Update path and keeps the subfolders,
                // e.g. base\UpdateTemp\lib\a.dll becomes base\Update\lib\a.dll.
                var destFilePath = Regex.Replace(sourceFilePath, rSourceFilePath, destDirPath);
                Directory.CreateDirectory(Path.GetDirectoryName(destFilePath));
                try
                {
                    File.Copy(sourceFilePath, destFilePath, true);
                }
                catch (Exception ex)
                {
                    Common.LogHelper.Error(ex);
                    // A failed copy does not stop the loop; it only keeps UpdateTemp from being
                    // deleted, so the staged files remain for a later attempt.
                    isSuccess = false;
                }
            }
            if (!isSuccess)
            {
                return;
            }
            try
            {
                //复制成功，删除 UpdateTemp 目录
                Directory.Delete(sourceDirPath, true);
            }
            catch (Exception ex)
            {
                Common.LogHelper.Error(ex);
            }
        }
    }

}
