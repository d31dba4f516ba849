using System.ServiceProcess;

namespace Melledor.StreamingServer
{
    /// <summary>
    /// The Windows service (or, with -c, the console host) that creates and runs the core server.
    /// </summary>
    internal class StreamingServerService : ServiceBase
    {
        /// <summary>
        /// The running core server; null while the service is stopped.
        /// </summary>
        internal static CoreStreamingServer Server { get; private set; }

        public StreamingServerService()
        {
            ServiceName = "StreamingServerService";
            Program.ServiceName = ServiceName;
        }

        protected override void OnStart(string[] args)
        {
            Server = new CoreStreamingServer();
            Server.Start();
        }

        protected override void OnStop()
        {
            Server?.Stop();
            Server = null;
            ActivityLog.Instance.Stop();
        }

        public void DebugOnStart(string[] args)
        {
            OnStart(args);
        }

        public void DebugOnStop()
        {
            OnStop();
        }
    }
}
