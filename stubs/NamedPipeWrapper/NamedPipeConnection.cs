// Stand-in for NamedPipeWrapper: one open pipe; each message is a 4-byte length followed by the BinaryFormatter bytes of the object.
using System;
using System.IO;
using System.IO.Pipes;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;

namespace NamedPipeWrapper
{
    public class NamedPipeConnection<TRead, TWrite>
    {
        private readonly PipeStream _stream;
        private readonly BinaryFormatter _formatter = new BinaryFormatter();
        private volatile bool _closed;

        internal NamedPipeConnection(PipeStream stream)
        {
            _stream = stream;
        }

        internal event Action<NamedPipeConnection<TRead, TWrite>, TRead> Message;
        internal event Action<NamedPipeConnection<TRead, TWrite>> Disconnected;
        internal event Action<Exception> Error;

        internal void Open()
        {
            new Thread(ReadLoop) { IsBackground = true, Name = "NamedPipeConnection" }.Start();
        }

        /// <summary>
        /// The library queues the message and writes it on its own writer thread; here the write
        /// runs on the caller's thread and blocks until flushed.
        /// </summary>
        internal void PushMessage(TWrite message)
        {
            try
            {
                var buffer = new MemoryStream();
                _formatter.Serialize(buffer, message);
                // The library writes this length in network (big-endian) byte order; BitConverter
                // uses the machine's order, which is little-endian on x86 and x64.
                var length = BitConverter.GetBytes((int)buffer.Length);
                lock (_stream)
                {
                    _stream.Write(length, 0, length.Length);
                    buffer.WriteTo(_stream);
                    _stream.Flush();
                }
            }
            catch (Exception e)
            {
                if (!_closed) Error?.Invoke(e);
            }
        }

        internal void Close()
        {
            _closed = true;
            _stream.Dispose();
        }

        private void ReadLoop()
        {
            try
            {
                byte[] length;
                while ((length = ReadExactly(4)) != null)
                {
                    var body = ReadExactly(BitConverter.ToInt32(length, 0));
                    if (body == null) break;
                    Message?.Invoke(this, (TRead)_formatter.Deserialize(new MemoryStream(body)));
                }
            }
            catch (Exception e) when (!(e is ThreadAbortException))
            {
                if (!_closed) Error?.Invoke(e);
            }
            if (_closed) return;
            Close();
            Disconnected?.Invoke(this);
        }

        /// <summary>Reads <paramref name="count"/> bytes, or null when the other end closed the pipe.</summary>
        private byte[] ReadExactly(int count)
        {
            var bytes = new byte[count];
            for (int read = 0, n; read < count; read += n)
            {
                n = _stream.Read(bytes, read, count - read);
                if (n == 0) return null;
            }
            return bytes;
        }
    }
}
