using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Melledor.StreamingServer;
using Melledor.StreamingServer.Properties;
using Xunit;

namespace StreamingServer.Tests
{
    public class IntegrationTests
    {
        /// <summary>Mails queued while one is in flight still go out (Mono frees the client only after SendCompleted).</summary>
        [Fact]
        public void QueuedMailsAllReachTheSmtpServer()
        {
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            new Stubs.SmtpSink(25, dir).Start();   // system.net/mailSettings: localhost:25
            MailQueue.Send("ops@example.com", "first", "one");
            MailQueue.Send("ops@example.com", "second", "two");
            for (int i = 0; i < 100 && Directory.GetFiles(dir).Length < 2; i++)
                Thread.Sleep(100);
            Assert.Equal(new[] { "Subject: first", "Subject: second" }, Directory.GetFiles(dir).OrderBy(f => f).Select(f => File.ReadAllLines(f).First(l => l.StartsWith("Subject:"))));
        }

        [Fact]
        public void VProxyDiscoveryDatagramGetsTheServersAnswer()
        {
            IPAddress local = NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == OperationalStatus.Up && n.SupportsMulticast && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .SelectMany(n => n.GetIPProperties().UnicastAddresses).Select(a => a.Address).First(a => a.AddressFamily == AddressFamily.InterNetwork);
            int port;
            using (UdpClient free = new UdpClient(0)) port = ((IPEndPoint)free.Client.LocalEndPoint).Port;
            Settings.Default["VProxyMulticastEnabled"] = true;
            Settings.Default["VProxyMulticastPort"] = port;
            CoreStreamingServer core = new CoreStreamingServer();
            core.Start();
            try
            {
                using (UdpClient client = new UdpClient(new IPEndPoint(local, 0)))
                {
                    client.Client.ReceiveTimeout = 5000;
                    client.Client.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface, local.GetAddressBytes());
                    client.Send(Encoding.ASCII.GetBytes("DISCOVER"), 8, new IPEndPoint(IPAddress.Parse(Settings.Default.VProxyMulticastAddress), port));
                    IPEndPoint from = null;
                    Assert.Equal(string.Format("vmsp://{0}:{1}/", Dns.GetHostName(), Settings.Default.PlayerPort), Encoding.ASCII.GetString(client.Receive(ref from)));
                }
            }
            finally
            {
                core.Stop();
                Settings.Default["VProxyMulticastEnabled"] = false;
            }
        }
    }
}
