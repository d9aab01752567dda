/*
 * Tests UploadLiveVideo between a loopback HttpListener, which answers as the live web API, and a
 * named pipe server that plays 018's side. The constructor takes a free port, starts the request
 * loop and puts the login and config in AutofacLocator. It then builds the upload over a real
 * LiveService. Each test writes a shell script as the helper the upload starts, which records its
 * pid, and saves a recording. It then starts the upload, opens the pipe named after that pid,
 * checks the request and pushes 018's notifications. Finally it checks the reported statuses and
 * the POST to /live/video.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Common.Model.Login;
using Common.ServiceLocator;
using Common.ServiceWeb;
using CourseDesign.Model.Config;
using MicroLecturerLive.Common;
using MicroLecturerLive.IServices;
using MicroLecturerLive.Models.LikeLiveUpload;
using LikeLiveFileUpload.Model;
using MicroLecturerLive.Services;
using MicroLecturerLive.ViewModel.Upload;
using NamedPipeWrapper;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MicroLecturerLive.ViewModel.Tests
{
    /// <summary>
    /// The recorded live video handed to the upload helper (018) over its pipe, and 018's answer handed on to the live web API
    /// (a loopback server for live/video).
    /// </summary>
    public class UploadLiveVideoTests : IDisposable
    {
        class Config : IConfigService
        {
            /// <summary>
            /// Url is filled in by the constructor once the free port is known.
            /// </summary>
            public string Url;
            public string GetFFmpegPath() => null;
            public AppSettingInfo GetConfig() => new AppSettingInfo { ServiceUrl = Url, H5Url = "http://127.0.0.1:1" };
        }

        readonly HttpListener _listener = new HttpListener();
        readonly ConcurrentQueue<string> _posts = new ConcurrentQueue<string>();
        /// <summary>
        /// Goes into the JSON body's status field of every API reply; the refusal test sets it to
        /// 500. The HTTP status itself stays at the listener's default of 200.
        /// </summary>
        int _status = 200;
        readonly string _liveId = Guid.NewGuid().ToString("N");
        readonly LoginInfo _loginInfo = new LoginInfo { LoginJson = "{\"userInfo\":{\"id\":\"t1\",\"imId\":\"u1\"}}", Param = new CourseDesign.Model.LoginResultParam { Token = "tk", UserInfo = new CourseDesign.Model.UserInfo { Id = "t1" } } };
        readonly UploadMessageTransfer _transfer = new UploadMessageTransfer();
        readonly UploadLiveVideo _upload;
        Process _helper;

        public UploadLiveVideoTests()
        {
            // Port 0 lets the OS choose a free port. The probe is stopped right away so
            // HttpListener can take that port with its prefix.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
            probe.Stop();
            _listener.Prefixes.Add(url);
            _listener.Start();
            // The request loop runs in the background for the whole test and ends when Dispose
            // closes the listener.
            Task.Run(Serve);
            // ServiceUrl gets the address without the trailing slash that the HttpListener prefix
            // needs.
            var config = new Config { Url = url.TrimEnd('/') };
            var builder = new ContainerBuilder();
            builder.RegisterInstance(_loginInfo);
            builder.RegisterInstance(config).As<IConfigService>();
            // AutofacLocator.Current is process-wide, so this container serves whatever looks up
            // the login or config during the test.
            AutofacLocator.Current = builder.Build();
            FFmpegRecordHelper.RecordDir = Path.Combine(Path.GetTempPath(), "LiveRecordTests");
            _upload = new UploadLiveVideo(_transfer, new LiveService(new DefaultServiceClient(config, _loginInfo)), _loginInfo);
        }

        async Task Serve()
        {
            // Each request is queued as its path, a space and its body, so a test can split the
            // two at the first space.
            while (_listener.IsListening)
            {
                HttpListenerContext ctx;
                // GetContextAsync throws once the listener is closed; returning there is how the
                // loop stops.
                try { ctx = await _listener.GetContextAsync(); }
                catch { return; }
                using (var reader = new StreamReader(ctx.Request.InputStream))
                    _posts.Enqueue(ctx.Request.Url.AbsolutePath + " " + reader.ReadToEnd());
                // With _status 500 the reply body is {"status":500,"message":""}.
                var data = Encoding.UTF8.GetBytes($"{{\"status\":{_status},\"message\":\"\"}}");
                ctx.Response.ContentType = "application/json";
                ctx.Response.OutputStream.Write(data, 0, data.Length);
                ctx.Response.Close();
            }
        }

        public void Dispose()
        {
            _transfer.Stop();
            // Kill throws InvalidOperationException when the process has already exited, which is
            // ignored.
            try { _helper?.Kill(); } catch (InvalidOperationException) { }
            _listener.Close();
        }

        /// <summary>Writes the helper the client starts (it notes its pid), and the recorded video of the live.</summary>
        string Record()
        {
            // The script writes its own pid ($$) to its path plus ".pid". Exec then replaces the
            // shell with sleep, so that pid stays alive for the 60 seconds.
            var script = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "upload-helper.sh");
            File.WriteAllText(script, "#!/bin/sh\necho $$ > \"$0.pid\"\nexec sleep 60\n");
            Process.Start("chmod", $"+x \"{script}\"").WaitForExit();
            // Removing an old pid file makes Serve018 wait for the one this run's helper writes.
            File.Delete(script + ".pid");
            // Marks the live as recorded, then writes a 3-byte file at the video path that
            // TryGetLiveVideoPath gives for it.
            FFmpegRecordHelper.SaveIsRecord(_liveId, true, "live one");
            FFmpegRecordHelper.TryGetLiveVideoPath(_liveId, out var mp4, null);
            File.WriteAllBytes(mp4, new byte[] { 1, 2, 3 });
            return script + ".pid";
        }

        /// <summary>The pipe server 018 runs, named after the helper's pid.</summary>
        NamedPipeServer<string> Serve018(string pidFile, BlockingCollection<string> received)
        {
            // Polls up to 500 times at 10 ms, about 5 seconds, for the helper to write its pid. If
            // the file never appears, ReadAllText throws.
            for (var i = 0; i < 500 && !File.Exists(pidFile); i++) Thread.Sleep(10);
            _helper = Process.GetProcessById(int.Parse(File.ReadAllText(pidFile).Trim()));
            var server = new NamedPipeServer<string>($"LikeLiveFileUpload_{_helper.Id}");
            server.ClientMessage += (c, m) => received.Add(m);
            server.Start();
            return server;
        }

        /// <summary>
        /// Builds 018's notification for a request. It echoes the key and paramType, sets seq to 0
        /// and double-encodes notifyStr as a JSON string. Inside it carries code 0 and data with
        /// the business taken from the request's options string, the given status, progress 100,
        /// convertFilePath live/v.mp4, duration 12.5 and fileSize 3.
        /// </summary>
        static string Notify018(JObject request, string status) => new JObject
        {
            ["key"] = request["key"], ["seq"] = 0, ["paramType"] = request["paramType"],
            ["notifyStr"] = new JObject
            {
                ["code"] = 0,
                ["data"] = new JObject
                {
                    ["business"] = JObject.Parse(request.Value<string>("options")).Value<string>("business"),
                    ["status"] = status, ["progress"] = 100, ["convertFilePath"] = "live/v.mp4", ["duration"] = 12.5, ["fileSize"] = 3
                }
            }.ToString()
        }.ToString();

        [Fact]
        public async Task Recorded_live_goes_to_018_and_its_success_to_the_live_api()
        {
            var pidFile = Record();
            var statuses = new BlockingCollection<TransferStatus>();
            _upload.ReceiveParam += (p, o) => statuses.Add(o.Status);
            // With the last argument true the request carries paramType 6, as asserted below; the
            // refusal test passes false and gets 7.
            Assert.True(await _upload.StartUpload(_liveId, "live one", "k1", true));

            var received = new BlockingCollection<string>();
            var server = Serve018(pidFile, received);
            // The upload sends its request once it reaches the pipe, waiting up to 10 seconds.
            Assert.True(received.TryTake(out var message, 10000));
            var request = JObject.Parse(message);
            Assert.Equal((int)LiveLiveTransferParamType.UploadLiveFile, request.Value<int>("paramType"));
            Assert.Equal(6, request.Value<int>("paramType"));
            Assert.Equal("k1", request.Value<string>("key"));
            Assert.EndsWith(_liveId + ".mp4", request.Value<string>("filePath"));
            var options = JObject.Parse(request.Value<string>("options"));
            Assert.Equal(2, options.Value<int>("userIdentity"));
            Assert.Equal(_liveId, JObject.Parse(options.Value<string>("business")).Value<string>("LiveId"));

            // An "uploading" notification is reported as Progress and a "success" one as Success,
            // in the order they were pushed.
            server.PushMessage(Notify018(request, "uploading"));
            server.PushMessage(Notify018(request, "success"));
            Assert.True(statuses.TryTake(out var status, 10000));
            Assert.Equal(TransferStatus.Progress, status);
            Assert.True(statuses.TryTake(out status, 10000), "no success");
            Assert.Equal(TransferStatus.Success, status);
            // The success made exactly one call to the API, at /live/video, with the live id,
            // 018's converted path and the uploading user's id.
            Assert.True(_posts.TryDequeue(out var post));
            Assert.StartsWith("/live/video ", post);
            var body = JObject.Parse(post.Substring(post.IndexOf(' ') + 1));
            Assert.Equal(_liveId, body.Value<string>("LiveId"));
            Assert.Equal("live/v.mp4", body.Value<string>("ConvertFilePath"));
            Assert.Equal("t1", body.Value<string>("UploadUserId"));
            // Waits up to about 5 seconds for the live's record folder to go, after which the live
            // no longer counts as recorded.
            for (var i = 0; i < 500 && Directory.Exists(Path.Combine(FFmpegRecordHelper.RecordDir, _liveId)); i++) await Task.Delay(10);
            Assert.Null(FFmpegRecordHelper.GetIsRecord(_liveId, out _, out _));
        }

        [Fact]
        public async Task Refused_by_the_live_api_keeps_018s_answer_and_reports_fail()
        {
            // The API answers with status 500 in its body, which the upload treats as a refusal.
            _status = 500;
            var pidFile = Record();
            var statuses = new BlockingCollection<TransferStatus>();
            _upload.ReceiveParam += (p, o) => statuses.Add(o.Status);
            Assert.True(await _upload.StartUpload(_liveId, "live one", "k2", false));

            var received = new BlockingCollection<string>();
            var server = Serve018(pidFile, received);
            Assert.True(received.TryTake(out var message, 10000));
            var request = JObject.Parse(message);
            Assert.Equal(7, request.Value<int>("paramType"));
            server.PushMessage(Notify018(request, "success"));
            Assert.True(statuses.TryTake(out var status, 10000));
            // Although 018 reported success, the refused POST makes the upload report Fail.
            Assert.Equal(TransferStatus.Fail, status);
            Assert.True(_posts.TryDequeue(out var post));
            Assert.StartsWith("/live/video ", post);
            // After the refusal the upload request data, including 018's converted path, is still
            // saved for the live.
            Assert.True(FFmpegRecordHelper.TryGetLiveVideoUploadRequestData(_liveId, out var saved));
            Assert.Contains("live/v.mp4", saved);
            // Removes the live's video and saved data, which the failed path left behind.
            FFmpegRecordHelper.DeleteLiveVideoFile(_liveId, true);
        }
    }
}
