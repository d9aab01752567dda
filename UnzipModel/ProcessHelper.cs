/*
 * Extension that reads a process's executable path from its main module, giving null when
 * MainModule is null.
 */
using System.Diagnostics;

namespace UnzipModel
{
    public static class ProcessHelper
    {
        /// <summary>
        /// 进程的可执行文件路径
        /// </summary>
        public static string GetExecutablePath(this Process process)
        {
            return process.MainModule?.FileName;
        }
    }
}
