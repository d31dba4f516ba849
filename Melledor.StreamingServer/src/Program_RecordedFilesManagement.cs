using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Melledor.StreamingServer
{
    /// <summary>
    /// Looks after the recordings (*.v264, written by V264.Recorder) under
    /// LocalSettings.VideoStoragePath: the free disk space kept, the retention period (days, 0
    /// keeps recordings for ever) and the overwriting of the oldest.
    /// </summary>
    internal static class Program_RecordedFilesManagement
    {
        /// <summary>
        /// Deletes the recordings older than the retention period, then, while less than
        /// MinimumFreeDiskSpaceMB is free, deletes the oldest recording when OverwriteOldestRecordings
        /// is set.
        /// </summary>
        /// <returns>True if at least MinimumFreeDiskSpaceMB is free on the storage path.</returns>
        internal static bool IsEnoughSpaceForRecording()
        {
            LocalUserSettings settings = Program.LocalSettings;
            try
            {
                DirectoryInfo storage = Directory.CreateDirectory(settings.VideoStoragePath);
                FileInfo[] files = storage.GetFiles("*.v264", SearchOption.AllDirectories).OrderBy(f => f.LastWriteTimeUtc).ToArray();
                int next = 0;
                if (settings.RecordingRetentionPeriod > 0)
                {
                    DateTime oldestKept = DateTime.UtcNow.AddDays(-settings.RecordingRetentionPeriod);
                    for (; next < files.Length && files[next].LastWriteTimeUtc < oldestKept; next++)
                    {
                        DeleteRecording(files[next]);
                    }
                }

                long minimumFree = settings.MinimumFreeDiskSpaceMB * 1024L * 1024L;
                while (new DriveInfo(storage.FullName).AvailableFreeSpace < minimumFree)
                {
                    if (!settings.OverwriteOldestRecordings || next >= files.Length)
                    {
                        Program.Trace(TraceLevel.Warning, "Less than {0} MB free in {1}, cannot record", settings.MinimumFreeDiskSpaceMB, storage.FullName);
                        return false;
                    }
                    DeleteRecording(files[next++]);
                }
                return true;
            }
            catch (Exception e)
            {
                Program.Trace(TraceLevel.Error, "Checking the recording space in {0} failed: {1}", settings.VideoStoragePath, e.Message);
                return false;
            }
        }

        private static void DeleteRecording(FileInfo file)
        {
            try
            {
                file.Delete();
                Program.Trace(TraceLevel.Info, "Deleted recording {0}", file.FullName);
            }
            catch (IOException e)
            {
                // A recording still being written cannot be deleted; it is skipped.
                Program.Trace(TraceLevel.Warning, "Could not delete recording {0}: {1}", file.FullName, e.Message);
            }
        }
    }
}
