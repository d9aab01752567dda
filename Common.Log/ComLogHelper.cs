/*
 * The core ComLogHelper overloads, each a one-line forward to Log.Common.LogHelper. The
 * type-tagged Debug puts the type's short name in brackets and writes at Info level.
 */
using System;
using Log.Common;

namespace Common.Log
{
    /// <summary>
    /// 日志入口：写到程序注册的ILog（Log.Common.LogHelper）
    /// </summary>
    public static partial class ComLogHelper
    {
        public static void Debug(Type type, string message)
        {
            LogHelper.Info($"[{type?.Name}] {message}");
        }

        public static void Info(string message)
        {
            LogHelper.Info(message);
        }

        public static void Error(Exception ex)
        {
            LogHelper.Error(ex);
        }

        public static void Error(string message)
        {
            // A message-only error passes a null exception.
            LogHelper.Error(message, null);
        }
    }
}
