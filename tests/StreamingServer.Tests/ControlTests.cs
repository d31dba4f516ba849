/*
 * Each test runs a live CoreStreamingServer with one V264 live stream made before any peer
 * connects, then stands in for both sides of it. Encoder() connects an encoder peer that names
 * that stream and waits for it to reach Connected. Player() logs users made by User() in and may
 * set them watching. The test then sends a control message from one peer and checks what reaches
 * the other, or what does not. Dispose removes every user in _users and the stream, then stops the
 * core.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Melledor.StreamingServer;
using Melledor.StreamingServer.AlertServer;
using Melledor.StreamingServer.CommsMessages.AlertServer;
using Melledor.StreamingServer.CommsMessages.PassThrough;
using Melledor.StreamingServer.CommsMessages.VB20;
using Melledor.StreamingServer.Events;
using Melledor.StreamingServer.Properties;
using Melledor.StreamingServer.PTZ;
using Melledor.StreamingServer.V264;
using Xunit;
using static StreamingServer.Tests.Wire;

namespace StreamingServer.Tests
{
    /// <summary>
    /// Player-to-encoder controls through a stream made by the core's CreateV264LiveStream, with
    /// encoder and player peers on their ports ([int32 BE length][message] frames).
    /// </summary>
    public class ControlTests : IDisposable
    {
        private readonly CoreStreamingServer _core = new CoreStreamingServer();
        /// <summary>
        /// A fresh guid and name per test instance, so no two tests share a stream.
        /// </summary>
        private readonly string _guid = "CTL" + Guid.NewGuid().ToString("N").ToUpper();
        /// <summary>
        /// Players watch by this name, and StreamPassThrough addresses the stream by it.
        /// </summary>
        private readonly string _name = "Ctl" + Guid.NewGuid().ToString("N").Substring(0, 6);
        /// <summary>
        /// Holds the guids that CreateUser returns, not the login names, because RemoveUser in
        /// Dispose takes the guid.
        /// </summary>
        private readonly List<string> _users = new List<string>();
        private readonly V264LiveStream _stream;

        public ControlTests()
        {
            _core.Start();
            _stream = ((ICoreStreamingServer)_core).CreateV264LiveStream(_guid, _name, false, "", false, false, true, 0, "", 0, 100,
                SIBehaviour.DontCheckBuffer, EncoderLicenceType.Unknown, false, false, new EncoderEvents(), "", false);
        }

        public void Dispose()
        {
            // Users go first and the stream second, then the core stops.
            _users.ForEach(u => ((ICoreStreamingServer)_core).RemoveUser(u));
            ((ICoreStreamingServer)_core).RemoveStream(_guid);
            _core.Stop();
        }

        /// <summary>A user with every right, or with none but the sight of this stream.</summary>
        private string User(bool rights, bool seesStream = true)
        {
            string name = "u" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // Every right flag takes the same value, except one that is fixed at false and the
            // trailing flags, which are also false. With seesStream false, the user's
            // visible-stream list is empty. The password is always "pw", which Player sends at
            // login.
            _users.Add(((ICoreStreamingServer)_core).CreateUser(name, "pw", seesStream ? new List<string> { _guid } : new List<string>(), "",
                rights, rights, rights, rights, rights, rights, rights, rights, rights, rights, false, rights, rights, rights, rights, rights, "", false, false, false, false).Guid);
            return name;
        }

        /// <summary>A framed peer on a server port.</summary>
        private class Peer : IDisposable
        {
            public readonly TcpClient Client;

            /// <summary>
            /// When no data comes within 5 s, a read throws IOException, and Next turns that into
            /// null.
            /// </summary>
            public Peer(int port) { Client = new TcpClient("127.0.0.1", port); Client.ReceiveTimeout = 5000; }

            public void Send(params object[] parts) => Wire.Send(Client, Bytes(parts));

            /// <summary>The next message that starts with these bytes, or null when none comes in time.</summary>
            public byte[] Next(params byte[] start)
            {
                try
                {
                    BinaryReader reader = new BinaryReader(Client.GetStream());
                    while (true)
                    {
                        // Frames are a big-endian int32 length and then the body. A closed
                        // connection gives EndOfStreamException, which is an IOException, so Next
                        // also returns null then.
                        byte[] message = reader.ReadBytes(IPAddress.NetworkToHostOrder(reader.ReadInt32()));
                        // Messages that don't match are read and dropped. For example, Next(254)
                        // skips everything up to the first message whose first byte is 254, and
                        // Next() with no bytes returns the very next message.
                        if (message.Length >= start.Length && message.Take(start.Length).SequenceEqual(start))
                            return message;
                    }
                }
                catch (IOException)
                {
                    return null;
                }
            }

            public void Dispose() { Client.Close(); }
        }

        private Peer Encoder()
        {
            Peer encoder = new Peer(Settings.Default.EncoderPort);
            // Type 11 carries the stream guid that the constructor registered.
            encoder.Send(11, _guid);
            encoder.Send(1, 0, 1, 2, new byte[12]);   // one play stream: the stream is ready for players
            // Polls at most 50 × 100 ms = 5 s, and returns the peer whether or not the stream
            // became Connected.
            for (int i = 0; i < 50 && _stream.StreamState != StreamState.Connected; i++)
                Thread.Sleep(100);
            return encoder;
        }

        /// <summary>A player (connection type 1) logged in as user, watching this stream when asked.</summary>
        private Peer Player(string user, bool watch = true)
        {
            Peer player = new Peer(Settings.Default.PlayerPort);
            player.Send(100, 1);
            player.Send(11, user, "pw");
            // Waits for the answer to the login, which starts with 17; null means no answer came
            // within 5 s.
            Assert.NotNull(player.Next(17));
            if (watch)
                player.Send(2, 0, _name);
            Thread.Sleep(300);
            return player;
        }

        /// <summary>
        /// Wraps a message in type 103 with the stream name, so a player that isn't watching can
        /// still address this stream.
        /// </summary>
        private byte[] StreamPassThrough(params object[] inner) => Bytes(103, Encoding.ASCII.GetBytes(_name), 0, Bytes(inner));

        [Fact]
        public void PtzGoesToTheEncoderAsPelcoDOnlyFromAPermittedPlayer()
        {
            using (Peer encoder = Encoder())
            using (Peer allowed = Player(User(true), false))
            using (Peer refused = Player(User(false), false))
            {
                // The encoder declares its capabilities with PelcoD as its PTZ translation, and
                // the sleep lets the server take them in before any PTZ comes.
                encoder.Send(new Comms_CapabilitiesResPtMsgV1(true, true, 0, new string[0], 0, new Comms_CapabilitiesResPtMsgV1.Input[0], 0, PtzTranslation.PelcoD, 1, 0).RawData);
                Thread.Sleep(300);
                refused.Send(StreamPassThrough(254, (byte)PassthroughType.PTZ, 1, (byte)PTZRequestMessageCommand.Up, 50, 0));
                refused.Send(StreamPassThrough(254, (byte)PassthroughType.SignalStrength, 1));
                // The refused PTZ went first on the same connection. The first 254 message at the
                // encoder is the signal-strength request, which shows the PTZ request was dropped.
                Assert.Equal(new byte[] { 254, (byte)PassthroughType.SignalStrength, 1 }, encoder.Next(254));

                allowed.Send(StreamPassThrough(254, (byte)PassthroughType.PTZ, 1, (byte)PTZRequestMessageCommand.Up, 50, 0));
                // The allowed request comes out with 0 in place of the PTZ type, followed by the
                // bytes PelcoDTranslator(1).Up(50) makes.
                Assert.Equal(new byte[] { 254, 0, 1 }.Concat(new PelcoDTranslator(1).Up(50)), encoder.Next(254));
            }
        }

        [Fact]
        public void SnapshotAnswerGoesToTheRequesterOnly()
        {
            using (Peer encoder = Encoder())
            using (Peer requester = Player(User(true)))
            using (Peer other = Player(User(true)))
            {
                requester.Send(254, (byte)PassthroughType.Snapshot, 1);
                Assert.NotNull(encoder.Next(254, (byte)PassthroughType.Snapshot, 1));
                // The encoder answers the snapshot with FF D8 bytes and then sends a
                // signal-strength message.
                encoder.Send(254, (byte)PassthroughType.Snapshot, 1, new byte[] { 0xFF, 0xD8 });
                encoder.Send(254, (byte)PassthroughType.SignalStrength, 1, 1, 2, 3, 4);

                Assert.NotNull(requester.Next(254, (byte)PassthroughType.Snapshot, 2));
                // The encoder sent the snapshot first, so the other player's first 254 being
                // SignalStrength shows the snapshot answer passed it by.
                Assert.Equal((byte)PassthroughType.SignalStrength, other.Next(254)[1]);
            }
        }

        [Fact]
        public void FileListingRequestAndAnswerMakeTheRoundTrip()
        {
            using (Peer encoder = Encoder())
            using (Peer player = Player(User(true), false))
            {
                player.Send(50, (byte)VB20Type.DataFileListing, 2, 0, 7, _name, (byte)DataFileType.Video);
                // The V2 request reaches the encoder as version 1, and request[5] is the file
                // type. Bytes 0–4 are 50, the type, the version and a two-byte id, so the stream
                // name is gone.
                byte[] request = encoder.Next(50, (byte)VB20Type.DataFileListing, 1);
                Assert.Equal((byte)DataFileType.Video, request[5]);

                // The encoder answers with the request's first six bytes, 32 zero bytes and a
                // payload of 1, 2, 3. The player must get that payload as the last three bytes.
                encoder.Send(request.Take(6).ToArray(), new byte[32], new byte[] { 1, 2, 3 });
                byte[] answer = player.Next(50, (byte)VB20Type.DataFileListing);
                Assert.Equal(new byte[] { 1, 2, 3 }, answer.Skip(answer.Length - 3));

                // A full listing of camera 3 with no date range reaches the encoder.
                player.Send(50, (byte)VB20Type.DataFileFullListing, 2, 0, 8, _name, (byte)DataFileType.Video, 3);
                // Bytes from index 5 are exactly the file type and camera 3, so nothing else
                // follows them.
                Assert.Equal(new byte[] { (byte)DataFileType.Video, 3 }, encoder.Next(50, (byte)VB20Type.DataFileFullListing, 1).Skip(5));
            }
        }

        [Fact]
        public void FileDownloadAnswerAndCancelsReachOnlyTheirOwnRequest()
        {
            using (Peer encoder = Encoder())
            using (Peer first = Player(User(true)))
            using (Peer second = Player(User(true)))
            {
                // Both players ask under their own id 7; the encoder is given the server's id for each.
                first.Send(50, (byte)VB20Type.DataFile, 1, 0, 7, (byte)DataFileType.Video, Encoding.ASCII.GetBytes("a.v264"));
                // Bytes 3–4 of the forwarded request are the id the server gave it, not the
                // player's 0, 7.
                byte[] firstId = encoder.Next(50, (byte)VB20Type.DataFile, 1).Skip(3).Take(2).ToArray();
                second.Send(50, (byte)VB20Type.DataFile, 1, 0, 7, (byte)DataFileType.Video, Encoding.ASCII.GetBytes("b.v264"));
                byte[] secondId = encoder.Next(50, (byte)VB20Type.DataFile, 1).Skip(3).Take(2).ToArray();

                // The second player's cancel (V2, rebuilt as V1) names its own download to the encoder.
                second.Send(50, (byte)VB20Type.CancelDownload, 2, 0, 7, _name);
                // The cancel reaches the encoder as the header followed by exactly secondId.
                Assert.Equal(secondId, encoder.Next(50, (byte)VB20Type.CancelDownload).Skip(3));

                // The answer reaches the first player under its id and ends that request, so its later cancel goes nowhere.
                encoder.Send(50, (byte)VB20Type.DataFile, 1, firstId, 1, new byte[32], new byte[] { 1, 2, 3 });
                // The answer goes back under the first player's own id, 0, 7.
                Assert.Equal(new byte[] { 0, 7 }, first.Next(50, (byte)VB20Type.DataFile).Skip(3).Take(2));
                first.Send(50, (byte)VB20Type.CancelDownload, 1, 0, 7);
                Thread.Sleep(300);
                second.Send(50, (byte)VB20Type.CancelDownload, 1, 0, 7);
                // The first player's cancel was sent 300 ms earlier. The encoder's next cancel
                // carrying secondId shows that the first cancel was not forwarded.
                Assert.Equal(secondId, encoder.Next(50, (byte)VB20Type.CancelDownload).Skip(3));
            }
        }

        [Theory]
        [InlineData(VB20Type.FreezeBuffer, 1)]   // value 0: the answer is tracked
        [InlineData(VB20Type.RawImage, 14)]      // frame, x1, y1, x2, y2, width, height
        public void AnswerToAV1RequestReachesThePlayerAndFreesItsId(VB20Type type, int length)
        {
            using (Peer encoder = Encoder())
            using (Peer player = Player(User(true)))
            {
                player.Send(50, (byte)type, 1, 0, 7, new byte[length]);
                byte[] request = encoder.Next(50, (byte)type, 1);
                // The encoder's answer is the request's header and server id, followed by 16 zero
                // bytes.
                encoder.Send(request.Take(5).ToArray(), new byte[16]);
                Assert.Equal(new byte[] { 0, 7 }, player.Next(50, (byte)type).Skip(3).Take(2));

                // The answered request is gone, so the next one is given the same lowest free id.
                player.Send(50, (byte)type, 1, 0, 8, new byte[length]);
                // The second request (player id 0, 8) gets the same server id as the first one.
                // This holds only because the answer freed that id.
                Assert.Equal(request.Skip(3).Take(2), encoder.Next(50, (byte)type, 1).Skip(3).Take(2));
            }
        }

        [Fact]
        public void AlarmOutputStatusReachesAllowedPlayersAndIsReplayedToLateJoiners()
        {
            using (Peer encoder = Encoder())
            using (Peer allowed = Player(User(true), false))
            using (Peer stranger = Player(User(true, false), false))
            {
                byte[] status = new Comms_AlarmOutputStatusVB20MsgV2(_name, AlarmOutputStatus.On, 1).RawData;
                encoder.Send(status);
                Assert.NotNull(allowed.Next(50, (byte)VB20Type.AlarmOutputStatus));
                // The timeout is cut to 1 s, because a null is expected here and should come
                // sooner.
                stranger.Client.ReceiveTimeout = 1000;
                // The stranger has every right but does not see this stream, so the status must
                // not reach it.
                Assert.Null(stranger.Next(50, (byte)VB20Type.AlarmOutputStatus));

                // This player logs in and starts watching after the status was sent, and must
                // still get it.
                using (Peer late = Player(User(true)))
                    Assert.NotNull(late.Next(50, (byte)VB20Type.AlarmOutputStatus));
            }
        }

        [Fact]
        public void FirstTalkerGetsTheChannelTheSecondIsBusyAndTheAudioReachesTheEncoder()
        {
            using (Peer encoder = Encoder())
            using (Peer first = Player(User(true)))
            using (Peer second = Player(User(true)))
            {
                encoder.Send(200, 1);
                Thread.Sleep(300);
                first.Send(202, 1);
                // 203, 0 grants the channel to the first talker; 203, 1 tells the second that it
                // is busy.
                Assert.Equal(new byte[] { 203, 0 }, first.Next(203));
                second.Send(202, 1);
                Assert.Equal(new byte[] { 203, 1 }, second.Next(203, 1));

                first.Send(201, 9, 8, 7);
                Assert.Equal(new byte[] { 201, 9, 8, 7 }, encoder.Next(201));

                // The connection closes with no 202, 0. The server must then send the encoder 202,
                // 0 itself and free the channel for the second player.
                first.Dispose();   // the talker goes without its stop
                Assert.NotNull(encoder.Next(202, 0));
                second.Send(202, 1);
                Assert.NotNull(second.Next(203, 0));
            }
        }

        [Fact]
        public void AlertMessageReachesTheAlertServerAndItsAnswerThePlayerNamedInIt()
        {
            // Port 0 lets the OS pick a free port, which is read back from LocalEndpoint for the
            // settings.
            TcpListener alertServer = new TcpListener(IPAddress.Loopback, 0);
            alertServer.Start();
            Settings.Default["AlertServerHost"] = "127.0.0.1";
            Settings.Default["AlertServerPort"] = ((IPEndPoint)alertServer.LocalEndpoint).Port;
            // Settings are written before Start, so the connection goes to this listener.
            // AcceptTcpClient below blocks until it arrives.
            AlertServerConnection.Instance.Start();
            try
            {
                using (Peer encoder = Encoder())
                using (Peer player = Player(User(true), false))
                using (TcpClient accepted = alertServer.AcceptTcpClient())
                {
                    player.Send(new Comms_AlertServerMsg(1, _name, "help").RawData);
                    // The alert message goes from the player to the encoder first. The encoder
                    // sends it back, and from there it reaches the alert server.
                    Comms_AlertServerMsg atEncoder = new Comms_AlertServerMsg(encoder.Next(65));
                    encoder.Send(atEncoder.RawData);

                    BinaryReader reader = new BinaryReader(accepted.GetStream());
                    Comms_AlertServerMsg atAlertServer = new Comms_AlertServerMsg(reader.ReadBytes(IPAddress.NetworkToHostOrder(reader.ReadInt32())));
                    Assert.Equal("help", atAlertServer.Data);
                    // The answer is addressed to the id the alert server saw, and must reach the
                    // player as the same text.
                    byte[] answer = new Comms_AlertServerMsg(2, atAlertServer.Id, "on our way").RawData;
                    Wire.Send(accepted, answer);

                    Assert.Equal("on our way", new Comms_AlertServerMsg(player.Next(65)).Data);
                }
            }
            finally
            {
                // Runs even when an assert fails, so the alert connection and the listener are
                // stopped before the next test.
                AlertServerConnection.Instance.Stop();
                alertServer.Stop();
            }
        }
    }
}
