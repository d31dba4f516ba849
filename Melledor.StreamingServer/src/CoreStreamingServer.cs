/*
 * Brings the server up and down. Start loads local settings, sets the server licence from the key
 * file, and initialises the certificate and client licences. It then loads and starts the
 * configured streams, the player listeners, VProxy discovery and whichever subsystems Settings
 * enables. Stop closes the listeners first and the streams last. The licence key is read from, and
 * written to, a file beside the executing assembly.
 */
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Melledor.StreamingServer.Licences;

namespace Melledor.StreamingServer
{
    /// <summary>
    /// The core server: starts and stops the server's parts in the order they depend on each other.
    /// </summary>
    internal partial class CoreStreamingServer
    {
        private Telnet.TelnetManager _telnetManager;
        /// <summary>
        /// The path is fixed once from the executing assembly's folder, not from the working
        /// directory.
        /// </summary>
        private static readonly string LicenceKeyPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "serverlicence.key");

        public void Start()
        {
            Program.Trace(TraceLevel.Info, "Streaming server {0} starting", Program.Version);
            Program.LocalSettings.Load();
            // The licence is set before the certificate, the client licences and the streams load.
            SetServiceLicence(ValidateLicence());
            Program.InitialiseCertificate();
            Program.ClientLicences = ClientLicences.Load();

            // Streams, listeners and subsystems start below, in this order.
            ConfigManager.Instance().Load();
            ConfigManager.Instance().StartAll();
            // Runs after StartAll, so the streams already exist when they are hooked and the
            // listener opens.
            StartPlayerListeners();
            StartVProxyDiscovery();
            if (Properties.Settings.Default.GPSForwardEnable) GPSManager.Instance.Start();
            if (Properties.Settings.Default.SentinelEnable) SentinelManager.Instance.Start();
            if (Properties.Settings.Default.TitanEnable) TitanManager.Instance.Start();
            if (Properties.Settings.Default.IcomplyEnable) icomply.IComplyConnection.Instance.Start();
            if (Properties.Settings.Default.AlertServerEnable) AlertServer.AlertServerConnection.Instance.Start();
            // The telnet manager is kept in a field so Stop can stop it; when telnet is disabled
            // the field stays null.
            if (Properties.Settings.Default.TelnetEnabled) { _telnetManager = new Telnet.TelnetManager(); _telnetManager.Start(); }

            Program.Trace(TraceLevel.Info, "Streaming server started");
        }

        public void Stop()
        {
            // Listeners, subsystems and streams stop below, in this order.
            Communication.ConnectionManager.Instance.Stop();
            _telnetManager?.Stop();
            _telnetManager = null;
            if (_multicastListener != null) { _multicastListener.Stop(); _multicastListener = null; }
            // GPS, iComply and the alert server are stopped whether or not they are enabled;
            // Sentinel and Titan are stopped only when enabled.
            GPSManager.Instance.Stop();
            if (Properties.Settings.Default.SentinelEnable) SentinelManager.Instance.Stop();
            if (Properties.Settings.Default.TitanEnable) TitanManager.Instance.Stop();
            icomply.IComplyConnection.Instance.Stop();
            AlertServer.AlertServerConnection.Instance.Stop();
            ConfigManager.Instance().StopAll();

            Program.Trace(TraceLevel.Info, "Streaming server stopped");
        }

        /// <summary>
        /// Validates the licence key saved beside the executable (serverlicence.key).
        /// </summary>
        public ServerLicence ValidateLicence()
        {
            // A missing file passes null to ServerLicence.Validate.
            return ValidateLicence(File.Exists(LicenceKeyPath) ? File.ReadAllText(LicenceKeyPath) : null);
        }

        public ServerLicence ValidateLicence(string licenceKey)
        {
            return ServerLicence.Validate(licenceKey);
        }

        public void SetServiceLicence(ServerLicence licence)
        {
            // A null licence is replaced by a new ServerLicence, so Program.ServerLicence is not
            // null after this call.
            Program.ServerLicence = licence ?? new ServerLicence();
            Program.Trace(TraceLevel.Info, "Server licence: {0}", Program.ServerLicence.Status);
        }

        public void ServerLicenceSave()
        {
            // A null key writes an empty file.
            File.WriteAllText(LicenceKeyPath, Program.ServerLicence.Key ?? string.Empty);
        }

        private Udp.MulticastListener _multicastListener;

        /// <summary>
        /// VProxy discovery: each datagram to the multicast group is answered with the server's
        /// player address in the player link's form, vmsp://host:port/.
        /// </summary>
        private void StartVProxyDiscovery()
        {
            if (!Properties.Settings.Default.VProxyMulticastEnabled)
                return;
            var settings = Properties.Settings.Default;
            string answer = string.Format("vmsp://{0}:{1}/", System.Net.Dns.GetHostName(), settings.PlayerConnections == SocketType.SSL ? settings.PlayerSecurePort : settings.PlayerPort);
            // IPAddress.Parse throws FormatException on a malformed address, before the listener
            // is created.
            _multicastListener = new Udp.MulticastListener(new System.Net.IPEndPoint(System.Net.IPAddress.Parse(settings.VProxyMulticastAddress), settings.VProxyMulticastPort));
            // The answer is built once at start and sent as ASCII to the sender of each datagram.
            _multicastListener.MessageReceived += (originator, e) => _multicastListener.Send(originator, System.Text.Encoding.ASCII.GetBytes(answer));
            _multicastListener.Start();
        }
    }
}
