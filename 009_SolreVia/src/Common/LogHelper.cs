/*
 * Passes info and error messages, with or without an exception, unchanged to the static
 * Log.Common.LogHelper, so callers only need this namespace.
 */
using System;

namespace SolreVia.Common
{
    /// <summary>
    /// 白板的日志入口，写到程序注册的 Log.Common 日志
    /// </summary>
    public static class LogHelper
    {
        public static void Info(string message) => Log.Common.LogHelper.Info(message);

        public static void Error(Exception ex) => Log.Common.LogHelper.Error(ex);

        public static void Error(string message, Exception ex) => Log.Common.LogHelper.Error(message, ex);
    }
}
