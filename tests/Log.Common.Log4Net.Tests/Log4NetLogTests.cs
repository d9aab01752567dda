/*
 * Checks that Log4NetLog, once configured with a folder, writes into a single file there. Both the
 * lines logged directly and those sent through the static LogHelper land in it, and LogHelper
 * finds the log through the common service locator. The locator here returns the same log for any
 * request, and log4net is shut down before the file is read.
 */
using System;
using System.IO;
using System.Linq;
using CommonServiceLocator;
using Log.Common;
using Log.Common.Log4Net;
using Xunit;

namespace Log.Common.Log4Net.Tests
{
    /// <summary>
    /// The log as the programs register it (Log4NetLog as ILog, LogHelper through the service locator), written under the folder Configure names.
    /// </summary>
    public class Log4NetLogTests
    {
        /// <summary>
        /// Returns the one log for every type and key, so whatever LogHelper asks the locator for,
        /// it gets this log.
        /// </summary>
        class Locator : ServiceLocatorImplBase
        {
            readonly ILog _log;
            public Locator(ILog log) => _log = log;
            protected override object DoGetInstance(Type serviceType, string key) => _log;
            protected override System.Collections.Generic.IEnumerable<object> DoGetAllInstances(Type serviceType) => new object[] { _log };
        }

        [Fact]
        public void Lines_land_in_a_file_of_the_configured_folder()
        {
            var dir = Path.Combine(Path.GetTempPath(), "log-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var log = new Log4NetLog();
            log.Configure(dir);
            // Replaces the process-wide locator provider, so LogHelper resolves to the log
            // configured above.
            ServiceLocator.SetLocatorProvider(() => new Locator(log));

            log.Info("info line");
            LogHelper.Error("helper line", new InvalidOperationException("boom"));
            log.Error(new ArgumentException("caller"));
            // Shutdown closes the appenders, which flushes their output and releases the file
            // before it is read.
            log4net.LogManager.Shutdown();

            // Single fails if the folder holds no file or more than one.
            var file = Directory.GetFiles(dir).Single();
            var text = File.ReadAllText(file);
            Assert.Contains("INFO  info line", text);
            Assert.Contains("helper line", text);
            Assert.Contains("InvalidOperationException: boom", text);
            // The caller's method name must be in the text, so the exception logged without a
            // message still records where it was logged.
            Assert.Contains(nameof(Lines_land_in_a_file_of_the_configured_folder), text);
        }
    }
}
