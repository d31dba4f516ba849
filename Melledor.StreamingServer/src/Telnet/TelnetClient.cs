using System;
using System.Diagnostics;
using System.Net.Sockets;
using System.Text;

namespace Melledor.StreamingServer.Telnet
{
    /// <summary>
    /// One console connection. Reads the socket's text and raises Message once per whole line,
    /// line ending included; raises Disconnected when the peer closes and Error when the socket
    /// fails. Disposing closes the socket.
    /// </summary>
    internal class TelnetClient : IDisposable
    {
        public event EventHandler Disconnected;
        public event EventHandler<TelnetMessageEventArgs> Message;
        public event EventHandler<TelnetExceptionEventArgs> Error;

        private readonly string _remoteEndPoint;
        private readonly NetworkStream _stream;
        private readonly byte[] _buffer = new byte[1024];
        private readonly Decoder _decoder = Encoding.UTF8.GetDecoder();
        private readonly StringBuilder _text = new StringBuilder();
        private volatile bool _disposed;

        public TelnetClient(string remoteEndPoint, NetworkStream stream)
        {
            _remoteEndPoint = remoteEndPoint;
            _stream = stream;
            Program.Trace(TraceLevel.Info, "Telnet client {0} connected", _remoteEndPoint);
        }

        /// <summary>
        /// Set once the session has logged in.
        /// </summary>
        public bool Authenticated { get; set; }

        public void BeginRead()
        {
            _stream.BeginRead(_buffer, 0, _buffer.Length, OnRead, null);
        }

        private void OnRead(IAsyncResult result)
        {
            try
            {
                int count = _stream.EndRead(result);
                if (count == 0)
                {
                    if (!_disposed)
                        Disconnected?.Invoke(this, EventArgs.Empty);
                    return;
                }

                char[] chars = new char[_decoder.GetCharCount(_buffer, 0, count)];
                _decoder.GetChars(_buffer, 0, count, chars, 0);
                _text.Append(chars);
                int end;
                while (!_disposed && (end = _text.ToString().IndexOf('\n')) != -1)
                {
                    string line = _text.ToString(0, end + 1);
                    _text.Remove(0, end + 1);
                    Message?.Invoke(this, new TelnetMessageEventArgs(line));
                }
                if (!_disposed)
                    BeginRead();
            }
            catch (Exception e)
            {
                if (!_disposed)
                    Error?.Invoke(this, new TelnetExceptionEventArgs(e));
            }
        }

        /// <summary>
        /// Writes the bytes before returning, so a reply is out before the session can be closed;
        /// a failed write throws to the caller.
        /// </summary>
        public void BeginSend(byte[] data)
        {
            _stream.Write(data, 0, data.Length);
        }

        public void Dispose()
        {
            if (_disposed)
                return;
            _disposed = true;
            _stream.Dispose();
            Program.Trace(TraceLevel.Info, "Telnet client {0} disconnected", _remoteEndPoint);
        }
    }
}
