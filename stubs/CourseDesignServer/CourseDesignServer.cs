// Stand-in for the product's business server (not available here). It serves on 127.0.0.1 the endpoints that the
// course-design uploads and downloads call: POST file (creates the file record and gives it an id), PUT file (completes
// it), GET file/config (the OSS settings, AES-encrypted with the key the client code holds), and GET of any other path
// as a file under the OSS stand-in folder, honouring "Range: bytes=n-".
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CourseDesignServer
{
    public sealed class CourseDesignServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _ossDir;

        public string Address { get; }

        /// <summary> File records by id, as created by POST file and completed by PUT file. </summary>
        public ConcurrentDictionary<string, JObject> Files { get; } = new ConcurrentDictionary<string, JObject>();

        /// <summary> Bodies of PUT file, in order. </summary>
        public ConcurrentQueue<JObject> Completed { get; } = new ConcurrentQueue<JObject>();

        /// <summary> Awaited before each reply with "METHOD path" (lets a caller hold a reply). </summary>
        public Func<string, Task> BeforeReply { get; set; }

        public CourseDesignServer(int port, string ossDir)
        {
            _ossDir = ossDir;
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Address = $"http://127.0.0.1:{port}";
            _listener.Prefixes.Add(Address + "/");
            _listener.Start();
            Task.Run(Serve);
        }

        private static void Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 0;
            var ossDir = args.Length > 1 ? args[1] : Path.Combine(Path.GetTempPath(), "oss-stand-in");
            using (var server = new CourseDesignServer(port, ossDir))
            {
                Console.WriteLine(server.Address);
                System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
            }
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
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(() => Reply(context));
            }
        }

        private async Task Reply(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            try
            {
                var route = request.HttpMethod + " " + request.Url.AbsolutePath;
                if (BeforeReply != null)
                    await BeforeReply(route);
                string body;
                using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                    body = reader.ReadToEnd();
                switch (route)
                {
                    case "POST /file":
                        var created = JObject.Parse(body);
                        if (string.IsNullOrEmpty((string)created["id"]))
                            created["id"] = Guid.NewGuid().ToString("N");
                        Files[(string)created["id"]] = created;
                        WriteJson(response, created);
                        break;
                    case "PUT /file":
                        var completed = JObject.Parse(body);
                        Files[(string)completed["id"]] = completed;
                        Completed.Enqueue(completed);
                        WriteJson(response, completed);
                        break;
                    case "GET /file/config":
                        WriteJson(response, Encrypt(new JObject
                        {
                            ["accessKeyId"] = "loopback",
                            ["accessKeySecret"] = "loopback",
                            ["endpoint"] = "oss.loopback",
                            ["inputBucketName"] = "input",
                            ["outputBucketName"] = "output",
                        }.ToString(Formatting.None)));
                        break;
                    default:
                        WriteFile(request, response, Path.Combine(_ossDir, Uri.UnescapeDataString(request.Url.AbsolutePath.TrimStart('/'))));
                        break;
                }
            }
            catch (Exception e)
            {
                response.StatusCode = 500;
                Console.WriteLine(e);
            }
            response.Close();
        }

        private static void WriteJson(HttpListenerResponse response, JToken result)
        {
            var data = Encoding.UTF8.GetBytes(new JObject { ["status"] = 0, ["message"] = "", ["result"] = result }.ToString(Formatting.None));
            response.ContentType = "application/json; charset=utf-8";
            response.OutputStream.Write(data, 0, data.Length);
        }

        private static void WriteFile(HttpListenerRequest request, HttpListenerResponse response, string path)
        {
            if (!File.Exists(path))
            {
                response.StatusCode = 404;
                return;
            }
            using (var stream = File.OpenRead(path))
            {
                long start = 0;
                var range = request.Headers["Range"];
                if (range != null && range.StartsWith("bytes=") && range.EndsWith("-"))
                {
                    start = long.Parse(range.Substring(6, range.Length - 7));
                    response.StatusCode = 206;
                    response.AddHeader("Content-Range", $"bytes {start}-{stream.Length - 1}/{stream.Length}");
                }
                stream.Seek(start, SeekOrigin.Begin);
                response.ContentLength64 = stream.Length - start;
                stream.CopyTo(response.OutputStream);
            }
        }

        /// <summary> AES-128-CBC with zero padding, the key and IV that CourseDesign.Common.EncryptHelper holds. </summary>
        private static string Encrypt(string text)
        {
            using (var aes = new RijndaelManaged { Mode = CipherMode.CBC, Padding = PaddingMode.Zeros, KeySize = 128, BlockSize = 128 })
            {
                aes.Key = Encoding.UTF8.GetBytes("YOUR_AES_KEY_16B");
                aes.IV = Encoding.UTF8.GetBytes("YOUR_AES_IV_16BY");
                var data = Encoding.UTF8.GetBytes(text);
                return Convert.ToBase64String(aes.CreateEncryptor().TransformFinalBlock(data, 0, data.Length));
            }
        }

        public void Dispose() => _listener.Close();
    }
}
