/*
 * Wraps a log4net logger behind the ILog interface. The constructor configures the log4net
 * repository for this class's assembly from log4net.config in the application base directory, but
 * only if that repository is not yet configured, and then gets a logger named after this class.
 * Info and Error can put the caller's file path, member name and line number, filled in by the
 * compiler, before the message text. Configure moves each repository's first rolling-file appender
 * to a new folder.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Reflection;
using log4net;
using log4net.Appender;
using log4net.Repository;
using Log.Common;
using log4net.Core;

namespace Log.Common.Log4Net
{
    /// <summary>
    /// 日志，使用log4net记录
    /// </summary>
    public class Log4NetLog: ILog
    {
        #region 全局变量
        private log4net.ILog _Log;
        #endregion

        #region 构造方法
        public Log4NetLog()
        {
            // DeclaringType is Log4NetLog, so every entry goes under this class's logger name,
            // whatever class calls it.
            var type = MethodBase.GetCurrentMethod().DeclaringType;
            // This check lets later instances reuse the configuration instead of loading the file
            // again.
            if (!LogManager.GetRepository(type.Assembly).Configured)
            {
                log4net.Config.XmlConfigurator.Configure(LogManager.GetRepository(type.Assembly),
                    new System.IO.FileInfo(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log4net.config")));
            }
            _Log = LogManager.GetLogger(type);
        }
        #endregion

        #region 共有方法
        /// <summary>
        /// 运行时信息
        /// </summary>
        /// <param name="message">信息</param>
        /// <param name="isWriteCaller">是否写入调用位置</param>
        public void Info(string message, bool isWriteCaller = false
                     , [CallerMemberName]string memberName = ""
                     , [CallerFilePath]string sourceFilePath = ""
                     , [CallerLineNumber]int sourceLineNumber = 0)
        {
            if (isWriteCaller)
            {
                _Log.Info(string.Format("{0}\r\n{1}  {2}\r\n{3}", sourceFilePath, memberName, sourceLineNumber, message));
                return;
            }
            _Log.Info( message);
        }

        /// <summary>
        /// 错误信息
        /// </summary>
        /// <param name="ex">错误详情</param>
        /// <param name="isWriteCaller">是否写入调用位置</param>
        public void Error(Exception ex, bool isWriteCaller = true
                     , [CallerMemberName]string memberName = ""
                     , [CallerFilePath]string sourceFilePath = ""
                     , [CallerLineNumber]int sourceLineNumber = 0)
        {
            // Unlike Info, this defaults to writing the caller. The exception is formatted into
            // the text, so its stack trace becomes part of the message.
            if (isWriteCaller)
            {
                _Log.Error(string.Format("{0}\r\n{1}  {2}\r\n{3}", sourceFilePath, memberName, sourceLineNumber, ex));
                return;
            }
            _Log.Error(ex);
        }

        /// <summary>
        /// 错误信息
        /// </summary>
        /// <param name="message">信息</param>
        /// <param name="ex">错误详情</param>
        /// <param name="isWriteCaller">是否写入调用位置</param>
        public void Error(string message, Exception ex, bool isWriteCaller = true
                     , [CallerMemberName]string memberName = ""
                     , [CallerFilePath]string sourceFilePath = ""
                     , [CallerLineNumber]int sourceLineNumber = 0)
        {
            if (isWriteCaller)
            {
                _Log.Error(string.Format("{0}\r\n{1}  {2}\r\n{3}\r\n{4}", sourceFilePath, memberName, sourceLineNumber, message, ex));
                return;
            }
            _Log.Error(message + "\r\n" + ex);
        }

        /// <summary>
        /// 设置日志保存路径
        /// </summary>
        /// <param name="dir">文件夹名称</param>
        public void Configure(string dir)
        {
            foreach (ILoggerRepository item in LoggerManager.GetAllRepositories())
            {
                // Only the first appender of each repository is checked. A repository whose first
                // appender is not a RollingFileAppender keeps its path.
                RollingFileAppender log = item.GetAppenders().FirstOrDefault() as RollingFileAppender;
                if (log != null)
                {
                    log.File = dir + "\\";
                    // Setting File does not take effect until ActivateOptions reopens the appender
                    // with the new path.
                    log.ActivateOptions(); //激活
                }
            }
        }
        #endregion
    }
}
