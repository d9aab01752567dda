/*
 * Runs whole uploads through a TransferHost and checks them from outside: notices from WaitFor,
 * the server's Completed list, the stored object's bytes and whether the record survives. Upload
 * and UploadingId wrap the factory calls. HoldConfig freezes a running upload at the config
 * request, so pause and cancel can be applied mid-way. Two tests save a record first and let
 * GetAndTransferFiles restore it, as a restart would.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Aliyun.OSS;
using Autofac;
using CourseDesign.Model.Transfer;
using CourseDesign.Service.FileUpload;
using Xunit;

namespace LikeLiveFileUpload.Tests
{
    /// <summary>
    /// Uploads through TransferFactory as the upload helper and the course design start them: POST file, GET file/config
    /// (decrypted), OSS put or multipart, PUT file, progress and result notices.
    /// </summary>
    public class UploadTests
    {
        /// <summary>
        /// Starts a teacher upload with an empty UploadFileInfo, a callback answering true and one
        /// doing nothing. The tests still wait for a notice to see how it ended.
        /// </summary>
        static Task Upload(TransferHost host, string path) =>
            host.Factory.StartUpload(TransferSource.Teacher, null, new UploadFileInfo(), path, () => Task.FromResult(true), () => { });

        /// <summary>
        /// Single throws unless exactly one teacher upload is running, which holds because each
        /// test starts one per host.
        /// </summary>
        static string UploadingId(TransferHost host) =>
            host.Factory.GetUploadingFiles(TransferSource.Teacher, TransferType.Upload).Single().Id;

        /// <summary> Holds the reply to GET file/config (asked once the upload is past its MD5) until the caller lets it go. </summary>
        static TaskCompletionSource<bool> HoldConfig(TransferHost host, out Task asked)
        {
            var config = new TaskCompletionSource<bool>();
            var request = new TaskCompletionSource<bool>();
            // Every other route replies at once; only GET /file/config is held, so the upload
            // stops at that one step.
            host.Server.BeforeReply = route =>
            {
                if (route != "GET /file/config")
                    return Task.CompletedTask;
                // TrySetResult, because the config may be asked for more than once and a second
                // SetResult would throw.
                request.TrySetResult(true);
                // The reply waits for the task returned below; a test that never sets it leaves
                // the upload stuck there.
                return config.Task;
            };
            asked = request.Task;
            return config;
        }

        [Fact]
        public async Task Small_file_is_put_whole_and_its_record_completed()
        {
            using (var host = new TransferHost())
            {
                var path = host.NewFile("notes.txt", 3000);
                await Upload(host, path);

                // Waits for whichever end notice comes first, so a failure shows up as an
                // assertion on Status instead of a timeout.
                var done = await host.WaitFor(n => n.Status == TransferStatus.Success || n.Status == TransferStatus.Error);
                Assert.Equal(TransferStatus.Success, done.Status);
                // Exactly one completion must reach the server, carrying the notice's id and the
                // OSS url.
                var completed = Assert.Single(host.Server.Completed);
                Assert.Equal(done.Id, (string)completed["id"]);
                var url = (string)completed["filePath"];
                // The url must be in the input bucket under other/.
                Assert.StartsWith("https://input.oss.loopback/other/", url);
                Assert.Equal(File.ReadAllBytes(path), File.ReadAllBytes(TransferHost.OssObject(url)));
                // A successful upload deletes its record, so a later GetAndTransferFiles won't
                // resume it.
                Assert.Null(host.Records.GetRecordInfo(done.Id));
            }
        }

        [Fact]
        public async Task File_without_an_extension_is_uploaded()
        {
            using (var host = new TransferHost())
            {
                // A name with no dot still uploads; only Success is checked.
                await Upload(host, host.NewFile("README", 3000));

                var done = await host.WaitFor(n => n.Status == TransferStatus.Success || n.Status == TransferStatus.Error);
                Assert.Equal(TransferStatus.Success, done.Status);
            }
        }

        [Fact]
        public async Task Large_file_resumes_its_multipart_upload_from_the_saved_record()
        {
            using (var host = new TransferHost())
            {
                // 6 MB plus 1234 bytes, large enough to be planned as a multipart upload, as the
                // OssUploadWay assertion below confirms.
                var path = host.NewFile("lesson.pptx", 6 * TransferHost.MB + 1234);
                // An earlier run got as far as three parts: its record, its part list and the parts the store holds.
                // The store's parts are zeros, so the object shows that they were not sent again.
                var record = await host.Service(TransferType.Upload).CreateRecordInfo(TransferSource.Teacher, null, new UploadFileInfo(), path);
                // TryCreateUploads plans the OSS upload for the record's id; the tuple's first
                // item isn't used here.
                var (_, uploads) = await host.Container.Resolve<FileUploadFactory>().TryCreateUploads(record.GetId(), path, Guid.NewGuid().ToString("D"));
                var upload = Assert.Single(uploads);
                Assert.Equal(OssUploadWay.Part, upload.OssUploadWay);
                var client = new OssClient("oss.loopback", "id", "secret");
                // The multipart upload is opened on the bucket and object name of the plan, and
                // its id is stored back in the plan, so the resumed run finds these parts.
                upload.UploadId = client.InitiateMultipartUpload(new InitiateMultipartUploadRequest("input", upload.OssObjectName)).UploadId;
                // Parts 1 to 3 hold 1 MB of zeros each, 3 MB in all, while the file holds 6 MB
                // plus 1234 bytes of random data.
                for (var part = 1; part <= 3; part++)
                    client.UploadPart(new UploadPartRequest("input", upload.OssObjectName, upload.UploadId)
                    { InputStream = new MemoryStream(new byte[TransferHost.MB]), PartSize = TransferHost.MB, PartNumber = part });
                record.OssUploadFileInfos = uploads;
                // The saved record with its part list is what GetAndTransferFiles reads back.
                host.Records.SaveUploadFiles(record);

                NotifyFileInfo listed = null;
                // The restored file is listed once, as Waiting, before it is sent again.
                await host.Factory.GetAndTransferFiles(list => listed = list.Single());
                Assert.Equal(TransferStatus.Waiting, listed.Status);

                var done = await host.WaitFor(n => n.Status == TransferStatus.Success || n.Status == TransferStatus.Error);
                Assert.Equal(TransferStatus.Success, done.Status);
                var stored = File.ReadAllBytes(TransferHost.OssObject((string)host.Server.Completed.Single()["filePath"]));
                var original = File.ReadAllBytes(path);
                Assert.Equal(original.Length, stored.Length);
                // The first 3 MB are still zeros, so parts 1 to 3 were kept. Everything from 3 MB
                // on matches the file, so only the rest was sent.
                Assert.All(stored.Take(3 * TransferHost.MB), b => Assert.Equal(0, b));
                Assert.Equal(original.Skip(3 * TransferHost.MB), stored.Skip(3 * TransferHost.MB));
                Assert.Null(host.Records.GetRecordInfo(record.GetId()));
            }
        }

        [Fact]
        public async Task Paused_upload_keeps_its_record_and_finishes_when_sent_again()
        {
            using (var host = new TransferHost())
            {
                // The hold is set before the upload starts, so the config request can't slip past
                // it.
                var config = HoldConfig(host, out var asked);
                var path = host.NewFile("video.mp3", 6 * TransferHost.MB);
                await Upload(host, path);
                // Once the config request arrives, the upload is running and held, which gives a
                // fixed point to pause at.
                await asked;
                var id = UploadingId(host);

                host.Factory.PauseUploadFile(id);
                // Released only after the pause, so the upload meets the pause when it goes on.
                config.SetResult(true);
                // A paused upload reports Error for its id but keeps its record and completes
                // nothing.
                await host.WaitFor(n => n.Id == id && n.Status == TransferStatus.Error);
                Assert.NotNull(host.Records.GetRecordInfo(id));
                Assert.Empty(host.Server.Completed);

                // Sending it again reuses the same id and finishes with the whole file stored.
                host.Factory.ReUploadFile(id);
                await host.WaitFor(n => n.Id == id && n.Status == TransferStatus.Success);
                var url = (string)host.Server.Completed.Single()["filePath"];
                Assert.Equal(File.ReadAllBytes(path), File.ReadAllBytes(TransferHost.OssObject(url)));
            }
        }

        [Fact]
        public async Task Cancelled_upload_drops_its_record_and_is_never_completed()
        {
            using (var host = new TransferHost())
            {
                var config = HoldConfig(host, out var asked);
                await Upload(host, host.NewFile("draft.docx", 6 * TransferHost.MB));
                await asked;
                var id = UploadingId(host);

                // Same steps as the pause test, but a cancel ends with the record deleted and no
                // completion.
                host.Factory.CancelUploadFile(id);
                config.SetResult(true);
                await host.WaitFor(n => n.Id == id && n.Status == TransferStatus.Error);
                Assert.Null(host.Records.GetRecordInfo(id));
                Assert.Empty(host.Server.Completed);
            }
        }

        [Fact]
        public async Task Restored_upload_whose_file_is_gone_reports_it_missing()
        {
            using (var host = new TransferHost())
            {
                var path = host.NewFile("gone.pdf", 100);
                // The record made here is what GetAndTransferFiles finds after the file itself is
                // deleted.
                var record = await host.Service(TransferType.Upload).CreateRecordInfo(TransferSource.Teacher, null, new UploadFileInfo(), path);
                File.Delete(path);

                // A null callback is passed, since only the notice is checked.
                await host.Factory.GetAndTransferFiles(null);
                var notice = await host.WaitFor(n => n.Id == record.GetId() && n.Status == TransferStatus.Error);
                // The notice carries the fixed missing-file message.
                Assert.Equal("文件不存在", notice.Msg);
            }
        }

        [Fact]
        public async Task File_check_refuses_too_big_and_false_mp4_files()
        {
            using (var host = new TransferHost())
            {
                SendCode? code = null;
                var big = host.NewFile("big.png", 2000);
                // 2000 bytes against a limit of 1000 fails, and the callback receives FileTooBig.
                Assert.False(await host.Factory.CheckFileValid(big, 1000, (data, c, msg) => code = c));
                Assert.Equal(SendCode.FileTooBig, code);

                code = null;
                var fake = host.NewFile("fake.MP4", 2000);
                // With no size limit, the upper-case .MP4 extension is still checked as MP4, and
                // random content fails with NotMp4File.
                Assert.False(await host.Factory.CheckFileValid(fake, long.MaxValue, (data, c, msg) => code = c));
                Assert.Equal(SendCode.NotMp4File, code);

                var mp4 = host.LocalPath("real.mp4");
                // Four bytes followed by 'ftyp' and 'mp42', with no media after them, are enough
                // to pass the check.
                File.WriteAllBytes(mp4, new byte[] { 0, 0, 0, 0x18, (byte)'f', (byte)'t', (byte)'y', (byte)'p', (byte)'m', (byte)'p', (byte)'4', (byte)'2' });
                Assert.True(await host.Factory.CheckFileValid(mp4, long.MaxValue, (data, c, msg) => code = c));
            }
        }
    }
}
