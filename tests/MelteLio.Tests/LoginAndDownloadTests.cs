/*
 * Tests login state and the web helpers. A LoginInfo singleton in a fresh Autofac container feeds
 * ServiceHelper.GetToken and Constant.LoginParam. The other tests run ServiceHelper,
 * SourcesDownloadServer and UserLoginServer against a LoopbackServer, whose reply function picks
 * each answer and whose Requests queue shows what was sent. The container and Constant are
 * statics, so each test sets the values it reads before it acts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Autofac;
using Common.CommonLibrary.Extensions;
using Common.Model.Login;
using Common.ServiceLocator;
using SolreVia;
using SolreVia.Common;
using SolreVia.Server;
using Xunit;

namespace MelteLio.Tests
{
    public class LoginAndDownloadTests : IDisposable
    {
        readonly string _dir = Path.Combine(Path.GetTempPath(), "melte-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(_dir)) Directory.Delete(_dir, true);
        }

        [Fact]
        public void LoginJsonGivesTheTokenUntilLogout()
        {
            var builder = new ContainerBuilder();
            builder.RegisterType<LoginInfo>().SingleInstance();
            // Replacing AutofacLocator.Current with a container that holds LoginInfo as a single
            // instance means every Resolve of LoginInfo, here and in the code under test, gets the
            // same object; with no Param set, the token is an empty string.
            AutofacLocator.Current = builder.Build();
            Assert.Equal(string.Empty, ServiceHelper.GetToken());

            var loginInfo = AutofacLocator.Current.Resolve<LoginInfo>();
            // The JSON has a token, a user with an id, a name and a one-entry idEntityList, and a
            // single organisation.
            loginInfo.Param = "{\"token\":\"t-1\",\"userInfo\":{\"id\":\"u1\",\"name\":\"张\",\"idEntityList\":[2]},\"orgList\":[{\"id\":\"o1\",\"orgName\":\"一中\"}]}"
                .JsonDeserializeObject<LoginResultParam>();

            Assert.Equal("t-1", ServiceHelper.GetToken());
            Assert.Equal("u1", Constant.LoginParam.UserInfo.Id);
            Assert.Equal(new[] { 2 }, Constant.LoginParam.UserInfo.IdEntityList);
            Assert.Equal("一中", Constant.LoginParam.OrgList.Single().OrgName);

            // Clearing Param clears Constant.LoginParam as well, and the token goes back to an
            // empty string, not null.
            loginInfo.Param = null;
            Assert.Null(Constant.LoginParam);
            Assert.Equal(string.Empty, ServiceHelper.GetToken());
        }

        [Fact]
        public void ServiceJsonIsReadIntoItsModel()
        {
            // The reply passes no headers, so LoopbackServer sends its default "application/json;
            // charset=utf-8".
            using (var server = new LoopbackServer(r => (200, Encoding.UTF8.GetBytes("{\"code\":\"0\",\"msg\":\"ok\",\"ok\":true}"), null)))
            {
                var result = ServiceHelper.GetjsonModel<UserLogPostResult>(ServiceHelper.GetJson(server.Address + "/comms/microLecturer/updateUserIntegral?type=1"));
                Assert.True(result.ok);
                // Single() also proves that exactly one request was made, and PathAndQuery shows
                // the query string arrived unchanged.
                Assert.Equal("/comms/microLecturer/updateUserIntegral?type=1", server.Requests.Single().Url.PathAndQuery);
            }
        }

        [Fact]
        public void ServiceJsonWithoutCharsetIsReadAsUtf8()
        {
            var json = "{\"msg\":\"积分已更新\"}";
            // Content-Type carries no charset and the body holds non-ASCII text, so the equality
            // holds only if GetJson decodes the bytes as UTF-8.
            using (var server = new LoopbackServer(r => (200, Encoding.UTF8.GetBytes(json), new Dictionary<string, string> { ["Content-Type"] = "application/json" })))
            {
                Assert.Equal(json, ServiceHelper.GetJson(server.Address + "/comms/microLecturer/updateUserIntegral?type=1"));
            }
        }

        [Fact]
        public void SourceDownloadResumesFromWhatIsOnDisk()
        {
            // Casting to byte wraps every 256 values, so for example position 1000 holds 1000 mod
            // 256 = 232.
            var content = Enumerable.Range(0, 3000).Select(i => (byte)i).ToArray();
            using (var server = new LoopbackServer(r =>
            {
                var range = r.Headers["Range"];
                // For "bytes=1000-", Substring(6) drops "bytes=" and TrimEnd('-') leaves "1000".
                // The reply is then 206 with the content from 1000 onward; with no Range header it
                // is 200 with everything.
                int start = range == null ? 0 : int.Parse(range.Substring(6).TrimEnd('-'));
                return (range == null ? 200 : 206, content.Skip(start).ToArray(), null);
            }))
            {
                Directory.CreateDirectory(_dir);
                var file = Path.Combine(_dir, "course.pptx");
                // The first 1000 bytes are already on disk before the download starts.
                File.WriteAllBytes(file, content.Take(1000).ToArray());

                Assert.True(new SourcesDownloadServer().Download(server.Address + "/course.pptx", file));
                Assert.Equal(content, File.ReadAllBytes(file));
                // The single request asked for "bytes=1000-", so Download resumed from the file's
                // length and appended the rest instead of fetching it all again.
                Assert.Equal("bytes=1000-", server.Requests.Single().Headers["Range"]);

                // Putting a "1" before the port digits points the request at a port other than
                // this server's, and Download is expected to return false rather than throw.
                Assert.False(new SourcesDownloadServer().Download(server.Address.Replace("http://127.0.0.1:", "http://127.0.0.1:1"), Path.Combine(_dir, "none.pptx")));
            }
        }

        [Fact]
        public void HeadImageIsKeptOrNullWithoutThrowing()
        {
            var image = new byte[] { 1, 2, 3 };
            // Only /head.png gets 200 with the image bytes; any other path gets 404 with a JSON
            // body.
            using (var server = new LoopbackServer(r => r.Url.AbsolutePath == "/head.png"
                ? (200, image, null)
                : (404, Encoding.UTF8.GetBytes("{\"msg\":\"not found\"}"), null)))
            {
                // SetImg is expected to save under Constant.designInkPath, so pointing it at _dir
                // lets the StartsWith check work and lets Dispose remove the file.
                Constant.designInkPath = _dir;
                var path = new UserLoginServer().SetImg(server.Address + "/head.png").Result;
                Assert.StartsWith(_dir, path);
                Assert.Equal(image, File.ReadAllBytes(path));

                // A 404 gives a null result, not an exception.
                Assert.Null(new UserLoginServer().SetImg(server.Address + "/none.png").Result);
            }
        }
    }
}
