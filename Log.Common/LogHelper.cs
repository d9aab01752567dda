/*
 * Sends static log calls to the ILog registered with the CommonServiceLocator, or to
 * Trace.WriteLine when none can be resolved. Every call looks the logger up again through GetLog,
 * so a logger registered after startup is used from then on. Caller details captured here are
 * passed through unchanged.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using CommonServiceLocator;

namespace Log.Common
{
    /// <summary>
    /// 静态日志入口：使用程序注册到ServiceLocator的ILog；未注册时写到Trace
    /// </summary>
    public static class LogHelper
    {
        static ILog GetLog()
        {
            // ServiceLocator.Current throws while no provider is set, so this check returns null
            // first and the caller writes to Trace instead.
            if (!ServiceLocator.IsLocationProviderSet)
            {
                return null;
            }
            try
            {
                return ServiceLocator.Current.GetInstance<ILog>();
            }
            catch
            {
                // Any failure to resolve, such as ILog not being registered, is swallowed and
                // handled like a missing logger.
                return null;
            }
        }

        public static void Info(string message
            , [CallerMemberName] string memberName = ""
            , [CallerFilePath] string sourceFilePath = ""
            , [CallerLineNumber] int sourceLineNumber = 0)
        {
            var log = GetLog();
            if (log == null)
            {
                Trace.WriteLine(message);
                return;
            }
            // isWriteCaller is always false here, so Info entries never request caller details,
            // whatever the ILog default is.
            log.Info(message, false, memberName, sourceFilePath, sourceLineNumber);
        }

        public static void Error(Exception ex, bool isWriteCaller = true
            , [CallerMemberName] string memberName = ""
            , [CallerFilePath] string sourceFilePath = ""
            , [CallerLineNumber] int sourceLineNumber = 0)
        {
            var log = GetLog();
            if (log == null)
            {
                Trace.WriteLine(ex);
                return;
            }
            log.Error(ex, isWriteCaller, memberName, sourceFilePath, sourceLineNumber);
        }

        public static void Error(string message, Exception ex, bool isWriteCaller = true
            , [CallerMemberName] string memberName = ""
            , [CallerFilePath] string sourceFilePath = ""
            , [CallerLineNumber] int sourceLineNumber = 0)
        {
            var log = GetLog();
            if (log == null)
            {
                Trace.WriteLine(message + "\r\n" + ex);
                return;
            }
            log.Error(message, ex, isWriteCaller, memberName, sourceFilePath, sourceLineNumber);
        }
    }
}
