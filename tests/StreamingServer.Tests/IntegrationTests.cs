/*
 * Runs a real CoreStreamingServer in-process and checks what reaches the outside through sockets.
 * Mails go to a local SMTP sink, a discovery probe gets its reply over UDP multicast, and in
 * IntegrationStreamTests one stream forwards to GPS, GPS2TCP, Titan, iComply and Sentinel peers
 * while the test plays the encoder on the encoder port. Settings.Default is process-wide, so each
 * test writes what it needs before starting a core, and the stream fixture switches its
 * integrations off again in Dispose. SmtpPeer and SentinelPeer live for the whole run, and their
 * results are told apart by unique names or by draining what earlier tests left.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.ServiceModel;
using System.Text;
using System.Threading;
using Melledor.StreamingServer;
using Melledor.StreamingServer.CommsMessages.VB20;
using Melledor.StreamingServer.Events;
using Melledor.StreamingServer.icomply;
using Melledor.StreamingServer.Properties;
using Melledor.StreamingServer.Sentinel;
using Melledor.StreamingServer.V264;
using Xunit;
using static StreamingServer.Tests.Wire;

namespace StreamingServer.Tests
{
    public class IntegrationTests
    {
        /// <summary>Mails queued while one is in flight still go out (Mono frees the client only after SendCompleted).</summary>
        [Fact]
        public void QueuedMailsAllReachTheSmtpServer()
        {
            // A fresh id in both subjects lets Subjects ignore mails that other tests sent to the
            // same sink.
            string id = Guid.NewGuid().ToString("N");
            // With count 0 this scans once and returns; its effect here is running SmtpPeer's
            // static constructor, which starts the sink.
            SmtpPeer.Subjects(id, 0);   // the SMTP peer is up before the first mail
            MailQueue.Send("ops@example.com", "first " + id, "one");
            MailQueue.Send("ops@example.com", "second " + id, "two");
            // Subjects waits up to 10 s for two matching mails and returns them in arrival order,
            // so this also checks that the second queued mail was neither lost nor sent first.
            Assert.Equal(new[] { "Subject: first " + id, "Subject: second " + id }, SmtpPeer.Subjects(id, 2));
        }

        [Fact]
        public void VProxyDiscoveryDatagramGetsTheServersAnswer()
        {
            // Takes the first IPv4 address of an up, multicast-capable, non-loopback interface;
            // First throws when the machine has none.
            IPAddress local = NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == OperationalStatus.Up && n.SupportsMulticast && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .SelectMany(n => n.GetIPProperties().UnicastAddresses).Select(a => a.Address).First(a => a.AddressFamily == AddressFamily.InterNetwork);
            int port;
            // Binding to port 0 lets the OS pick a free UDP port; the client is disposed at once
            // and the number is reused for the server's multicast listener.
            using (UdpClient free = new UdpClient(0)) port = ((IPEndPoint)free.Client.LocalEndPoint).Port;
            // Written before the core is created and started, so whatever Start reads sees
            // multicast enabled on this port.
            Settings.Default["VProxyMulticastEnabled"] = true;
            Settings.Default["VProxyMulticastPort"] = port;
            CoreStreamingServer core = new CoreStreamingServer();
            core.Start();
            try
            {
                using (UdpClient client = new UdpClient(new IPEndPoint(local, 0)))
                {
                    client.Client.ReceiveTimeout = 5000;
                    // Makes the multicast leave through the chosen interface rather than whichever
                    // one routing picks; the option takes the IPv4 address bytes.
                    client.Client.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface, local.GetAddressBytes());
                    client.Send(Encoding.ASCII.GetBytes("DISCOVER"), 8, new IPEndPoint(IPAddress.Parse(Settings.Default.VProxyMulticastAddress), port));
                    IPEndPoint from = null;
                    Assert.Equal(string.Format("vmsp://{0}:{1}/", Dns.GetHostName(), Settings.Default.PlayerPort), Encoding.ASCII.GetString(client.Receive(ref from)));
                }
            }
            finally
            {
                // Done in finally so a failed assertion leaves neither the listener running nor
                // the setting on for later tests.
                core.Stop();
                Settings.Default["VProxyMulticastEnabled"] = false;
            }
        }
    }

    /// <summary>
    /// What a stream feeds to the integrations, through a stream made by the core's CreateV264LiveStream
    /// and an encoder peer on the encoder port ([int32 BE length][message] frames).
    /// </summary>
    public class IntegrationStreamTests : IDisposable
    {
        /// <summary>
        /// One NMEA RMC sentence with its CR LF; outputs are compared with it trimmed, since the
        /// forwards carry it without the terminator.
        /// </summary>
        private const string Rmc = "$GPRMC,123519,A,4807.038,N,01131.000,E,022.4,084.4,311299,003.1,W*6A\r\n";
        private readonly CoreStreamingServer _core = new CoreStreamingServer();
        /// <summary>
        /// xUnit builds the class anew for each test, so every test gets its own stream guid.
        /// </summary>
        private readonly string _guid = "INT" + Guid.NewGuid().ToString("N").ToUpper();
        /// <summary>
        /// Nine characters, which sets the length field of the Titan frame and is what the iComply
        /// reader looks for between NULs.
        /// </summary>
        private readonly string _name = "Cam" + Guid.NewGuid().ToString("N").Substring(0, 6);
        private readonly int _gps2tcpPort = FreePort();
        /// <summary>
        /// Bound to an OS-chosen loopback port that becomes GPSForwardPort, so forwarded datagrams
        /// arrive here.
        /// </summary>
        private readonly UdpClient _gpsPeer = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        private readonly TcpListener _icomplyPeer = new TcpListener(IPAddress.Loopback, 0);
        private V264LiveStream _stream;

        /// <summary>
        /// Peers listen and every setting is written before _core.Start, and the stream is created
        /// only after the start.
        /// </summary>
        public IntegrationStreamTests()
        {
            _icomplyPeer.Start();
            Settings.Default["EncoderPort"] = FreePort();
            Settings.Default["GPSForwardEnable"] = true;
            Settings.Default["GPSForwardHost"] = "127.0.0.1";
            Settings.Default["GPSForwardPort"] = ((IPEndPoint)_gpsPeer.Client.LocalEndPoint).Port;
            Settings.Default["GPS2TCPEnable"] = true;
            Settings.Default["TitanEnable"] = true;
            Settings.Default["TitanPort"] = FreePort();
            Settings.Default["IcomplyEnable"] = true;
            Settings.Default["IcomplyHost"] = "127.0.0.1";
            Settings.Default["IcomplyPort"] = ((IPEndPoint)_icomplyPeer.LocalEndpoint).Port;
            // Allows exactly one connect and one disconnect mail per stream in the mail test.
            Settings.Default["MaxDailyEmailsPerStream"] = 2u;
            // Opens the Sentinel service on first use, drains earlier events and points the server
            // at it with a 1 s GPS interval.
            SentinelPeer.EnableFor(1);
            _core.Start();
            _stream = ((ICoreStreamingServer)_core).CreateV264LiveStream(_guid, _name, false, "ops@example.com", true, true, true, _gps2tcpPort, "", 0, 100,
                SIBehaviour.DontCheckBuffer, EncoderLicenceType.Unknown, false, false, new EncoderEvents(), "", false);
        }

        /// <summary>
        /// Removes the stream before stopping the core; the enable flags go back to false so a
        /// later test's core starts none of these integrations, while port settings stay as
        /// written.
        /// </summary>
        public void Dispose()
        {
            ((ICoreStreamingServer)_core).RemoveStream(_guid);
            _core.Stop();
            _gpsPeer.Close();
            _icomplyPeer.Stop();
            foreach (string name in new[] { "GPSForwardEnable", "GPS2TCPEnable", "TitanEnable", "IcomplyEnable", "SentinelEnable" })
                Settings.Default[name] = false;
        }

        /// <summary>Connects an encoder peer that names this stream (or the one given).</summary>
        private TcpClient ConnectEncoder(V264LiveStream stream = null)
        {
            stream = stream ?? _stream;
            // The first framed message is type 11 carrying the stream's guid as a length-prefixed
            // string.
            TcpClient encoder = new TcpClient("127.0.0.1", Settings.Default.EncoderPort);
            Send(encoder, new byte[] { 11 }, Str(stream.Guid));
            // Polls up to 50 × 100 ms = 5 s for Connected and returns the client even if it never
            // comes, leaving failure to the caller's assertions.
            for (int i = 0; i < 50 && stream.StreamState != StreamState.Connected; i++)
                Thread.Sleep(100);
            return encoder;
        }

        /// <summary>
        /// Connects to a server port once its listener is up, and waits until the manager behind it
        /// holds the client in its _sockets (the accept completes on a pool thread).
        /// </summary>
        private static TcpClient ConnectTo(int port, Func<object> manager)
        {
            TcpClient client;
            // Retries every 50 ms while the listener is not up yet; the exception filter lets the
            // 101st failure propagate instead of looping forever.
            for (int i = 0; ; i++)
            {
                try { client = new TcpClient("127.0.0.1", port); break; }
                catch (SocketException) when (i < 100) { Thread.Sleep(50); }
            }
            // manager() is called once for the field's type and again for the instance, so it must
            // return the same object both times.
            var sockets = (System.Collections.ICollection)manager().GetType().GetField("_sockets", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(manager());
            // Up to 100 × 50 ms = 5 s for the accept to register; it returns either way.
            for (int i = 0; i < 100 && sockets.Count == 0; i++)
                Thread.Sleep(50);
            return client;
        }

        [Fact]
        public void GpsSentenceGoesToUdpGps2TcpAndSentinel()
        {
            // A forward host that cannot be resolved leaves the server running, and a later start forwards.
            GPSManager.Instance.Stop();
            Settings.Default["GPSForwardHost"] = "nosuchhost.invalid";
            GPSManager.Instance.Start();
            Thread.Sleep(500);
            Settings.Default["GPSForwardHost"] = "127.0.0.1";
            GPSManager.Instance.Start();

            using (TcpClient encoder = ConnectEncoder())
            using (TcpClient gpsClient = ConnectTo(_gps2tcpPort, () => typeof(V264LiveStream).GetField("_gps2tcpManager", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(_stream)))
            {
                // RawData is the whole message; Send only adds the length prefix.
                Send(encoder, new Comms_GPSStatusVB20MsgV2(_name, Rmc, 1).RawData);

                IPEndPoint from = null;
                _gpsPeer.Client.ReceiveTimeout = 5000;
                // The forward is NUL-separated: the literal localhost, the stream name, then the
                // sentence without CR LF.
                Assert.Equal("localhost\0" + _name + "\0" + Rmc.TrimEnd(), Encoding.ASCII.GetString(_gpsPeer.Receive(ref from)));
                gpsClient.ReceiveTimeout = 5000;
                Assert.Equal(Rmc.TrimEnd(), new StreamReader(gpsClient.GetStream()).ReadLine());
                // Time and position come from the sentence: 123519 is 12:35:19, and latitude
                // 4807.038 N is 48 degrees 7.038 minutes, 48 + 7.038 / 60 = 48.1173, checked to
                // four places.
                var location = SentinelPeer.Next().Events[0].Locations[0];
                Assert.Equal(new DateTime(1999, 12, 31, 12, 35, 19), location.LocationTime);
                Assert.Equal(48.1173, location.Latitude, 4);
            }
        }

        [Fact]
        public void AlarmInputReachesTitanAndSentinel()
        {
            using (TcpClient encoder = ConnectEncoder())
            using (TcpClient titan = ConnectTo(Settings.Default.TitanPort, () => TitanManager.Instance))
            {
                // alarm input status V4: input 2 On
                Send(encoder, new byte[] { 50, (byte)VB20Type.AlarmInputStatus, 4, 0, 1 }, Str(_name), new byte[] { 2, (byte)AlarmInputStatus.On });
                // The event text ends in the zone number the Sentinel event must carry, 3 here and
                // 4 below.
                Send(encoder, new Comms_AlarmEventVB20MsgV2(_name, "14-12-2026_10-00-00 ALARM 3", 2).RawData);

                // For a nine-character name the length field is 009, giving e.g.
                // AP0200021009CamXXXXXXEND.
                string frame = "AP0200021" + _name.Length.ToString("000") + _name + "END";
                byte[] buffer = new byte[frame.Length];
                titan.ReceiveTimeout = 5000;
                // A stream Read can return fewer bytes than asked, so it loops until the whole
                // frame is in; waiting past 5 s throws.
                for (int read = 0; read < buffer.Length; )
                    read += titan.GetStream().Read(buffer, read, buffer.Length - read);
                Assert.Equal(frame, Encoding.ASCII.GetString(buffer));
                var alarm = SentinelPeer.Next();
                Assert.Equal("LOCALHOST-" + _name.ToUpper(), alarm.EntityDetails.EntityID);
                Assert.Equal(3, alarm.Events[0].AlarmSystem.Zone.ZoneID);

                // Each event has its own channel, closed once sent: the next event goes out too.
                Send(encoder, new Comms_AlarmEventVB20MsgV2(_name, "14-12-2026_10-00-01 ALARM 4", 3).RawData);
                Assert.Equal(4, SentinelPeer.Next().Events[0].AlarmSystem.Zone.ZoneID);
            }
        }

        /// <summary>
        /// Waits until the connection the peer accepted is the one the server sends on (its thread
        /// takes it up only after connecting; a status before that goes nowhere).
        /// </summary>
        private static void WaitUntilIComplyUses(TcpClient peer)
        {
            // The singleton's context is reread on every pass, since the server may replace it
            // while connecting.
            FieldInfo field = typeof(IComplyConnection).GetField("_connectioncontext", BindingFlags.NonPublic | BindingFlags.Instance);
            for (int i = 0; i < 100; i++, Thread.Sleep(50))
            {
                object context = field.GetValue(IComplyConnection.Instance);
                // This is the server's end: its local endpoint equals the peer's remote endpoint
                // only for the connection this peer accepted.
                Socket socket = (Socket)context?.GetType().GetProperty("Socket").GetValue(context);
                // A socket closed between reads just means trying again; after 100 × 50 ms the
                // method returns without failing.
                try { if (socket != null && socket.LocalEndPoint.Equals(peer.Client.RemoteEndPoint)) return; }
                catch (ObjectDisposedException) { }
            }
        }

        [Fact]
        public void IComplySeesTheEncoderConnectAndDisconnect()
        {
            // Blocks until the server's iComply connection reaches the listener opened in the
            // constructor.
            using (TcpClient peer = _icomplyPeer.AcceptTcpClient())
            {
                BinaryReader reader = new BinaryReader(peer.GetStream());
                Func<string> next = () =>
                {
                    string frame;
                    // BinaryReader reads the big-endian length as little-endian;
                    // NetworkToHostOrder swaps it back on a little-endian host.
                    do frame = Encoding.ASCII.GetString(reader.ReadBytes(IPAddress.NetworkToHostOrder(reader.ReadInt32())));
                    while (!frame.Contains("\0" + _name + "\0"));   // keep-alives and other streams
                    return frame;
                };
                peer.ReceiveTimeout = 10000;
                WaitUntilIComplyUses(peer);
                // Connecting and closing at once should give one connect frame and then one
                // disconnect frame.
                ConnectEncoder().Close();
                string connected = "localhost\0" + _name + "\0\u0001\0\u0001", frame;
                while (next() != connected) { }   // after any snapshot of the stream offline
                // Repeated connected frames are skipped, so the first different frame must be the
                // disconnect.
                while ((frame = next()) == connected) { }
                Assert.Equal("localhost\0" + _name + "\0\u0001\0\0", frame);
            }
        }

        [Fact]
        public void ConnectAndDisconnectMailsStopAtTheDailyLimit()
        {
            SmtpPeer.Subjects(_name, 0);   // the SMTP peer is up before the first mail
            // A notification address that is not an address sends nothing and uses none of the day's mails.
            ActivityLog.Instance.Start();
            string badGuid = "INT" + Guid.NewGuid().ToString("N").ToUpper(), badName = "Bad" + badGuid.Substring(3, 6);
            V264LiveStream bad = ((ICoreStreamingServer)_core).CreateV264LiveStream(badGuid, badName, false, "not an address", true, false, false, 0, "", 0, 100,
                SIBehaviour.DontCheckBuffer, EncoderLicenceType.Unknown, false, false, new EncoderEvents(), "", false);
            // Two connect-and-close cycles; with a real address each would send a connect and a
            // disconnect mail.
            ConnectEncoder(bad).Close();
            ConnectEncoder(bad).Close();
            // One second for any mail or log line to appear before both checks.
            Thread.Sleep(1000);
            ((ICoreStreamingServer)_core).RemoveStream(badGuid);
            Assert.Empty(SmtpPeer.Subjects(badName, 0));
            Assert.DoesNotContain("E#(" + badName + ") No notification mail", TestLog.Read());

            ConnectEncoder().Close();
            // Waits for the first connect and disconnect mails, which use up the limit of 2.
            SmtpPeer.Subjects(_name, 2);
            // The second cycle must send nothing: Subjects waits the full 10 s for a third mail
            // and returns only the first pair.
            ConnectEncoder().Close();
            Thread.Sleep(1000);
            Assert.Equal(new[] { "Subject: " + _name + " - Encoder connected", "Subject: " + _name + " - Encoder disconnected" }, SmtpPeer.Subjects(_name, 3));
        }
    }

    /// <summary>The SMTP server of system.net/mailSettings (localhost:25), one per run.</summary>
    internal static class SmtpPeer
    {
        /// <summary>
        /// One temp directory per run, into which the sink writes each received mail as a file.
        /// </summary>
        private static readonly string Dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;

        static SmtpPeer()
        {
            new Stubs.SmtpSink(25, Dir).Start();
        }

        /// <summary>The subjects holding text, in arrival order, once count have come (or after 10 s).</summary>
        public static string[] Subjects(string text, int count)
        {
            string[] subjects = null;
            // Rescans every 100 ms up to 100 times until count matching subjects are in; files are
            // ordered by the number after their fifth name character, each giving its first
            // Subject: line, and after a timeout whatever was found is returned.
            for (int i = 0; i < 100 && (subjects == null || subjects.Length < count); i++, Thread.Sleep(100))
                subjects = Directory.GetFiles(Dir).OrderBy(f => int.Parse(Path.GetFileNameWithoutExtension(f).Substring(5)))
                    .Select(f => File.ReadAllLines(f).First(l => l.StartsWith("Subject:"))).Where(l => l.Contains(text)).ToArray();
            return subjects;
        }
    }

    /// <summary>
    /// A Sentinel event processor on this machine (WCF basicHttpBinding, the stand-in's contract),
    /// one per run because SentinelManager reads its settings once.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    internal class SentinelPeer : SentinelStub.IEventProcessor
    {
        /// <summary>
        /// Filled by SendEvent on WCF threads and emptied by Next on test threads.
        /// </summary>
        private static readonly BlockingCollection<SentinelEvent> Events = new BlockingCollection<SentinelEvent>();
        /// <summary>
        /// Zero until the host is opened; the host then stays open for the run.
        /// </summary>
        private static int _port;

        public static void EnableFor(int gpsIntervalSeconds)
        {
            if (_port == 0)
            {
                _port = FreePort();
                // ServiceHost accepts a ready instance only for a service marked
                // InstanceContextMode.Single, as this class is.
                ServiceHost host = new ServiceHost(new SentinelPeer());
                host.AddServiceEndpoint(typeof(SentinelStub.IEventProcessor), new BasicHttpBinding(), "http://127.0.0.1:" + _port + "/XMLEventProcessor/Service/EventProcessor");
                host.Open();
            }
            while (Events.TryTake(out _)) { }   // what an earlier test left unread
            Settings.Default["SentinelEnable"] = true;
            Settings.Default["SentinelHost1"] = "127.0.0.1";
            Settings.Default["SentinelPort1"] = _port;
            Settings.Default["SentinelGPSInterval"] = gpsIntervalSeconds;
        }

        public static SentinelEvent Next()
        {
            SentinelEvent e;
            // A 10 s timeout fails the test here rather than returning null.
            Assert.True(Events.TryTake(out e, 10000));
            return e;
        }

        public SentinelEventResponse SendEvent(SentinelEvent sentinelEvent)
        {
            Events.Add(sentinelEvent);
            return new SentinelEventResponse { Success = true };
        }
    }
}
