/*
 * Starts a real core server whose encoder listener uses a free port, with UDP enabled, a 2-second
 * encoder timeout and a 1 MB message limit, and creates one live stream for a fresh GUID. Each
 * test plays the encoder on a raw socket. It then checks the stream's state, what the server sends
 * back, or the frames that reach the stream's private data buffer, read through a queue position
 * taken by reflection. Dispose removes the stream, stops the core and restores the changed
 * settings.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using Melledor.StreamingServer;
using Melledor.StreamingServer.Events;
using Melledor.StreamingServer.Properties;
using Melledor.StreamingServer.Utility;
using Melledor.StreamingServer.V264;
using Xunit;
using static StreamingServer.Tests.Wire;

namespace StreamingServer.Tests
{
    /// <summary>
    /// Encoders against a stream the core's CreateV264LiveStream starts (no licence is made), over
    /// the encoder port's [int32 BE length][message] frames.
    /// </summary>
    public class EncoderTests : IDisposable
    {
        private readonly CoreStreamingServer _core = new CoreStreamingServer();
        /// <summary>
        /// A new GUID for each test instance, so the streams and unknown-encoder records of
        /// different tests never share an id.
        /// </summary>
        private readonly string _guid = "ENC" + Guid.NewGuid().ToString("N").ToUpper();
        private readonly V264LiveStream _stream;
        private readonly int _port = FreePort();
        private readonly object[] _saved;
        private static readonly string[] Changed = { "EncoderPort", "PlayerPort", "EncoderUdpEnable", "EncoderTimeoutSeconds", "MaxMessageSizeMB" };

        public EncoderTests()
        {
            // The snapshot follows the order of Changed, and Dispose relies on that order to
            // restore each value.
            _saved = Changed.Select(name => Settings.Default[name]).ToArray();
            // Set before Start. The tests depend on these values: the 2 s timeout in
            // SilentEncoderIsDropped and the 1 MB limit in
            // MessageOverMaxMessageSizeClosesTheConnection.
            Settings.Default["EncoderPort"] = _port;
            Settings.Default["PlayerPort"] = FreePort();
            Settings.Default["EncoderUdpEnable"] = true;
            Settings.Default["EncoderTimeoutSeconds"] = 2;
            Settings.Default["MaxMessageSizeMB"] = 1;
            _core.Start();
            _stream = ((ICoreStreamingServer)_core).CreateV264LiveStream(_guid, "EncoderTest", false, "", false, false, false, 0, "", 0, 100,
                SIBehaviour.DontCheckBuffer, EncoderLicenceType.Unknown, false, false, new EncoderEvents(), "", false);
        }

        public void Dispose()
        {
            ((ICoreStreamingServer)_core).RemoveStream(_guid);
            _core.Stop();
            for (int i = 0; i < Changed.Length; i++) Settings.Default[Changed[i]] = _saved[i];
        }

        /// <summary>
        /// An empty body sends a bare zero length, which the tests use as a keep-alive.
        /// </summary>
        private static void Send(Socket s, byte[] body) => s.Send(Int(body.Length).Concat(body).ToArray());

        private static byte[] Receive(Socket s)
        {
            byte[] header = ReadExactly(s, 4);
            return ReadExactly(s, IPAddress.NetworkToHostOrder(BitConverter.ToInt32(header, 0)));
        }

        private static byte[] ReadExactly(Socket s, int count)
        {
            byte[] buffer = new byte[count];
            // Receive can return fewer bytes than asked for, so this loops. A return of 0 bytes
            // means the server closed the connection, reported as EndOfStreamException.
            for (int read = 0, n; read < count; read += n)
                if ((n = s.Receive(buffer, read, count - read, SocketFlags.None)) == 0) throw new EndOfStreamException();
            return buffer;
        }

        private static bool ClosedByServer(Socket s)
        {
            // Reads and discards messages until the server closes the connection, which gives
            // true. A SocketException gives false; this includes the 8-second timeout when the
            // connection is still open.
            s.ReceiveTimeout = 8000;
            try { while (true) Receive(s); }
            catch (EndOfStreamException) { return true; }
            catch (SocketException) { return false; }
        }

        private Socket Connect(string guid)
        {
            Socket s = new Socket(AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Stream, ProtocolType.Tcp);
            s.Connect(IPAddress.Loopback, _port);
            // STREAM_ID (type 11): the GUID's length, then the GUID in ASCII.
            Send(s, new byte[] { 11 }.Concat(Int(guid.Length)).Concat(Encoding.ASCII.GetBytes(guid)).ToArray());
            // Waits up to 50 × 50 ms for this test's own stream to reach Connected. For any other
            // GUID it returns at once.
            for (int i = 0; i < 50 && guid == _guid && _stream.StreamState != StreamState.Connected; i++) Thread.Sleep(50);
            return s;
        }

        /// <summary>VIDEO_STREAM_INFO: one play stream (id 1), no SI stream, so the stream is ready for data.</summary>
        private static byte[] PlayStreamInfo => new byte[] { 1, 1, 1, 2 }.Concat(Int(640)).Concat(Int(480)).Concat(Int(40)).ToArray();

        /// <summary>
        /// mDataQueue is private. The tests take a position before sending the frames they expect
        /// to read.
        /// </summary>
        private RollingDataBuffer.QueuePosition Reader() =>
            ((RollingDataBuffer)typeof(V264LiveStream).GetField("mDataQueue", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(_stream)).CreateQueuePosition();

        private static PacketDataFrame Next(RollingDataBuffer.QueuePosition reader)
        {
            DataFrame frame = null;
            // Polls for up to 100 × 50 ms. On timeout it returns null, and the caller then fails
            // on that null.
            for (int i = 0; i < 100 && (frame = reader.Dequeue()) == null; i++) Thread.Sleep(50);
            return (PacketDataFrame)frame;
        }

        [Fact]
        public void VideoOverTcpReachesTheBuffer()
        {
            using (Socket encoder = Connect(_guid))
            {
                Assert.Equal(StreamState.Connected, _stream.StreamState);
                Send(encoder, PlayStreamInfo);
                var reader = Reader();
                // The 4-byte length 5 and the NAL unit starting 0x65 (type 5, an IDR slice) must
                // arrive in the buffer unchanged, carrying the message's timestamp.
                byte[] nal = { 0, 0, 0, 5, 0x65, 1, 2, 3, 4 };
                // PACKET_DATA (type 7) on play stream 1: timestamp 1000, then the data length,
                // then the data.
                Send(encoder, new byte[] { 7, 1 }.Concat(Int(1000)).Concat(Int(nal.Length)).Concat(nal).ToArray());

                PacketDataFrame frame = Next(reader);
                Assert.Equal(nal, frame.Data);
                Assert.Equal(1000u, frame.TimeStamp);
            }
        }

        [Fact]
        public void VideoOverUdpWithALostDatagramReRequested()
        {
            using (Socket encoder = Connect(_guid))
            using (UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                // Asks for a UDP session with port, session and key length all zero. The reply
                // carries the server's UDP port and the session id, both big-endian, in bytes 2 to
                // 5.
                Send(encoder, new byte[] { 18, 0, 0, 0, 0, 0, 0 });
                byte[] supported = Receive(encoder);
                Assert.Equal(new byte[] { 18, 0 }, supported.Take(2));
                int udpPort = (supported[2] << 8) | supported[3];
                // Reversed into the little-endian order that the datagram header uses.
                byte[] session = { supported[5], supported[4] };
                Send(encoder, PlayStreamInfo);
                var reader = Reader();
                Thread.Sleep(300);

                // Six-byte header: session, flags (1 for channel 1, 0x40 for start, 0x80 for end),
                // sequence number, and timestamp 40 × seq as a little-endian u16.
                Func<byte, byte, byte[], byte[]> datagram = (flags, seq, payload) =>
                    session.Concat(new byte[] { flags, seq }).Concat(BitConverter.GetBytes((ushort)(40 * seq))).Concat(payload).ToArray();
                byte[] intra = { 0, 0, 0, 5, 0x65, 1, 2, 3, 4 };
                byte[] first = { 0, 0, 0, 6, 0x41, 9 }, second = { 8, 7, 6, 5 };
                udp.Send(datagram(0xC1, 0, intra), 6 + intra.Length, "127.0.0.1", udpPort);
                Assert.Equal(intra, Next(reader).Data);

                // The first half of the next frame is lost; the server asks for it again over TCP.
                udp.Send(datagram(0x81, 2, second), 6 + second.Length, "127.0.0.1", udpPort);
                byte[] missing;
                // Skips other messages until MissingPackets (18, 2) arrives.
                while ((missing = Receive(encoder))[0] != 18 || missing[1] != 2) { }
                // Channel 1, timestamp 0x50 = 80 (40 × 2), sequence 2, count 1. Together these ask
                // for the single datagram before sequence 2, which is sequence 1.
                Assert.Equal(new byte[] { 1, 0x50, 0, 2, 1 }, missing.Skip(2));
                udp.Send(datagram(0x41, 1, first), 6 + first.Length, "127.0.0.1", udpPort);

                // The halves are joined in sequence order. The prefix says 6, and 0x41, 9 plus 8,
                // 7, 6, 5 make exactly those 6 bytes.
                Assert.Equal(first.Concat(second), Next(reader).Data);
            }
        }

        [Fact]
        public void SilentEncoderIsDropped()
        {
            using (Socket encoder = Connect(_guid))
            {
                Assert.Equal(StreamState.Connected, _stream.StreamState);
                // The keep-alive at 1 s restarts the 2-second timeout, so the stream is still
                // connected at 2.5 s. With no further traffic the server then closes the socket,
                // and the stream falls back to Running.
                Thread.Sleep(1000);
                Send(encoder, new byte[0]); // a keep-alive
                Thread.Sleep(1500);
                Assert.Equal(StreamState.Connected, _stream.StreamState);

                Assert.True(ClosedByServer(encoder));
                for (int i = 0; i < 40 && _stream.StreamState != StreamState.Running; i++) Thread.Sleep(50);
                Assert.Equal(StreamState.Running, _stream.StreamState);
            }
        }

        [Fact]
        public void MessageOverMaxMessageSizeClosesTheConnection()
        {
            using (Socket encoder = Connect(_guid))
            {
                // Announces a body one byte over 1 MB (1048576 + 1) and sends none of it. The
                // announced length alone makes the server close the connection.
                encoder.Send(Int(1024 * 1024 + 1));
                Assert.True(ClosedByServer(encoder));
            }
        }

        [Fact]
        public void UnknownEncoderIsRefusedAndRecorded()
        {
            string unknown = "UNK" + Guid.NewGuid().ToString("N").ToUpper();
            using (Socket encoder = Connect(unknown))
            {
                Assert.True(ClosedByServer(encoder));
            }
            Assert.Contains(unknown, ((ICoreStreamingServer)_core).GetUnknownEncoders());
            // Still there, once, after a save and a restart.
            ((ICoreStreamingServer)_core).Save();
            _core.Stop();
            _core.Start();
            // Reread from ConfigManager's private list after Save, Stop and Start. Single with a
            // value checks that the GUID occurs exactly once, so the reload did not add it a
            // second time.
            var recorded = (System.Collections.Generic.List<string>)typeof(ConfigManager).GetField("mUnknownEncoders", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(ConfigManager.Instance());
            Assert.Single(recorded, unknown);
        }
    }
}
