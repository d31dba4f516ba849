using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using Melledor.StreamingServer.CommsMessages;
using Melledor.StreamingServer.Properties;
using Melledor.StreamingServer.V264;

namespace Melledor.StreamingServer.Communication
{
    /// <summary>
    /// The framing of every encoder and player socket, plain or SSL: a message travels as [int32
    /// big-endian length][message bytes], a zero length is a keep-alive and a length over
    /// MaxMessageSizeMB ends the connection.
    /// </summary>
    internal class FramedStream
    {
        private readonly System.IO.Stream _stream;
        private readonly object _sendLock = new object();

        /// <summary>
        /// With a certificate, first authenticates as the SSL server under AllowTLS10/11/12; the
        /// tag travels with the MySSLStream.
        /// </summary>
        public FramedStream(Socket socket, X509Certificate2 certificate, object tag)
        {
            _stream = new NetworkStream(socket, true);
            if (certificate != null)
            {
                SslProtocols protocols = SslProtocols.None;
                if (Settings.Default.AllowTLS10) protocols |= SslProtocols.Tls;
                if (Settings.Default.AllowTLS11) protocols |= SslProtocols.Tls11;
                if (Settings.Default.AllowTLS12) protocols |= SslProtocols.Tls12;
                MySSLStream ssl = new MySSLStream(_stream, false, tag);
                ssl.AuthenticateAsServer(certificate, false, protocols, false);
                _stream = ssl;
            }
        }

        /// <summary>
        /// The next message's bytes, keep-alives skipped. Throws when the peer has closed or the
        /// length is out of bounds.
        /// </summary>
        public byte[] Read()
        {
            int length;
            while ((length = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(ReadExactly(4), 0))) == 0)
            {
            }
            if (length < 0 || length > (long)Settings.Default.MaxMessageSizeMB * 1024 * 1024)
            {
                throw new InvalidDataException(string.Format("Message length {0} out of bounds", length));
            }
            return ReadExactly(length);
        }

        /// <summary>
        /// The message as it travels: [int32 big-endian length][message bytes].
        /// </summary>
        public static byte[] Frame(Comms_CommsMsg msg)
        {
            byte[] frame = new byte[4 + msg.RawData.Length];
            Buffer.BlockCopy(BitConverter.GetBytes(IPAddress.HostToNetworkOrder(msg.RawData.Length)), 0, frame, 0, 4);
            Buffer.BlockCopy(msg.RawData, 0, frame, 4, msg.RawData.Length);
            return frame;
        }

        public void Write(Comms_CommsMsg msg)
        {
            byte[] frame = Frame(msg);
            lock (_sendLock)
            {
                _stream.Write(frame, 0, frame.Length);
            }
        }

        public void Close()
        {
            _stream.Close();
        }

        private byte[] ReadExactly(int count)
        {
            byte[] buffer = new byte[count];
            for (int offset = 0, read; offset < count; offset += read)
            {
                if ((read = _stream.Read(buffer, offset, count - offset)) <= 0)
                {
                    throw new EndOfStreamException("Closed by the peer");
                }
            }
            return buffer;
        }
    }
}
