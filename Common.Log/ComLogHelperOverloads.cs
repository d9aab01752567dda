using System;
using Log.Common;

namespace Common.Log
{
    public static partial class ComLogHelper
    {
        public static void Debug(string message)
        {
            LogHelper.Info(message);
        }

        public static void Error(string message, Exception ex)
        {
            LogHelper.Error(message, ex);
        }

        public static void Error(Type type, string message, Exception ex = null)
        {
            LogHelper.Error($"[{type?.Name}] {message}", ex);
        }
    }
}
