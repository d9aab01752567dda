/*
 * Runs Unzip.exe under mono with the arguments the updater would give it and returns what it
 * prints. The tests pass bad arguments and check the message printed before it quits.
 */
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Unzip.Tests
{
    /// <summary>
    /// Unzip.exe as the updater starts it: &lt;parentPid&gt; &lt;pipeName&gt;.
    /// </summary>
    public class ProgramTests
    {
        static string Run(string args)
        {
            // The program is expected in the same folder as the assembly that holds UnzipServer.
            var exe = Path.Combine(Path.GetDirectoryName(typeof(JaldeLia.Unzip.UnzipServer).Assembly.Location), "Unzip.exe");
            var info = new ProcessStartInfo("mono", "\"" + exe + "\" " + args)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                StandardOutputEncoding = System.Text.Encoding.UTF8
            };
            using (var p = Process.Start(info))
            {
                // The output is read to the end before waiting, so that a full output pipe cannot
                // block the child process.
                var output = p.StandardOutput.ReadToEnd();
                // The child has 20 seconds to exit, or the test fails.
                Assert.True(p.WaitForExit(20000));
                return output;
            }
        }

        [Fact]
        public void Quits_without_a_pipe_name()
        {
            Assert.Contains("参数无效，退出", Run("123"));
        }

        [Fact]
        public void Quits_when_the_parent_process_is_gone()
        {
            // 999999 is used as a parent process id that has no running process.
            Assert.Contains("没有查找到父进程，退出", Run("999999 pipe"));
        }
    }
}
