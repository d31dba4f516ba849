using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Melledor.StreamingServer;
using Melledor.StreamingServer.CommsMessages.Encoder;
using Melledor.StreamingServer.Events;
using Melledor.StreamingServer.Licences;
using Melledor.StreamingServer.V264;
using Xunit;

namespace StreamingServer.Tests
{
    public class RecordingTests
    {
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
            string storage = NewStorage(false, 0, 2);
            string expired = NewRecording(storage, "expired.v264", 0, DateTime.UtcNow.AddDays(-3));
            string oldest = NewRecording(storage, "old.v264", 16, DateTime.UtcNow.AddHours(-2));
            string newest = NewRecording(storage, "new.v264", 0, DateTime.UtcNow.AddHours(-1));
            // Short of the minimum until the 16 MB recording goes.
            Program.LocalSettings.MinimumFreeDiskSpaceMB = (int)(new DriveInfo(storage).AvailableFreeSpace / (1024 * 1024)) + 8;

            Assert.False(Program.IsEnoughSpaceForRecording());
            Assert.False(File.Exists(expired));
            Assert.True(File.Exists(oldest));

            Program.LocalSettings.OverwriteOldestRecordings = true;
            Assert.True(Program.IsEnoughSpaceForRecording());
            Assert.False(File.Exists(oldest));
            Assert.True(File.Exists(newest));
            Directory.Delete(storage, true);
        }

        [Fact]
        public void LocalSettingsAndClientLicencesSurviveSaveAndLoad()
        {
            CoreStreamingServer core = new CoreStreamingServer();
            core.SetRecordingInfo("/srv/video", 5, 7, true, 3, "host");
            core.SetSecondaryServiceSettings(true);
            Program.ClientLicences = new ClientLicences { new ClientLicence { Value = "AB CD" } };
            core.SaveClientLicences();

            LocalUserSettings loaded = new LocalUserSettings();
            Assert.True(loaded.Load());
            Assert.Equal(new object[] { "/srv/video", 5, 7, true, 3, "host", true }, new object[] { loaded.VideoStoragePath, loaded.VideoDurationInMinutes, loaded.MinimumFreeDiskSpaceMB, loaded.OverwriteOldestRecordings, loaded.RecordingRetentionPeriod, loaded.ExternalHostName, loaded.AutoAddEncoder });
            Assert.True(ClientLicences.Load().IsValidLicence("ABCD"));

            File.Delete(Path.Combine(Path.GetDirectoryName(typeof(Program).Assembly.Location), "LocalSettings.ls"));
            File.Delete(ClientLicences.GetFilePath());
        }

        [Fact]
        public void RecorderWritesStreamInfoSiAndPacketDataInOrder()
        {
            string storage = Path.Combine(Path.GetTempPath(), "recorder-" + Guid.NewGuid().ToString("N"));
            Program.LocalSettings.VideoStoragePath = storage;
            Program.LocalSettings.MinimumFreeDiskSpaceMB = 0;
            Program.LocalSettings.RecordingRetentionPeriod = 0;
            V264LiveStream stream = ConfigManager.Instance().CreateV264LiveStream("REC-" + Guid.NewGuid().ToString("N"), "Recorded", false, "", false, false, false, 0, "", 0, 100,
                SIBehaviour.DontCheckBuffer, EncoderLicenceType.Unrestricted, false, false, new EncoderEvents(), "", false, false);
            try
            {
                var info = new Comms_StreamInfoMsg(new byte[] { (byte)EncoderMsgType.VIDEO_STREAM_INFO_MSG, 0, 1 });
                var si = new Comms_SIInitMsg(new byte[] { (byte)EncoderMsgType.SI_INIT_MSG, 0, 1, 0, 0, 0, 1, 9 });
                var packets = Enumerable.Range(1, 3).Select(i => new Comms_PacketDataMsg(0, (uint)i, new byte[] { (byte)i })).ToList();

                using (Recorder recorder = new Recorder(stream, new List<Comms_StreamInfoMsg> { info }, new List<Comms_SIInitMsg> { si }))
                {
                    packets.ForEach(recorder.AddPacketData);
                }

                string file = Directory.GetFiles(Path.Combine(storage, stream.Guid)).Single();
                List<byte[]> records = new List<byte[]>();
                using (BinaryReader reader = new BinaryReader(File.OpenRead(file)))
                {
                    while (reader.BaseStream.Position < reader.BaseStream.Length)
                        records.Add(reader.ReadBytes(IPAddress.NetworkToHostOrder(reader.ReadInt32())));
                }
                Assert.Equal(new[] { info.RawData, si.RawData }.Concat(packets.Select(p => p.RawData)), records);
            }
            finally
            {
                ConfigManager.Instance().RemoveStream(stream.Guid, false);
                Directory.Delete(storage, true);
            }
        }
    }
}
