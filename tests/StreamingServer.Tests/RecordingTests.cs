/*
 * Tests recording storage and persisted settings, which live in static state on Program shared by
 * every test. NewStorage points Program.LocalSettings at a fresh temp directory, and NewRecording
 * fills it with files of set size and age for Program.IsEnoughSpaceForRecording to prune. The
 * other tests save and reload LocalUserSettings and ClientLicences, check that a stream without a
 * licence never records, and check that a hand-written config.xml is taken into config.dat.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Melledor.StreamingServer;
using Melledor.StreamingServer.CommsMessages.Encoder;
using Melledor.StreamingServer.Events;
using Melledor.StreamingServer.Licences;
using Melledor.StreamingServer.Properties;
using Melledor.StreamingServer.V264;
using Xunit;
using static StreamingServer.Tests.Wire;

namespace StreamingServer.Tests
{
    public class RecordingTests
    {
        /// <summary>
        /// Each call replaces the path and three limits on the shared settings, so the last call
        /// wins for all code that reads them.
        /// </summary>
        private static string NewStorage(bool overwrite, int minimumFreeMB, int retentionDays)
        {
            string path = Path.Combine(Path.GetTempPath(), "recording-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            Program.LocalSettings.VideoStoragePath = path;
            Program.LocalSettings.OverwriteOldestRecordings = overwrite;
            Program.LocalSettings.MinimumFreeDiskSpaceMB = minimumFreeMB;
            Program.LocalSettings.RecordingRetentionPeriod = retentionDays;
            return path;
        }

        /// <summary>
        /// Writes sizeMB megabytes of zeros, or an empty file for 0, and backdates the UTC write
        /// time that gives the file its age.
        /// </summary>
        private static string NewRecording(string storage, string name, int sizeMB, DateTime written)
        {
            string path = Path.Combine(storage, name);
            using (FileStream file = File.Create(path))
            {
                for (int i = 0; i < sizeMB; i++)
                    file.Write(new byte[1024 * 1024], 0, 1024 * 1024);
            }
            File.SetLastWriteTimeUtc(path, written);
            return path;
        }

        [Fact]
        public void BelowTheMinimumOnlyOverwritingFreesSpaceOldestFirstAndExpiredRecordingsGo()
        {
            // Retention is 2 days, so only the 3-day-old file is past it.
            string storage = NewStorage(false, 0, 2);
            string expired = NewRecording(storage, "expired.v264", 0, DateTime.UtcNow.AddDays(-3));
            string oldest = NewRecording(storage, "old.v264", 16, DateTime.UtcNow.AddHours(-2));
            string newest = NewRecording(storage, "new.v264", 0, DateTime.UtcNow.AddHours(-1));
            // Short of the minimum until the 16 MB recording goes.
            Program.LocalSettings.MinimumFreeDiskSpaceMB = (int)(new DriveInfo(storage).AvailableFreeSpace / (1024 * 1024)) + 8;

            // With overwriting off the check removes the expired file, keeps the oldest and
            // reports too little space; e.g. with 10,000 MB free the minimum is 10,008 MB.
            Assert.False(Program.IsEnoughSpaceForRecording());
            Assert.False(File.Exists(expired));
            Assert.True(File.Exists(oldest));

            Program.LocalSettings.OverwriteOldestRecordings = true;
            // Deleting the 16 MB file lifts free space to 10,016 MB in that example, clearing the
            // 8 MB shortfall, so the newer file survives.
            Assert.True(Program.IsEnoughSpaceForRecording());
            Assert.False(File.Exists(oldest));
            Assert.True(File.Exists(newest));
            Directory.Delete(storage, true);
        }

        [Fact]
        public void LocalSettingsAndClientLicencesSurviveSaveAndLoad()
        {
            CoreStreamingServer core = new CoreStreamingServer();
            // The assertion below pairs these in order with the loaded properties;
            // SetSecondaryServiceSettings gives AutoAddEncoder.
            core.SetRecordingInfo("/srv/video", 5, 7, true, 3, "host");
            core.SetSecondaryServiceSettings(true);
            Program.ClientLicences = new ClientLicences { new ClientLicence { Value = "AB CD" } };
            core.SaveClientLicences();

            LocalUserSettings loaded = new LocalUserSettings();
            Assert.True(loaded.Load());
            Assert.Equal(new object[] { "/srv/video", 5, 7, true, 3, "host", true }, new object[] { loaded.VideoStoragePath, loaded.VideoDurationInMinutes, loaded.MinimumFreeDiskSpaceMB, loaded.OverwriteOldestRecordings, loaded.RecordingRetentionPeriod, loaded.ExternalHostName, loaded.AutoAddEncoder });
            // Saved as "AB CD" and checked as "ABCD", so the space must not matter.
            Assert.True(ClientLicences.Load().IsValidLicence("ABCD"));

            // A grid's column sort orders the list and tells the grid to show it again.
            ClientLicences licences = new ClientLicences { new ClientLicence { Value = "B" }, new ClientLicence { Value = "A" } };
            List<ListChangedType> changes = new List<ListChangedType>();
            licences.ListChanged += (sender, e) => changes.Add(e.ListChangedType);
            ((IBindingList)licences).ApplySort(TypeDescriptor.GetProperties(typeof(ClientLicence))["Value"], ListSortDirection.Ascending);
            Assert.Equal(new[] { "A", "B" }, licences.Select(l => l.Value));
            // Sorting raises one Reset, not one event per moved item.
            Assert.Equal(ListChangedType.Reset, Assert.Single(changes));

            File.Delete(Path.Combine(Path.GetDirectoryName(typeof(Program).Assembly.Location), "LocalSettings.ls"));
            File.Delete(ClientLicences.GetFilePath());
        }

        [Fact]
        public void WithoutALicenceSwitchingRecordingOnLeavesItOff()
        {
            // No free-space minimum and no retention limit, so only the Unknown licence type can
            // stop recording.
            string storage = NewStorage(false, 0, 0);
            CoreStreamingServer core = new CoreStreamingServer();
            core.Start();
            string guid = "REC" + Guid.NewGuid().ToString("N").ToUpper();
            V264LiveStream stream = ((ICoreStreamingServer)core).CreateV264LiveStream(guid, "Recorded", false, "", false, false, false, 0, "", 0, 100,
                SIBehaviour.DontCheckBuffer, EncoderLicenceType.Unknown, false, false, new EncoderEvents(), "", false);
            try
            {
                using (TcpClient encoder = new TcpClient("127.0.0.1", Settings.Default.EncoderPort))
                {
                    Send(encoder, new byte[] { 11 }, Str(guid));
                    Send(encoder, new byte[] { 1, 1, 1, 2 }, Int(640), Int(480), Int(40));   // one play stream: ready for players
                    for (int i = 0; i < 50 && stream.StreamState != StreamState.Connected; i++) Thread.Sleep(100);
                    ((ICoreStreamingServer)core).UpdateStreamRecordingStatus(guid, true);
                    // Sent after recording is switched on, giving the stream data it could write;
                    // the pause lets it be handled.
                    Send(encoder, new byte[] { 7, 1 }, Int(1000), Int(1), new byte[] { 1 });
                    Thread.Sleep(500);
                }
                Assert.False(stream.Recording);
                Assert.Empty(Directory.GetFiles(storage, "*.v264", SearchOption.AllDirectories));
            }
            finally
            {
                ((ICoreStreamingServer)core).RemoveStream(guid);
                core.Stop();
                Directory.Delete(storage, true);
            }
        }

        [Fact]
        public void HandWrittenConfigXmlIsTakenIntoAnEncryptedConfigDat()
        {
            // Any existing config.dat is moved aside and restored in finally, so the load starts
            // from the xml alone.
            string configDat = ConfigManager.GetConfigFileName();
            string configXml = Path.ChangeExtension(configDat, ".xml");
            string saved = configDat + ".saved";
            if (File.Exists(configDat)) File.Move(configDat, saved);
            try
            {
                // The README's example.
                File.WriteAllText(configXml, "<config><streams><stream id=\"11111111-2222-3333-4444-555555555555\"><name>Front door</name>"
                    + "<encoderlicencetype>2</encoderlicencetype><live><incomingbufferlen>100</incomingbufferlen><sibehaviour>0</sibehaviour></live></stream></streams>"
                    + "<users><user id=\"AAAAAAAA-0000-0000-0000-000000000001\"><name>admin</name><password>secret</password><mobileApplictionConfigXml/><dynamicstream/>"
                    + "<authstreams><stream>11111111-2222-3333-4444-555555555555</stream></authstreams><permissions><admin>1</admin></permissions></user></users></config>");
                // The first Load must delete the xml and write config.dat without the stream name
                // in plain text.
                ConfigManager.Instance().Load();
                Assert.False(File.Exists(configXml));
                Assert.DoesNotContain("Front door", File.ReadAllText(configDat));

                // The second Load has only config.dat to read.
                ConfigManager.Instance().Load();
                Melledor.StreamingServer.Stream stream = ConfigManager.Instance().GetStreams().Single();
                // The third argument ignores case in the guid comparison.
                Assert.Equal("11111111-2222-3333-4444-555555555555", stream.Guid, true);
                Assert.Equal("Front door", stream.Name);
                User user = ConfigManager.Instance().AuthenticateUser("admin", "secret");
                Assert.True(user.AllowAdmin && user.AuthenicateForStream(stream));
            }
            finally
            {
                File.Delete(configDat);
                if (File.Exists(saved)) File.Move(saved, configDat);
                ConfigManager.Instance().Load();
            }
        }
    }
}
