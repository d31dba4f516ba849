using System;
using System.IO;
using Melledor.StreamingServer;
using Melledor.StreamingServer.Licences;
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
        public void NoSpaceBelowMinimumStopsRecordingWithoutOverwrite()
        {
            string storage = NewStorage(false, int.MaxValue, 0);
            string recording = NewRecording(storage, "a.v264", 0, DateTime.UtcNow);

            Assert.False(Program.IsEnoughSpaceForRecording());
            Assert.True(File.Exists(recording));
            Directory.Delete(storage, true);
        }

        [Fact]
        public void OverwriteDeletesTheOldestRecordingFirst()
        {
            string storage = NewStorage(true, 0, 0);
            string oldest = NewRecording(storage, "old.v264", 200, DateTime.UtcNow.AddHours(-2));
            string newest = NewRecording(storage, "new.v264", 0, DateTime.UtcNow.AddHours(-1));
            Program.LocalSettings.MinimumFreeDiskSpaceMB = (int)(new DriveInfo(storage).AvailableFreeSpace / (1024 * 1024)) + 100;

            Assert.True(Program.IsEnoughSpaceForRecording());
            Assert.False(File.Exists(oldest));
            Assert.True(File.Exists(newest));
            Directory.Delete(storage, true);
        }

        [Fact]
        public void RecordingsOlderThanTheRetentionPeriodGo()
        {
            string storage = NewStorage(false, 0, 2);
            string expired = NewRecording(storage, "expired.v264", 0, DateTime.UtcNow.AddDays(-3));
            string kept = NewRecording(storage, "kept.v264", 0, DateTime.UtcNow.AddDays(-1));

            Assert.True(Program.IsEnoughSpaceForRecording());
            Assert.False(File.Exists(expired));
            Assert.True(File.Exists(kept));
            Directory.Delete(storage, true);
        }

        [Fact]
        public void LocalSettingsAndClientLicencesSurviveSaveAndLoad()
        {
            LocalUserSettings saved = new LocalUserSettings { VideoStoragePath = "/srv/video", VideoDurationInMinutes = 5, MinimumFreeDiskSpaceMB = 7, OverwriteOldestRecordings = true, RecordingRetentionPeriod = 3, AutoAddEncoder = true };
            Assert.True(saved.Save());
            ClientLicences licences = new ClientLicences { new ClientLicence { Value = "AB CD" } };
            licences.Save();

            LocalUserSettings loaded = new LocalUserSettings();
            Assert.True(loaded.Load());
            Assert.Equal(new object[] { "/srv/video", 5, 7, true, 3, true }, new object[] { loaded.VideoStoragePath, loaded.VideoDurationInMinutes, loaded.MinimumFreeDiskSpaceMB, loaded.OverwriteOldestRecordings, loaded.RecordingRetentionPeriod, loaded.AutoAddEncoder });
            Assert.True(ClientLicences.Load().IsValidLicence("ABCD"));

            File.Delete(Path.Combine(Path.GetDirectoryName(typeof(Program).Assembly.Location), "LocalSettings.ls"));
            File.Delete(ClientLicences.GetFilePath());
        }
    }
}
