/*
 * Prints a message to the console with a local timestamp to the millisecond, then logs its text
 * through LogHelper.Info.
 */
using System;

namespace Log.Common
{
    /// <summary>
    /// 后台程序的输出：写到控制台，并记入日志
    /// </summary>
    public static class ConsoleHelper
    {
        public static void Info(object message)
        {
            Console.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {message}");
            LogHelper.Info(message?.ToString());
        }
    }
}
