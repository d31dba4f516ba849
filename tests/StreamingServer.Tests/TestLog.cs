using System;
using System.IO;
using System.Reflection;
using Melledor.StreamingServer;

namespace StreamingServer.Tests
{
    /// <summary>Reads today's VSS_yyyyMMdd.log that ActivityLog writes beside the server assembly.</summary>
    internal static class TestLog
    {
        public static string Read()
        {
            ActivityLog.Instance.Stop();
            // Uses the local date, so a test that runs past midnight reads the next day's file.
            string path = Path.Combine(Path.GetDirectoryName(typeof(Program).Assembly.Location), "VSS_" + DateTime.Now.ToString("yyyyMMdd") + ".log");
            // A missing log file yields an empty string.
            return File.Exists(path) ? File.ReadAllText(path) : "";
        }
    }
}
