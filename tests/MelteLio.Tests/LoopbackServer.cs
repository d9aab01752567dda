/*
 * Serves HTTP on a free loopback port for tests. The constructor picks the port, starts an
 * HttpListener and runs Serve in the background. Serve takes one request at a time, records it in
 * Requests, asks the reply function for a status, body and headers, and writes them out. Dispose
 * closes the listener, which ends Serve's loop.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

// The whiteboard keeps its state in statics (Constant, AutofacLocator): the test classes run one after another.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace MelteLio.Tests
{
    /// <summary>
    /// Loopback HTTP server for the whiteboard's web calls: answers each request with the reply function and keeps the requests.
    /// </summary>
    public sealed class LoopbackServer : IDisposable
    {
        readonly HttpListener _listener = new HttpListener();
        /// <summary>
        /// The reply returns a status, a body and optional headers; null headers mean the default
        /// JSON content type. The body is written by its Length, so it must not be null.
        /// </summary>
        readonly Func<HttpListenerRequest, (int status, byte[] body, Dictionary<string, string> headers)> _reply;
        public ConcurrentQueue<HttpListenerRequest> Requests { get; } = new ConcurrentQueue<HttpListenerRequest>();
        public string Address { get; }

        public LoopbackServer(Func<HttpListenerRequest, (int status, byte[] body, Dictionary<string, string> headers)> reply)
        {
            _reply = reply;
            // A TcpListener bound to port 0 lets the OS choose a free port; it is stopped again so
            // HttpListener can take the same port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Address = $"http://127.0.0.1:{port}";
            // HttpListener prefixes must end with "/", so the prefix covers every path on this
            // port.
            _listener.Prefixes.Add(Address + "/");
            _listener.Start();
            Task.Run(Serve);
        }

        async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext ctx;
                // Once Dispose closes the listener, the pending GetContextAsync throws, and
                // returning here ends the loop.
                try { ctx = await _listener.GetContextAsync(); }
                catch { return; }
                // Requests are queued before the reply is built, in arrival order, because Serve
                // handles one request at a time.
                Requests.Enqueue(ctx.Request);
                var (status, body, headers) = _reply(ctx.Request);
                ctx.Response.StatusCode = status;
                // A Content-Type in the reply's headers wins; otherwise JSON in UTF-8 is sent. The
                // loop below then copies every header, Content-Type included.
                ctx.Response.ContentType = headers != null && headers.TryGetValue("Content-Type", out var type) ? type : "application/json; charset=utf-8";
                foreach (var header in headers ?? new Dictionary<string, string>())
                    ctx.Response.Headers[header.Key] = header.Value;
                ctx.Response.OutputStream.Write(body, 0, body.Length);
                // Closing the response finishes it, so the client gets the full body.
                ctx.Response.Close();
            }
        }

        public void Dispose() => _listener.Close();
    }
}
