// Stand-in for NamedPipeWrapper: a pipe server that takes any number of clients, hands on their messages and pushes to them all.
using System;
using System.Collections.Generic;
using System.IO.Pipes;
using System.Threading;

namespace NamedPipeWrapper
{
    public class NamedPipeServer<T>
    {
        private readonly string _pipeName;
        private readonly PipeSecurity _security;
        private readonly List<NamedPipeConnection<T, T>> _connections = new List<NamedPipeConnection<T, T>>();

        public NamedPipeServer(string pipeName, PipeSecurity pipeSecurity = null)
        {
            _pipeName = pipeName;
            _security = pipeSecurity;
        }

        public event Action<NamedPipeConnection<T, T>, T> ClientMessage;
        public event Action<Exception> Error;

        /// <summary>
        /// The library's server also has Stop and raises ClientConnected and ClientDisconnected;
        /// this stub has none of these, so its accept thread runs until the process ends or an
        /// exception ends the loop.
        /// </summary>
        public void Start()
        {
            new Thread(AcceptLoop) { IsBackground = true, Name = "NamedPipeServer " + _pipeName }.Start();
        }

        public void PushMessage(T message)
        {
            NamedPipeConnection<T, T>[] connections;
            lock (_connections) connections = _connections.ToArray();
            foreach (var connection in connections)
                connection.PushMessage(message);
        }

        private void AcceptLoop()
        {
            try
            {
                while (true)
                {
                    // The library hands each client a separately named data pipe over this one;
                    // here each client talks on the pipe instance it connected to.
                    var stream = CreateStream();
                    stream.WaitForConnection();
                    var connection = new NamedPipeConnection<T, T>(stream);
                    connection.Message += (c, m) => ClientMessage?.Invoke(c, m);
                    connection.Error += e => Error?.Invoke(e);
                    connection.Disconnected += c => { lock (_connections) _connections.Remove(c); };
                    lock (_connections) _connections.Add(connection);
                    connection.Open();
                }
            }
            catch (Exception e) when (!(e is ThreadAbortException))
            {
                Error?.Invoke(e);
            }
        }

        /// <summary>Byte-mode pipe; the access rule applies where the platform supports it (Windows), elsewhere the pipe opens without it.</summary>
        private NamedPipeServerStream CreateStream()
        {
            const int instances = NamedPipeServerStream.MaxAllowedServerInstances;
            if (_security != null)
            {
                try
                {
                    return new NamedPipeServerStream(_pipeName, PipeDirection.InOut, instances, PipeTransmissionMode.Byte,
                        PipeOptions.Asynchronous, 0, 0, _security);
                }
                catch (PlatformNotSupportedException) { }
                catch (NotImplementedException) { }
            }
            return new NamedPipeServerStream(_pipeName, PipeDirection.InOut, instances, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
        }
    }
}
