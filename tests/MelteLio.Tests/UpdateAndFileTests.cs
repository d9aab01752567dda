/*
 * Tests the updater's folder handling under the app's base directory, the version read from
 * UpdateConfig.ini, the file type and size helpers, and DealBigFileServer's copy with its
 * callback. The update tests write into the base directory itself and remove the Update folder in
 * finally, so later tests start without it.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using SolreVia.Server;
using SolreVia.Common;
using Xunit;
using FileType = SolreVia.Enum.FileType;

namespace MelteLio.Tests
{
    public class UpdateAndFileTests
    {
        [Fact]
        public void StagedUpdaterFilesReplaceTheUpdateFolder()
        {
            var baseDir = AppDomain.CurrentDomain.BaseDirectory;
            // Stages one file at UpdateTemp/lib/a.dll, a nested path, to check that relative paths
            // are kept.
            var staged = Path.Combine(baseDir, "UpdateTemp", "lib", "a.dll");
            Directory.CreateDirectory(Path.GetDirectoryName(staged));
            File.WriteAllText(staged, "new");
            try
            {
                // StartSelfUpdate is expected to put the staged tree under Update at the same
                // relative path and to remove UpdateTemp.
                UpdateHelper.StartSelfUpdate();

                Assert.Equal("new", File.ReadAllText(Path.Combine(baseDir, "Update", "lib", "a.dll")));
                Assert.False(Directory.Exists(Path.Combine(baseDir, "UpdateTemp")));
                // After that, StartUpdate(false) returns false in this setup.
                Assert.False(UpdateHelper.StartUpdate(false));
            }
            finally
            {
                Directory.Delete(Path.Combine(baseDir, "Update"), true);
            }
        }

        [Fact]
        public void SettingsShowTheVersionTheUpdaterKeeps()
        {
            var updateDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Update");
            Directory.CreateDirectory(updateDir);
            // A PreUpdateInfo section with ShowVersion in CRLF lines; GetShowVersion returns the
            // value as a string.
            File.WriteAllText(Path.Combine(updateDir, "UpdateConfig.ini"), "[PreUpdateInfo]\r\nShowVersion=2104151230\r\n");
            try
            {
                Assert.Equal("2104151230", UpdateConfigInfo.GetShowVersion());
            }
            finally
            {
                Directory.Delete(updateDir, true);
            }
        }

        [Fact]
        public void FileKindsAndSizesForTheCloudDisk()
        {
            // The extension is matched without regard to case (.JPG gives img); zip falls in the
            // rar group, and an unknown extension such as exe gives other.
            Assert.Equal(FileType.img, FileHelper.GetFileType(@"D:\a\Photo.JPG"));
            Assert.Equal(FileType.video, FileHelper.GetFileTypeByEx(".mp4"));
            Assert.Equal(FileType.rar, FileHelper.GetFileType("x.zip"));
            Assert.Equal(FileType.other, FileHelper.GetFileType("x.exe"));
            // CountSize picks the unit by powers of 1024 and prints two decimals: 512 stays
            // "Byte", 1536 / 1024 = 1.5 gives "1.50 KB", and 60 × 1024 × 1024 gives "60.00 MB".
            Assert.Equal("512.00 Byte", FileHelper.CountSize(512));
            Assert.Equal("1.50 KB", FileHelper.CountSize(1536));
            Assert.Equal("60.00 MB", FileHelper.CountSize(60L * 1024 * 1024));
            Assert.Equal("2.00 GB", FileHelper.CountSize(2L * 1024 * 1024 * 1024));
        }

        [Fact]
        public void BoardMediaExportCopiesInMegabyteChunks()
        {
            var dir = Path.Combine(Path.GetTempPath(), "melte-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                var from = Path.Combine(dir, "a.mp4");
                // 2,500,000 bytes; at 1,048,576 bytes a chunk that is two full chunks plus 402,848
                // bytes. Using i % 251 means a chunk written at the wrong offset would not match.
                var data = Enumerable.Range(0, 2500000).Select(i => (byte)(i % 251)).ToArray();
                File.WriteAllBytes(from, data);
                // One run copies the real file and expects success; the other copies a missing
                // file and expects failure.
                foreach (var (source, ok) in new[] { (from, true), (Path.Combine(dir, "none.mp4"), false) })
                {
                    var done = new ManualResetEventSlim();
                    // result starts as the opposite of the expected value, so the check fails if
                    // the callback never sets it.
                    bool result = !ok;
                    string message = null;
                    var server = new DealBigFileServer { M_Action_CopyFile = (r, m) => { result = r; message = m; done.Set(); } };
                    server.Copy(source, Path.Combine(dir, "b.mp4"));
                    // The callback may come on another thread; the test waits up to 10 s for it.
                    Assert.True(done.Wait(10000));
                    Assert.Equal(ok, result);
                    // The message is empty exactly when the copy succeeded.
                    Assert.Equal(ok, message == "");
                }
                // After both runs b.mp4 still holds the full data, so the failed copy of a missing
                // source did not change it.
                Assert.Equal(data, File.ReadAllBytes(Path.Combine(dir, "b.mp4")));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
