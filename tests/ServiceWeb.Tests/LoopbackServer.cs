/*
 * Picks a free loopback port, starts an HttpListener on it and serves requests one at a time on a
 * background task. Each request's body is read as UTF-8 and recorded in Requests, and the reply
 * function's status and body are sent back as UTF-8 JSON. Dispose closes the listener, which ends
 * the loop.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace ServiceWeb.Tests
{
    /// <summary>
    /// A loopback HTTP server for the tests: answers each request with the reply function and keeps what it was sent.
    /// </summary>
    public sealed class LoopbackServer : IDisposable
    {
        readonly HttpListener _listener = new HttpListener();
        readonly Func<HttpListenerRequest, string, (int status, string body)> _reply;
        public ConcurrentQueue<(string method, string url, string body)> Requests { get; } = new ConcurrentQueue<(string, string, string)>();
        public string Address { get; }

        public LoopbackServer(Func<HttpListenerRequest, string, (int status, string body)> reply)
        {
            _reply = reply;
            // Port 0 lets the system choose a free port; the probe is stopped so that HttpListener
            // can bind to that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Address = $"http://127.0.0.1:{port}";
            _listener.Prefixes.Add(Address + "/");
            _listener.Start();
            Task.Run(Serve);
        }

        async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext ctx;
                // GetContextAsync throws once the listener is closed, and returning here ends the
                // serve loop.
                try { ctx = await _listener.GetContextAsync(); }
                catch { return; }
                string body;
                using (var reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
                    body = reader.ReadToEnd();
                // The request is recorded before the reply is sent, so it is already in Requests
                // when the client's awaited call returns.
                Requests.Enqueue((ctx.Request.HttpMethod, ctx.Request.Url.PathAndQuery, body));
                var (status, text) = _reply(ctx.Request, body);
                // A null body from the reply function is sent as an empty response.
                var data = Encoding.UTF8.GetBytes(text ?? "");
                ctx.Response.StatusCode = status;
                ctx.Response.ContentType = "application/json; charset=utf-8";
                ctx.Response.OutputStream.Write(data, 0, data.Length);
                ctx.Response.Close();
            }
        }

        public void Dispose() => _listener.Close();
    }
}
