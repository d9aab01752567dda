/*
 * Runs downloads end to end against TransferHost, whose server serves files from a folder, and
 * waits on its notifications for each transfer's outcome. The tests cover a plain download, a
 * download resumed from a stored record plus a partial file, a file whose size the page did not
 * give, and a cancel while the server holds back its reply.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CourseDesign.Model.Transfer;
using Xunit;

namespace LikeLiveFileUpload.Tests
{
    /// <summary>
    /// Downloads as the course design starts them (TransferFactory.StartDownload) and resumes them from their records.
    /// </summary>
    public class DownloadTests
    {
        /// <summary> A file the server stand-in serves, and the page's description of it. </summary>
        static (byte[] data, TransferFileInfo info) Served(TransferHost host, int size, bool withSize = true)
        {
            // The contents are random but seeded with the size, so each size always gives the same
            // bytes. The name is unique, so tests never share a file.
            var name = Guid.NewGuid().ToString("N") + ".pdf";
            var data = new byte[size];
            new Random(size).NextBytes(data);
            // File.WriteAllBytes does not create folders, so the files folder is made first.
            Directory.CreateDirectory(Path.Combine(TransferHost.OssDir, "files"));
            File.WriteAllBytes(Path.Combine(TransferHost.OssDir, "files", name), data);
            var info = new TransferFileInfo
            {
                Id = Guid.NewGuid().ToString("N"),
                FileName = name,
                FilePath = $"{host.Server.Address}/files/{name}",
                FileSize = withSize ? size : (long?)null,
            };
            return (data, info);
        }

        [Fact]
        public async Task File_is_downloaded_to_the_chosen_path()
        {
            using (var host = new TransferHost())
            {
                var (data, info) = Served(host, 300000);
                var path = host.LocalPath("saved.pdf");
                await host.Factory.StartDownload(TransferSource.Teacher, info, path);

                // Waits for either end state, so a failed download shows up as a wrong status
                // instead of a timeout.
                var done = await host.WaitFor(n => n.Id == info.Id && (n.Status == TransferStatus.Success || n.Status == TransferStatus.Error));
                Assert.Equal(TransferStatus.Success, done.Status);
                Assert.Equal(TransferType.Download, done.Type);
                Assert.Equal(data, File.ReadAllBytes(path));
                // A finished download leaves no record behind for a later resume to pick up.
                Assert.Null(host.Records.GetRecordInfo(info.Id));
            }
        }

        [Fact]
        public async Task Restored_download_asks_for_the_rest_and_appends_it()
        {
            using (var host = new TransferHost())
            {
                var (data, info) = Served(host, 300000);
                var path = host.LocalPath("half.pdf");
                // Sets up what an interrupted download leaves behind: a record, then the first
                // 100000 of the 300000 bytes on disk.
                await host.Service(TransferType.Download).CreateRecordInfo(TransferSource.Teacher, null, info, path);
                File.WriteAllBytes(path, data.Take(100000).ToArray());

                // Resuming from the records must append the remaining 200000 bytes. The file
                // matching the full data shows that no part was written twice or skipped.
                await host.Factory.GetAndTransferFiles(null);
                await host.WaitFor(n => n.Id == info.Id && n.Status == TransferStatus.Success);
                Assert.Equal(data, File.ReadAllBytes(path));
            }
        }

        [Fact]
        public async Task File_of_unknown_size_is_still_downloaded()
        {
            using (var host = new TransferHost())
            {
                var (data, info) = Served(host, 5000, withSize: false);
                var path = host.LocalPath("unsized.pdf");
                await host.Factory.StartDownload(TransferSource.Teacher, info, path);

                await host.WaitFor(n => n.Id == info.Id && n.Status == TransferStatus.Success);
                Assert.Equal(data, File.ReadAllBytes(path));
            }
        }

        [Fact]
        public async Task Cancelled_download_drops_its_file_and_record()
        {
            using (var host = new TransferHost())
            {
                var (_, info) = Served(host, 300000);
                var reply = new TaskCompletionSource<bool>();
                var asked = new TaskCompletionSource<bool>();
                // Holds back the reply to the file request until it is released, while other
                // routes answer at once. Setting asked signals that the download has reached the
                // server.
                host.Server.BeforeReply = route =>
                {
                    if (!route.StartsWith("GET /files/"))
                        return Task.CompletedTask;
                    asked.TrySetResult(true);
                    return reply.Task;
                };
                var path = host.LocalPath("cancelled.pdf");
                await host.Factory.StartDownload(TransferSource.Teacher, info, path);
                await asked.Task;

                // The cancel comes while the reply is held, and only then is the reply released,
                // so it lands mid-download. The transfer ends as Error, with the partial file and
                // its record gone.
                host.Factory.CancelDownloadFile(info.Id);
                reply.SetResult(true);
                await host.WaitFor(n => n.Id == info.Id && n.Status == TransferStatus.Error);
                Assert.False(File.Exists(path));
                Assert.Null(host.Records.GetRecordInfo(info.Id));
            }
        }
    }
}
