/*
 * Tests WhiteBoardService's chapter calls against a local HTTP server, and CourseServer's zip
 * unpacking on temp files. The service finds its server through the static Constant.RedirectUrl
 * and its token through the LoginInfo singleton in AutofacLocator.Current, so both are set before
 * the service is created. Each test gets its own temp folder, which Dispose deletes.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Autofac;
using Common.CommonLibrary.Extensions;
using Common.Model.Login;
using Common.ServiceLocator;
using SolreVia;
using SolreVia.Model;
using SolreVia.Server;
using SolreVia.Services;
using Xunit;

namespace MelteLio.Tests
{
    // The chapter download itself (CourseServer.DowndLoadPPTAndBoardContent) goes through DesigenPanelServer, whose
    // BitmapFrame callback field Mono can't load; its service calls and its unpacking are tested here.
    public class CourseDownloadTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for every test, so each test gets a fresh folder name.
        /// </summary>
        readonly string _dir = Path.Combine(Path.GetTempPath(), "melte-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            // Only the unpacking test creates the folder, hence the Exists check.
            if (Directory.Exists(_dir)) Directory.Delete(_dir, true);
        }

        [Fact]
        public void ChapterInfoAndBoardLinkComeFromTheService()
        {
            string chapter = null;
            using (var server = new LoopbackServer(r =>
            {
                // Every PUT gets a success reply, whatever the request holds.
                if (r.HttpMethod == "PUT")
                    return (200, Encoding.UTF8.GetBytes("{\"code\":\"0\",\"ok\":true}"), null);
                // Splitting on '/' leaves an empty first segment, so index 4 is the fourth
                // segment: /a/b/c/c1 gives c1.
                chapter = r.Url.AbsolutePath.Split('/')[4];
                // Only c1 has a result; any other chapter gets code 1 with ok false and a null
                // result.
                return (200, Encoding.UTF8.GetBytes(chapter == "c1"
                    ? "{\"code\":0,\"ok\":true,\"result\":{\"id\":\"1\",\"courseWarePptPath\":\"http://b.oss/zip/c1.pptx\",\"zipOrRarPath\":\"http://b.oss/zip/c1.zip\",\"zipMd5\":\"m\"}}"
                    : "{\"code\":1,\"ok\":false,\"result\":null}"), null);
            }))
            {
                Constant.RedirectUrl = server.Address;
                var builder = new ContainerBuilder();
                builder.RegisterType<LoginInfo>().SingleInstance();
                AutofacLocator.Current = builder.Build();
                // The token is stored on the singleton, and WhiteBoardService sends it as
                // access_token.
                AutofacLocator.Current.Resolve<LoginInfo>().Param = "{\"token\":\"t-9\"}".JsonDeserializeObject<LoginResultParam>();
                var service = new WhiteBoardService();

                var info = service.GetChapterInfo("c1").Result;
                Assert.Equal("http://b.oss/zip/c1.zip", info.zipOrRarPath);
                // Last() is the GetChapterInfo request, the only one made so far.
                Assert.Equal("t-9", server.Requests.Last().QueryString["access_token"]);
                Assert.True(service.CheckChapterLink("c1").Result);
                // c2 has no result, so both the link check and the existence check report false.
                Assert.False(service.CheckChapterLink("c2").Result);
                Assert.False(service.CheckChapterExists("course", "c2").Result);

                Assert.True(service.UpdateChapterLink(new CourseChapterSourceInfo()).Result);
                var put = server.Requests.Last();
                // The PUT goes to a fixed path and carries the same token.
                Assert.Equal("/client/course/other", put.Url.AbsolutePath);
                Assert.Equal("t-9", put.QueryString["access_token"]);
            }
        }

        [Fact]
        public void BoardPackageIsUnpackedInsideItsFolderOnly()
        {
            Directory.CreateDirectory(_dir);
            var zip = Path.Combine(_dir, "c1.zip");
            using (var archive = ZipFile.Open(zip, ZipArchiveMode.Create))
                foreach (var name in new[] { "pages/1.isf", "../evil.txt" })
                    using (var entry = archive.CreateEntry(name).Open())
                        entry.Write(new byte[] { 1, 2 }, 0, 2);
            var dest = Path.Combine(_dir, "out");
            Directory.CreateDirectory(dest);
            // A file left from an earlier unpacking, which must be gone afterwards.
            File.WriteAllText(Path.Combine(dest, "old.isf"), "old");

            new CourseServer().Decompression(zip, dest);

            Assert.Equal(new byte[] { 1, 2 }, File.ReadAllBytes(Path.Combine(dest, "pages", "1.isf")));
            // The destination is emptied before unpacking, so only the archive's entries remain.
            Assert.False(File.Exists(Path.Combine(dest, "old.isf")));
            // The entry climbing out with ../ must not be written next to the destination.
            Assert.False(File.Exists(Path.Combine(_dir, "evil.txt")));
        }
    }
}
