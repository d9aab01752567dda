// Stand-in for the update centre of Update.exe (015), which can't be had here: a loopback HttpListener serving
// findProVersionCode, download.htm and commons/logs from the versions published to it.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace UpdateCenter
{
    public sealed class UpdateCenterServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly ConcurrentDictionary<string, PublishedVersion> _versions = new ConcurrentDictionary<string, PublishedVersion>();

        /// <summary>http://127.0.0.1:port, what the updater's address settings point at</summary>
        public string Address { get; }

        /// <summary>Error reports posted to commons/logs</summary>
        public ConcurrentQueue<JObject> Logs { get; } = new ConcurrentQueue<JObject>();

        /// <summary>Path and query of every request served</summary>
        public ConcurrentQueue<string> Requests { get; } = new ConcurrentQueue<string>();

        public UpdateCenterServer()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Address = $"http://127.0.0.1:{port}";
            _listener.Prefixes.Add(Address + "/");
            _listener.Start();
            Task.Run(Serve);
        }

        /// <summary>
        /// Publishes a version of a product; the file is served from where it lies. Returns its attachment id.
        /// </summary>
        public string Publish(string productCode, string versionCode, string filePath, string changeNote, bool isMustUpdate = false, bool release = true)
        {
            var id = Guid.NewGuid().ToString("N");
            _versions[id] = new PublishedVersion
            {
                ProductCode = productCode, VersionCode = versionCode, FilePath = filePath, ChangeNote = changeNote,
                FileSize = new FileInfo(filePath).Length, IsMustUpdate = isMustUpdate, Release = release, PublishTime = DateTime.Now
            };
            return id;
        }

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch
                {
                    return;
                }
                try
                {
                    Handle(context);
                }
                catch (Exception ex)
                {
                    Reply(context.Response, 500, "text/plain", Encoding.UTF8.GetBytes(ex.ToString()));
                }
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            Requests.Enqueue(request.Url.PathAndQuery);
            switch (request.Url.AbsolutePath)
            {
                case "/center/openservices/productversion/findProVersionCode":
                    ReplyJson(context.Response, FindVersion(request.QueryString["productCode"], request.QueryString["proVersionCode"], request.QueryString["release"]));
                    return;
                case "/center/file/download.htm":
                    var id = request.QueryString["fastDFSId"] ?? string.Empty;
                    if (_versions.TryGetValue(id, out var version) && File.Exists(version.FilePath))
                    {
                        Reply(context.Response, 200, "application/zip", File.ReadAllBytes(version.FilePath));
                        return;
                    }
                    Reply(context.Response, 404, "text/plain", Encoding.UTF8.GetBytes("no file " + id));
                    return;
                case "/commons/logs" when request.HttpMethod == "POST":
                    using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                    {
                        Logs.Enqueue(JObject.Parse(reader.ReadToEnd()));
                    }
                    ReplyJson(context.Response, new JObject { ["status"] = 0 });
                    return;
                default:
                    Reply(context.Response, 404, "text/plain", Encoding.UTF8.GetBytes("not found"));
                    return;
            }
        }

        /// <summary>
        /// status 0 with the newest version above the asked one (mandatory when any version skipped is), 2 when none is newer
        /// </summary>
        private JObject FindVersion(string productCode, string versionCode, string release)
        {
            bool.TryParse(release, out var releaseOnly);
            var versions = _versions.Where(v => v.Value.ProductCode == productCode && (v.Value.Release || !releaseOnly)).ToList();
            if (!versions.Any())
            {
                return new JObject { ["status"] = 1, ["message"] = "没有这个产品：" + productCode };
            }
            var newer = versions.Where(v => Compare(v.Value.VersionCode, versionCode) > 0)
                .OrderByDescending(v => v.Value.VersionCode.PadLeft(10, '0'), StringComparer.Ordinal).ToList();
            if (!newer.Any())
            {
                return new JObject { ["status"] = 2, ["message"] = "已经是最新版本" };
            }
            var newest = newer.First();
            return new JObject
            {
                ["status"] = 0,
                ["result"] = new JObject
                {
                    ["attachmentId"] = newest.Key,
                    ["changeNote"] = newest.Value.ChangeNote,
                    ["newesProVersionCode"] = newest.Value.VersionCode,
                    ["fileSize"] = newest.Value.FileSize,
                    ["isMustUpdate"] = newer.Any(v => v.Value.IsMustUpdate) ? 1 : 2,
                    ["publishTime"] = newest.Value.PublishTime.ToString("yyyy-MM-dd HH:mm:ss")
                }
            };
        }

        private static int Compare(string a, string b)
        {
            return string.CompareOrdinal((a ?? string.Empty).PadLeft(10, '0'), (b ?? string.Empty).PadLeft(10, '0'));
        }

        private static void ReplyJson(HttpListenerResponse response, JObject json)
        {
            Reply(response, 200, "application/json; charset=utf-8", Encoding.UTF8.GetBytes(json.ToString()));
        }

        private static void Reply(HttpListenerResponse response, int status, string contentType, byte[] data)
        {
            response.StatusCode = status;
            response.ContentType = contentType;
            response.ContentLength64 = data.Length;
            response.OutputStream.Write(data, 0, data.Length);
            response.Close();
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private class PublishedVersion
        {
            public string ProductCode, VersionCode, FilePath, ChangeNote;
            public long FileSize;
            public bool IsMustUpdate, Release;
            public DateTime PublishTime;
        }
    }
}
