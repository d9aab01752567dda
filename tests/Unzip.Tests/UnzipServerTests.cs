/*
 * Each test gets its own temporary folder, created in the constructor and deleted with its
 * contents in Dispose. Handle sends a request the way the pipe server would: it round-trips it
 * through JSON, invokes the private HandInfo on a new UnzipServer, and round-trips the reply the
 * same way. The tests then check IsSuccess, Type and ErrorMsg together with the effect on the file
 * system or on processes.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using CourseDesign.Common.Json;
using JaldeLia.Unzip;
using UnzipModel;
using Xunit;

namespace Unzip.Tests
{
    /// <summary>
    /// The requests of the update program, handled as the pipe server handles each one it reads.
    /// </summary>
    public class UnzipServerTests : IDisposable
    {
        /// <summary>
        /// A Guid in "N" format gives each test instance its own folder.
        /// </summary>
        readonly string _dir = Path.Combine(Path.GetTempPath(), "unzip-" + Guid.NewGuid().ToString("N"));

        public UnzipServerTests() => Directory.CreateDirectory(_dir);

        public void Dispose() => Directory.Delete(_dir, true);

        static UnZipReceiveInfo Handle(UnzipSendInfo info)
        {
            // the server reads a JSON request off the pipe and answers with JSON: take the same path
            var read = info.JsonToString().JsonFromString<UnzipSendInfo>();
            // HandInfo is looked up by name; if no such method exists, GetMethod returns null and
            // Invoke throws.
            var handle = typeof(UnzipServer).GetMethod("HandInfo", BindingFlags.NonPublic | BindingFlags.Instance);
            var reply = (UnZipReceiveInfo)handle.Invoke(new UnzipServer(), new object[] { read });
            return reply.JsonToString().JsonFromString<UnZipReceiveInfo>();
        }

        [Fact]
        public void MoveFile_copies_into_a_new_folder_and_overwrites()
        {
            var src = Path.Combine(_dir, "new.txt");
            File.WriteAllText(src, "v2");
            var dst = Path.Combine(_dir, "app", "sub", "old.txt");
            Directory.CreateDirectory(Path.GetDirectoryName(dst));
            // The destination already holds v1, so a v2 result shows that the file was
            // overwritten.
            File.WriteAllText(dst, "v1");

            var reply = Handle(new UnzipSendInfo { Type = UnzipType.MoveFile, FileMoveInfo = new FileMoveInfo { SrcPath = src, DstPath = dst } });

            Assert.True(reply.IsSuccess);
            Assert.Equal(UnzipType.MoveFile, reply.Type);
            Assert.Equal("v2", File.ReadAllText(dst));
        }

        [Fact]
        public void MoveFile_of_a_missing_source_fails_with_its_error()
        {
            // With a missing source the reply carries the exception text, which contains
            // FileNotFound and is at most 3000 characters long.
            var reply = Handle(new UnzipSendInfo { Type = UnzipType.MoveFile, FileMoveInfo = new FileMoveInfo { SrcPath = Path.Combine(_dir, "none"), DstPath = Path.Combine(_dir, "x") } });

            Assert.False(reply.IsSuccess);
            Assert.Contains("FileNotFound", reply.ErrorMsg);
            Assert.True(reply.ErrorMsg.Length <= 3000);
        }

        [Fact]
        public void DeleteDir_removes_the_folder_with_its_files()
        {
            var temp = Path.Combine(_dir, "UpdateTemp");
            Directory.CreateDirectory(Path.Combine(temp, "a"));
            File.WriteAllText(Path.Combine(temp, "a", "f.txt"), "x");

            // DeleteDir takes the folder path from ProgramInfo.FileName.
            var reply = Handle(new UnzipSendInfo { Type = UnzipType.DeleteDir, ProgramInfo = new ProgramInfo { FileName = temp } });

            Assert.True(reply.IsSuccess);
            Assert.False(Directory.Exists(temp));
        }

        [Fact]
        public void StartProgram_then_KillProgram_by_its_path()
        {
            var exe = "/bin/sleep";
            // Without /bin/sleep the test returns early and passes without checking anything.
            if (!File.Exists(exe))
                return;
            var reply = Handle(new UnzipSendInfo { Type = UnzipType.StartProgram, ProgramInfo = new ProgramInfo { FileName = exe } });
            // sleep without an argument exits at once: the start itself is what is answered
            Assert.True(reply.IsSuccess);

            // This sleeper is started with an argument of 30, so it is still running when the kill
            // request names its executable path.
            using (var sleeper = Process.Start(new ProcessStartInfo(exe, "30") { UseShellExecute = false }))
            {
                var path = sleeper.GetExecutablePath();
                var kill = Handle(new UnzipSendInfo { Type = UnzipType.KillProgram, ProgramInfo = new ProgramInfo { FileName = path } });

                Assert.True(kill.IsSuccess);
                // The sleeper must exit within 5 seconds of the kill.
                Assert.True(sleeper.WaitForExit(5000));
            }
        }

        [Fact]
        public void StartProgram_of_a_missing_file_fails()
        {
            // Starting a file that does not exist fails, and the reply carries a non-empty error
            // message.
            var reply = Handle(new UnzipSendInfo { Type = UnzipType.StartProgram, ProgramInfo = new ProgramInfo { FileName = Path.Combine(_dir, "none.exe") } });

            Assert.False(reply.IsSuccess);
            Assert.False(string.IsNullOrEmpty(reply.ErrorMsg));
        }

        [Fact]
        public void A_request_without_its_info_is_answered_unsuccessful()
        {
            var reply = Handle(new UnzipSendInfo { Type = UnzipType.KillProgram });

            Assert.False(reply.IsSuccess);
            // Even when the request has no ProgramInfo, the reply repeats the request's Type.
            Assert.Equal(UnzipType.KillProgram, reply.Type);
        }
    }
}
