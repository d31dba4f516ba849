using System;
using System.Diagnostics;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Melledor.Common;
using Melledor.StreamingServer;
using Melledor.StreamingServer.Licences;
using Xunit;

namespace StreamingServer.Tests
{
    public class StartTests
    {
        [Fact]
        public void ServiceStartsAndStopsTheCore()
        {
            ActivityLog.Instance.Start();
            StreamingServerService service = new StreamingServerService();
            service.DebugOnStart(new[] { "-c" });
            Assert.NotNull(StreamingServerService.Server);
            Assert.NotNull(Program.ClientLicences);
            service.DebugOnStop();

            Assert.Null(StreamingServerService.Server);
            string log = TestLog.Read();
            Assert.Contains("Server licence: Missing", log);
            Assert.True(log.LastIndexOf("Streaming server started") < log.LastIndexOf("Streaming server stopped"));
        }

        [Fact]
        public void TraceSwitchFiltersByLevel()
        {
            TraceLevel level = DailyTraceSwitch.Instance.Level;
            ActivityLog.Instance.Start();
            DailyTraceSwitch.Instance.Level = TraceLevel.Warning;
            string id = Guid.NewGuid().ToString("N");
            Program.Trace(TraceLevel.Info, "info " + id);
            Program.Trace(TraceLevel.Warning, "warning " + id);
            DailyTraceSwitch.Instance.Level = level;

            string log = TestLog.Read();
            Assert.Contains("warning " + id, log);
            Assert.DoesNotContain("info " + id, log);
        }

        [Fact]
        public void KeyNotSignedWithThePublicKeyGivesNoLimits()
        {
            byte[] message = Encoding.UTF8.GetBytes("MaxUnrestrictedEncoders=5,AllowSSL=True,ServerRecording=True,Expiry=2099-01-01");
            byte[] signature = new RSACryptoServiceProvider(2048).SignData(message, new SHA1CryptoServiceProvider());
            string key = Convert.ToBase64String(message.Concat(new byte[] { 0 }).Concat(signature).ToArray());

            ServerLicence licence = new CoreStreamingServer().ValidateLicence(key);

            Assert.Equal(LicenceStatus.Invalid, licence.Status);
            foreach (var property in typeof(ServerLicence).GetProperties().Where(p => p.PropertyType == typeof(int) || p.PropertyType == typeof(bool)))
            {
                Assert.Equal(Activator.CreateInstance(property.PropertyType), property.GetValue(licence));
            }
        }
    }
}
