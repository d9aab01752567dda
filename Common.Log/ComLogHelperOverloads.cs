/*
 * Type-tagged Error: the message becomes "[TypeName] message", and the exception is optional.
 */
using System;
using Log.Common;

namespace Common.Log
{
    public static partial class ComLogHelper
    {
        public static void Error(Type type, string message, Exception ex = null)
        {
            LogHelper.Error($"[{type?.Name}] {message}", ex);
        }
    }
}
