/*
 * Tests the updater's jobs end to end against a loopback update centre that UpdateRun provides.
 * Each test publishes an archive for a version, starts a run with a Dispatcher and command-line
 * arguments, and checks three things: the view model's step and texts, the logs sent to the
 * centre, and the files on disk. Hint takes the single recorded window as the UpdateViewModel, and
 * later steps are driven through dispatcher.Run. The last test also writes a shell script and
 * folders under UpdateRun.MainDir and reaches private methods by reflection, then removes what it
 * created in finally.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Autofac;
using JaldeLia.Update.Model;
using JaldeLia.Update.Unzip;
using JaldeLia.Update.ViewModels;
using UnzipModel;
using Xunit;

namespace Update.Tests
{
    /// <summary>
    /// Update.exe's jobs as App starts them, against the loopback update centre. WPF doesn't run here: the window the
    /// view model asks for is recorded, and its steps (Loaded, the update command, the unzip step) are followed in code.
    /// </summary>
    public class UpdateTests
    {
        /// <summary>
        /// Assert.Single fails unless exactly one window was asked for. The container is passed out
        /// so a test can resolve services, such as UnzipClient, from the same registrations the
        /// view model uses.
        /// </summary>
        static UpdateViewModel Hint(UpdateRun run, Dispatcher dispatcher, string[] args, out IContainer container)
        {
            var (c, windows) = run.Start(dispatcher, args);
            container = c;
            return (UpdateViewModel)Assert.Single(windows);
        }

        [Fact]
        public void Manual_check_shows_the_newer_version()
        {
            using (var run = new UpdateRun("0120200701"))
            {
                // The second argument is false here, and IsMustUpdate is asserted false. The
                // auto-update test passes true and gets IsMustUpdate true.
                var zip = run.PublishZip("0120200729", false, ("MelteLio.exe", "new"));
                // Started before Start, so the measured time covers the whole check. The 1900 ms
                // bound leaves timing slack under the 2 s minimum.
                var watch = Stopwatch.StartNew();

                var vm = Hint(run, new Dispatcher(), new[] { "ManualUpdate" }, out _);

                Assert.True(watch.ElapsedMilliseconds >= 1900);// the checking view stays at least 2 s
                Assert.Equal(UpdateStep.ShowUpdateHint, vm.UpdateStep);
                // The installed code 0120200701 is expected to be shown as v1.2.0200701.
                Assert.Equal("v1.2.0200701", vm.CurVersion);
                Assert.Equal("v1.2.0200729", vm.NewVersion);
                Assert.Equal("修复若干问题", vm.UpdateHint);
                // The size text is the archive's byte length followed by ".00 Byte"; for example,
                // 1234 bytes gives "1234.00 Byte".
                Assert.Equal(new FileInfo(zip).Length + ".00 Byte", vm.FileSizeStr);
                Assert.False(vm.IsMustUpdate);
                // The check request must carry the product, the installed version code and
                // release=True.
                Assert.Contains(run.Center.Requests, r => r.Contains("productCode=MelteLio&proVersionCode=0120200701&release=True"));
            }
        }

        [Fact]
        public void Manual_check_when_already_the_latest_version()
        {
            using (var run = new UpdateRun("0120200729"))
            {
                run.PublishZip("0120200729", false, ("MelteLio.exe", "same"));

                var vm = Hint(run, new Dispatcher(), new[] { "ManualUpdate" }, out _);

                Assert.Equal(UpdateStep.NoRefresh, vm.UpdateStep);
                Assert.Null(vm.NewVersion);
                // When the published version equals the installed one, the result is NoRefresh,
                // with no new version and nothing reported.
                Assert.Empty(run.Center.Logs);
            }
        }

        [Fact]
        public void Manual_check_without_the_update_centre_ends_in_error_and_is_reported()
        {
            using (var run = new UpdateRun("0120200701"))
            {
                // The setting is changed after the run is created but before Start, so the check
                // goes to port 1 on loopback and fails.
                UpdateRun.SetSetting("centerAddress", "http://127.0.0.1:1");

                var vm = Hint(run, new Dispatcher(), new[] { "ManualUpdate" }, out _);

                Assert.Equal(UpdateStep.Error, vm.UpdateStep);
                // The failure is reported exactly once: code holds the installed version, and
                // message starts with the request URL.
                var log = Assert.Single(run.Center.Logs);
                Assert.Equal("0120200701", (string)log["code"]);
                Assert.StartsWith("http://127.0.0.1:1/center/openservices/productversion/findProVersionCode?", (string)log["message"]);
                Assert.Equal("微讲师授课更新出现错误", (string)log["remark"]);
            }
        }

        [Fact]
        public void Auto_update_downloads_quietly_then_offers_the_saved_archive_next_run()
        {
            using (var run = new UpdateRun("0120200701"))
            {
                var zip = run.PublishZip("0120200729", true, ("MelteLio.exe", "new"));

                var first = new Dispatcher();
                // Starting with no arguments takes the automatic path.
                var (_, windows) = run.Start(first);

                Assert.Empty(windows);// no window: downloaded quietly, then shut down
                // With WPF not running, the Shutdown call fails; the dispatcher records exactly
                // one error, and its text names PresentationFramework.
                Assert.Contains("PresentationFramework", Assert.Single(first.Errors).ToString());// Application.Shutdown is WPF's
                var ini = File.ReadAllText(Path.Combine(run.DownloadInfoDir, "downloadFile.ini"));
                // Substring(9) skips "FilePath=" (9 characters), and Trim drops a trailing '\r' if
                // the ini uses CRLF line ends.
                var saved = ini.Split('\n').Single(l => l.StartsWith("FilePath=")).Substring(9).Trim();
                Assert.Contains("Version=0120200729", ini);
                Assert.Equal(File.ReadAllBytes(zip), File.ReadAllBytes(saved));

                // A second start on the same run, so the saved ini and archive from the first
                // start are still there.
                var vm = Hint(run, new Dispatcher(), new string[0], out _);

                Assert.Equal(UpdateStep.ShowUpdateHint, vm.UpdateStep);
                Assert.True(vm.IsMustUpdate);// no "not now" for a mandatory version
                Assert.Equal(saved, vm.GetDownloadFileInfo().FilePath);
                // Only one download request is made across both starts: the second start offers
                // the saved archive instead of fetching it again.
                Assert.Single(run.Center.Requests, r => r.StartsWith("/center/file/download.htm"));
            }
        }

        [Fact]
        public void Auto_update_reports_a_download_that_fails()
        {
            using (var run = new UpdateRun("0120200701"))
            {
                // The version stays published but its archive file is deleted, so the download
                // fails.
                File.Delete(run.PublishZip("0120200729", false, ("MelteLio.exe", "new")));

                var (_, windows) = run.Start(new Dispatcher());

                Assert.Empty(windows);
                Assert.Contains("下载文件失败", (string)Assert.Single(run.Center.Logs)["message"]);
                // A failed download leaves no ini behind.
                Assert.False(File.Exists(Path.Combine(run.DownloadInfoDir, "downloadFile.ini")));
            }
        }

        [Fact]
        public void Update_command_reports_an_unzip_helper_that_does_not_answer()
        {
            using (var run = new UpdateRun("0120200701"))
            {
                run.PublishZip("0120200729", false, ("MelteLio.exe", "new"));
                var dispatcher = new Dispatcher();
                var vm = Hint(run, dispatcher, new[] { "ManualUpdate" }, out _);

                // Unzip.exe is started, but Mono refuses its pipe server: the client finds nobody
                dispatcher.Run(() => vm.UpdateCommand.Execute(null));

                // The update command ends in Error and reports exactly one log, whose message
                // starts with the unzip-start failure text.
                Assert.Equal(UpdateStep.Error, vm.UpdateStep);
                Assert.StartsWith("启动解压程序失败", (string)Assert.Single(run.Center.Logs)["message"]);
            }
        }

        [Fact]
        public async Task Update_extracts_the_archive_and_moves_its_files_through_the_unzip_helper()
        {
            var marker = Path.Combine(UpdateRun.MainDir, "UpdateTestStarted.txt");
            var script = Path.Combine(UpdateRun.MainDir, "UpdateTestStart.sh");
            var moved = Path.Combine(UpdateRun.MainDir, "UpdateTestFiles");
            var selfTemp = Path.Combine(UpdateRun.MainDir, "UpdateTemp");
            // The script writes the marker when run. chmod makes it executable, which needs a
            // Unix-like host.
            File.WriteAllText(script, "#!/bin/sh\necho started > \"" + marker + "\"\n");
            Process.Start("chmod", "+x \"" + script + "\"").WaitForExit();
            // Created beforehand so the test can check that the update removes it.
            Directory.CreateDirectory(selfTemp);
            try
            {
                // The run is given the script's name; the marker appearing at the end shows the
                // script was started.
                using (var run = new UpdateRun("0120200701", "UpdateTestStart.sh"))
                using (var peer = new UnzipPeer())
                {
                    // The entries sit under UpdateTestFiles, so the moved files land in a folder
                    // that finally deletes.
                    run.PublishZip("0120200729", false, ("UpdateTestFiles/MelteLio.exe", "new"), ("UpdateTestFiles/Skin/a.txt", "a"));
                    var dispatcher = new Dispatcher();
                    var vm = Hint(run, dispatcher, new[] { "ManualUpdate" }, out var container);
                    var closed = false;
                    vm.CloseModel.CloseRequest += () => closed = true;
                    // Downloads without unzipping, so GetDownloadFileInfo has a path for the unzip
                    // step below.
                    dispatcher.Run(() => vm.DownloadFileOnly());
                    var client = container.Resolve<UnzipClient>();
                    // The private StartNamePipeClient connects the client to the peer's pipe name,
                    // not to a started helper. It must return true before unzipping.
                    var connect = typeof(UnzipClient).GetMethod("StartNamePipeClient", BindingFlags.NonPublic | BindingFlags.Instance);
                    Assert.True(await (Task<bool>)connect.Invoke(client, new object[] { peer.Name }));

                    // the unzip step of the update command, the archive being downloaded
                    var unzip = typeof(UpdateViewModel).GetMethod("UnzipFile", BindingFlags.NonPublic | BindingFlags.Instance);
                    // dispatcher.Run is given the Task that the private UnzipFile returns for the
                    // downloaded path.
                    dispatcher.Run(() => (Task)unzip.Invoke(vm, new object[] { vm.GetDownloadFileInfo().FilePath }));

                    Assert.Empty(run.Center.Logs);
                    Assert.Equal("new", File.ReadAllText(Path.Combine(moved, "MelteLio.exe")));
                    Assert.Equal("a", File.ReadAllText(Path.Combine(moved, "Skin", "a.txt")));
                    Assert.Equal(100, vm.UnzipPercent);
                    Assert.False(Directory.Exists(selfTemp));
                    Assert.Contains("ShowVersion=0120200729", UpdateRun.ReadConfigIni());
                    Assert.False(Directory.Exists(Path.Combine(run.DownloadInfoDir, "Download")));
                    // The peer sees one DeleteDir, one MoveFile per archive entry (two here), then
                    // ChangeVersion and StartProgram.
                    Assert.Equal(new[] { UnzipType.DeleteDir, UnzipType.MoveFile, UnzipType.MoveFile, UnzipType.ChangeVersion, UnzipType.StartProgram },
                        peer.Requests.Select(r => r.Type).ToArray());
                    Assert.True(closed);
                    Assert.True(vm.Closing());// the window's Closing lets the close it asked for through
                    // Polls for up to 50 × 100 ms = 5 s for the script's marker.
                    for (var i = 0; i < 50 && !File.Exists(marker); i++)
                        await Task.Delay(100);
                    Assert.True(File.Exists(marker));
                }
            }
            finally
            {
                // Runs even when an assertion fails, so later runs start without leftover files.
                foreach (var file in new[] { marker, script })
                    File.Delete(file);
                foreach (var dir in new[] { moved, selfTemp })
                    if (Directory.Exists(dir))
                        Directory.Delete(dir, true);
            }
        }
    }
}
