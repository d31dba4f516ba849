using System.Diagnostics;

namespace Melledor.Common
{
    /// <summary>
    /// The server's trace switch. Its level comes from system.diagnostics/switches/add[@name='DailyTraceSwitch']
    /// in StreamingServerService.exe.config and filters Program.Trace output to the daily activity log.
    /// </summary>
    internal sealed class DailyTraceSwitch : TraceSwitch
    {
        public static DailyTraceSwitch Instance { get; } = new DailyTraceSwitch();

        private DailyTraceSwitch()
            : base("DailyTraceSwitch", "Level of the trace written to VSS_yyyyMMdd.log")
        {
        }

        /// <summary>
        /// Switch levels compared with Level by callers.
        /// </summary>
        internal static class SWITCH_LEVEL
        {
            public const TraceLevel SWITCH_LEVEL_4_CLIENTINOUT = TraceLevel.Verbose;
        }
    }

    /// <summary>
    /// Levels at which categories of trace are written.
    /// </summary>
    internal static class DailyTraceCategories
    {
        public const TraceLevel trcingRtp = TraceLevel.Verbose;
    }
}
