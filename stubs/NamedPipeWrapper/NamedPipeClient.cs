// Stand-in for NamedPipeWrapper: a pipe client that connects in the background, hands on the server's messages and pushes to it.
using System;
using System.IO.Pipes;
using System.Threading;

namespace NamedPipeWrapper
{
    public class NamedPipeClient<T>
    {
        private readonly string _pipeName;
        private readonly ManualResetEvent _connected = new ManualResetEvent(false);
        private NamedPipeClientStream _stream;
        private NamedPipeConnection<T, T> _connection;
        private volatile bool _stopped;

        public NamedPipeClient(string pipeName)
        {
            _pipeName = pipeName;
        }

        public event Action<NamedPipeConnection<T, T>, T> ServerMessage;
        public event Action<NamedPipeConnection<T, T>> Disconnected;
        public event Action<Exception> Error;

        public void Start()
        {
            _stopped = false;
            new Thread(Connect) { IsBackground = true, Name = "NamedPipeClient " + _pipeName }.Start();
        }

        /// <summary>Waits until the pipe is connected, at most <paramref name="millisecondsTimeout"/>; true when it is.</summary>
        public bool WaitForConnection(int millisecondsTimeout)
        {
            return _connected.WaitOne(millisecondsTimeout);
        }

        /// <summary>Sends to the server; dropped while not connected.</summary>
        public void PushMessage(T message)
        {
            _connection?.PushMessage(message);
        }

        public void Stop()
        {
            _stopped = true;
            _connected.Reset();
            _connection?.Close();
            _connection = null;
            _stream?.Dispose();
        }

        private void Connect()
        {
            try
            {
                // The library's client first receives a per-connection pipe name from the server
                // over this pipe and then opens that pipe; this stub talks on the named pipe
                // itself.
                _stream = new NamedPipeClientStream(".", _pipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
                while (!_stopped && !_stream.IsConnected)
                {
                    try { _stream.Connect(500); }
                    catch (TimeoutException) { }
                }
                if (_stopped) return;
                var connection = new NamedPipeConnection<T, T>(_stream);
                connection.Message += (c, m) => ServerMessage?.Invoke(c, m);
                connection.Error += e => Error?.Invoke(e);
                // By default the library's client reconnects when the server drops; this stub
                // stays disconnected until Start is called again.
                connection.Disconnected += c =>
                {
                    _connected.Reset();
                    _connection = null;
                    Disconnected?.Invoke(c);
                };
                _connection = connection;
                _connected.Set();
                connection.Open();
            }
            catch (Exception e) when (!(e is ThreadAbortException))
            {
                if (!_stopped) Error?.Invoke(e);
            }
        }
    }
}
