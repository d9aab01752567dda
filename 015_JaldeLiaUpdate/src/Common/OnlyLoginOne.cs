/*
 * Single-instance guard built on a named system mutex.
 */
using System.Threading;

namespace JaldeLia.Update.Common
{
    /// <summary>
    /// 确保应用程序只允许运行一次
    /// </summary>
    public static class OnlyLoginOne
    {
        /// <summary>
        /// 用来锁全局
        /// </summary>
        private static Mutex _systemStartMutex = null;

        private static readonly string _startMutexStr = "jalneza_soft_JaldeLia_pc_update_bb_2015_start_mutex";
        /// <summary>
        /// 检查程序是否可以运行
        /// </summary>
        /// <returns></returns>
        public static bool CheckCanRun()
        {
            try
            {
                bool flag;
                // flag is true only when the mutex was newly created here. The static field keeps
                // the mutex referenced for the life of the process.
                _systemStartMutex = new Mutex(true, _startMutexStr, out flag);
                return flag;
            }
            catch
            {
                // Any failure to create the mutex is reported as unable to run.
                return false;
            }
        }
    }
}
