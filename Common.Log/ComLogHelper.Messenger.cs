/*
 * More ComLogHelper overloads, each forwarding to Log.Common.LogHelper. Debug here writes at Info
 * level.
 */
using System;
using Log.Common;

namespace Common.Log
{
    /// <summary>
    /// 日志入口中聊呗（002）用到的形式
    /// </summary>
    public static partial class ComLogHelper
    {
        public static void Debug(string message, Exception ex = null)
        {
            // For example, Debug("x", ex) logs "x " followed by ex.ToString().
            LogHelper.Info(ex == null ? message : message + " " + ex);
        }

        public static void Info(Type type, string message)
        {
            // A null type gives "[] message".
            LogHelper.Info($"[{type?.Name}] {message}");
        }

        public static void Error(string message, Exception ex)
        {
            LogHelper.Error(message, ex);
        }
    }
}
