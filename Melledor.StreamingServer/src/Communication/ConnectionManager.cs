using System;
using System.Diagnostics;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Melledor.StreamingServer.Properties;
using Melledor.StreamingServer.V264;

namespace Melledor.StreamingServer.Communication
{
    /// <summary>
    /// The player side of the server: the listeners on PlayerPort and PlayerSecurePort that hand
    /// each accepted socket to PlayerConnectionManager, and the notice that a stream's
    /// capabilities changed.
    /// </summary>
    internal class ConnectionManager
    {
        private static readonly ConnectionManager _instance = new ConnectionManager();

        private V264EncoderListener _playerListener;
        private V264EncoderListener _securePlayerListener;

        /// <summary>
        /// Raised when a stream's snapshot or signal strength support changes.
        /// </summary>
        public event StreamEventHandler StreamCapabilitiesChangedEvent = delegate { };

        public static ConnectionManager Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Starts the plain listener unless PlayerConnections is SSL only, and the SSL listener
        /// when PlayerConnections allows it and the licence allows SSL.
        /// </summary>
        public void Start()
        {
            SocketType playerConnections = Settings.Default.PlayerConnections;
            if (playerConnections != SocketType.SSL)
            {
                _playerListener = new V264EncoderListener(Settings.Default.PlayerPort, null, AddPlayer);
                _playerListener.Start();
            }
            if (playerConnections == SocketType.SSL || playerConnections == SocketType.Both)
            {
                if (Program.ServerLicence.AllowSSL && Program.Certificate != null)
                {
                    _securePlayerListener = new V264EncoderListener(Settings.Default.PlayerSecurePort, Program.Certificate, AddPlayer);
                    _securePlayerListener.Start();
                }
                else
                {
                    Program.Trace(TraceLevel.Warning, "Secure player port not opened: SSL is not licensed or there is no certificate");
                }
            }
        }

        public void Stop()
        {
            if (_playerListener != null)
            {
                _playerListener.Stop();
                _playerListener = null;
            }
            if (_securePlayerListener != null)
            {
                _securePlayerListener.Stop();
                _securePlayerListener = null;
            }
            PlayerConnectionManager.Instance.Clear();
        }

        public void StreamCapabilitiesChanged(Stream stream)
        {
            StreamCapabilitiesChangedEvent(stream);
        }

        /// <summary>
        /// Each accepted player socket becomes a PlayerConnection; its SSL handshake runs on the
        /// thread pool, so the listener goes on accepting.
        /// </summary>
        private static void AddPlayer(Socket socket, X509Certificate2 certificate)
        {
            ThreadPool.QueueUserWorkItem(delegate
            {
                try
                {
                    PlayerConnectionManager.Instance.Add(new PlayerConnection(socket, certificate));
                }
                catch (Exception e)
                {
                    Program.Trace(TraceLevel.Warning, "Player connection failed: {0}", e.Message);
                }
            });
        }
    }
}
