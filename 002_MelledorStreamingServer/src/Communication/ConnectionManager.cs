using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Melledor.StreamingServer.Properties;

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

        private PlayerListener _playerListener;
        private PlayerListener _securePlayerListener;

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
                _playerListener = new PlayerListener(Settings.Default.PlayerPort, null);
                _playerListener.Start();
            }
            if (playerConnections == SocketType.SSL || playerConnections == SocketType.Both)
            {
                if (Program.ServerLicence.AllowSSL && Program.Certificate != null)
                {
                    _securePlayerListener = new PlayerListener(Settings.Default.PlayerSecurePort, Program.Certificate);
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
    }

    /// <summary>
    /// Accepts player sockets on one port (IPv4 and IPv6); with a certificate each connection is
    /// SSL.
    /// </summary>
    internal class PlayerListener
    {
        private TcpListener _listener;
        private X509Certificate2 _certificate;

        public PlayerListener(int port, X509Certificate2 certificate)
        {
            _listener = TcpListener.Create(port);
            _certificate = certificate;
        }

        public int Port
        {
            get { return ((IPEndPoint)_listener.LocalEndpoint).Port; }
        }

        public void Start()
        {
            _listener.Start();
            Program.Trace(TraceLevel.Info, "Listening for players on port {0}{1}", Port, _certificate != null ? " (SSL)" : "");
            new Thread(AcceptThread) { IsBackground = true, Name = "Player listener " + Port }.Start();
        }

        public void Stop()
        {
            _listener.Stop();
        }

        private void AcceptThread()
        {
            while (true)
            {
                Socket socket;
                try
                {
                    socket = _listener.AcceptSocket();
                }
                catch (Exception)
                {
                    // Stop closes the listener.
                    return;
                }
                ThreadPool.QueueUserWorkItem(delegate
                {
                    try
                    {
                        PlayerConnectionManager.Instance.Add(new PlayerConnection(socket, _certificate));
                    }
                    catch (Exception e)
                    {
                        Program.Trace(TraceLevel.Warning, "Player connection failed: {0}", e.Message);
                    }
                });
            }
        }
    }
}
