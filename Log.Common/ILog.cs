/*
 * Declares the logger contract that LogHelper resolves: info and error entries, plus Configure for
 * the log folder. The compiler fills each caller parameter at the call site when it is left out,
 * but LogHelper passes its own caller's values on, so the entries name the code that called
 * LogHelper.
 */
using System;
using System.Runtime.CompilerServices;

namespace Log.Common
{
    /// <summary>
    /// 日志接口
    /// </summary>
    public interface ILog
    {
        void Info(string message, bool isWriteCaller = false
            , [CallerMemberName] string memberName = ""
            , [CallerFilePath] string sourceFilePath = ""
            , [CallerLineNumber] int sourceLineNumber = 0);

        /// <summary>
        /// Both Error overloads default isWriteCaller to true, while Info defaults it to false.
        /// </summary>
        void Error(Exception ex, bool isWriteCaller = true
            , [CallerMemberName] string memberName = ""
            , [CallerFilePath] string sourceFilePath = ""
            , [CallerLineNumber] int sourceLineNumber = 0);

        void Error(string message, Exception ex, bool isWriteCaller = true
            , [CallerMemberName] string memberName = ""
            , [CallerFilePath] string sourceFilePath = ""
            , [CallerLineNumber] int sourceLineNumber = 0);

        /// <summary>
        /// 设置日志保存路径
        /// </summary>
        void Configure(string dir);
    }
}
