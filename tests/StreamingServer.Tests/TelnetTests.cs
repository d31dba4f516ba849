using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Melledor.StreamingServer;
using Melledor.StreamingServer.Events;
using Melledor.StreamingServer.Telnet;
using Melledor.StreamingServer.V264;
using Xunit;
using static StreamingServer.Tests.Wire;

namespace StreamingServer.Tests
{
    /// <summary>Each command family through a running TelnetManager and a real socket (IPv4 loopback).</summary>
    public class TelnetManagerTests : IDisposable
    {
        private readonly TelnetManager _manager = new TelnetManager();
        private readonly string _admin = "admin" + Guid.NewGuid().ToString("N");
        private readonly int _port;

        public TelnetManagerTests()
        {
            _port = FreePort();
            Melledor.StreamingServer.Properties.Settings.Default["TelnetPort"] = _port;
            ConfigManager.Instance().Load();
            ConfigManager.Instance().CreateUser(_admin, "pw", new List<string>(), null, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, "", false, false, false, false, false);
            _manager.Start();
        }

        public void Dispose()
        {
            _manager.Stop();
            foreach (User user in ConfigManager.Instance().GetUsers().Where(u => u.Name.StartsWith("admin") || u.Name.StartsWith("viewer")))
                ConfigManager.Instance().RemoveUser(user.Guid, false);
        }

        /// <summary>Sends each line and returns each reply line; null once the server has closed.</summary>
        private string[] Session(params string[] lines)
        {
            using (TcpClient client = new TcpClient("127.0.0.1", _port))
            using (StreamReader reader = new StreamReader(client.GetStream()))
            using (StreamWriter writer = new StreamWriter(client.GetStream()) { NewLine = "\r\n", AutoFlush = true })
            {
                client.ReceiveTimeout = 10000;
                return lines.Select(line => { writer.WriteLine(line); return reader.ReadLine(); }).ToArray();
            }
        }

        [Fact]
        public void LoginIsRequiredAndOnlyForAdmins()
        {
            ConfigManager.Instance().CreateUser("viewer" + _admin, "pw", new List<string>(), null, true, true, true, true, true, true, true, true, true, true, false, true, true, true, true, true, "", false, false, false, false, false);

            Assert.Null(Session("GETUSERS")[0]);
            Assert.Null(Session("LOGIN|viewer" + _admin + "|pw")[0]);
            Assert.Equal(new[] { "OK", "ERR|INVALIDREQUEST", "" }, Session("LOGIN|" + _admin + "|pw", "NOSUCHCOMMAND", ""));
        }

        [Fact]
        public void EncoderCommandsListAndNeedALicence()
        {
            V264LiveStream stream = ConfigManager.Instance().CreateV264LiveStream("TEL" + Guid.NewGuid().ToString("N").ToUpper(), "Telnet cam", false, "", false, false, false, 0, "", 0, 100,
                SIBehaviour.DontCheckBuffer, EncoderLicenceType.Unrestricted, false, false, new EncoderEvents(), "", false, false);
            try
            {
                string[] replies = Session("LOGIN|" + _admin + "|pw", "GETENCODERS", "ENCODERADD|NEWCAM|New cam|0", "ENCODERADD|\"A|B\"|New cam|0");

                Assert.Contains(stream.Guid + ",Telnet cam,0,0,0", replies[1].Split('|'));
                Assert.Equal("ERR|NOAVAILABLELICENCE", replies[2]);
                Assert.Equal("ERR|INVALIDENCODERID", replies[3]);

                stream.StreamState = StreamState.CantRun;   // as StartAll leaves a stream without a licence
                Assert.Equal("OK", Session("LOGIN|" + _admin + "|pw", "ENCODERUPDATENAME|" + stream.Guid + "|Renamed cam")[1]);
                Assert.Equal(StreamState.CantRun, ConfigManager.Instance().GetStreams().Single(s => s.Guid == stream.Guid).StreamState);
            }
            finally
            {
                ConfigManager.Instance().RemoveStream(stream.Guid, false);
            }
        }

        [Fact]
        public void UserCommandsAddUpdateAssignAndDelete()
        {
            V264LiveStream stream = ConfigManager.Instance().CreateV264LiveStream("TEL" + Guid.NewGuid().ToString("N").ToUpper(), "Assigned cam", false, "", false, false, false, 0, "", 0, 100,
                SIBehaviour.DontCheckBuffer, EncoderLicenceType.Unrestricted, false, false, new EncoderEvents(), "", false, false);
            string viewer = "viewer" + _admin;
            try
            {
                string[] replies = Session("LOGIN|" + _admin + "|pw", "USERADD|" + viewer + "|secret", "USERUPDATE|" + viewer + "||newsecret",
                    "USERADDENCODERID|" + viewer + "|" + stream.Guid, "GETUSERS", "USERDELETE|");

                Assert.Equal(new[] { "OK", "OK", "OK", "OK" }, replies.Take(4));
                Assert.Contains(viewer + "," + stream.Guid, replies[4].Split('|'));
                Assert.Equal("ERR|INVALIDARGS", replies[5]);
                Assert.NotNull(ConfigManager.Instance().AuthenticateUser(viewer, "newsecret"));

                Assert.Equal("OK", Session("LOGIN|" + _admin + "|pw", "USERDELETE|" + viewer)[1]);
                Assert.DoesNotContain(ConfigManager.Instance().GetUsers(), u => u.Name == viewer);
            }
            finally
            {
                ConfigManager.Instance().RemoveStream(stream.Guid, false);
            }
        }
    }
}
