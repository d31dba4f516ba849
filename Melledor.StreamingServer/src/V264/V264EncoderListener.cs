/*
 * Accepts TCP connections on one port through a chain of asynchronous accepts. Each OnAccept
 * completes one accept and starts the next before it handles its socket. With no callback, each
 * socket starts a new encoder connection; with a callback, the socket and certificate are passed
 * to it. Stop closes the listener, which makes the pending accept fail and ends the chain.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using Melledor.StreamingServer.Properties;

namespace Melledor.StreamingServer.V264
{
    /// <summary>
    /// Accepts encoders on one port (IPv4 and IPv6) and hands each socket to a
    /// V264EncoderConnection, secured with the certificate when one is given; the player ports
    /// hand their sockets to their own handler instead.
    /// </summary>
    internal class V264EncoderListener
    {
        private readonly int _port;
        private readonly X509Certificate2 _certificate;
        private readonly Action<Socket, X509Certificate2> _accepted;
        private Socket _listener;

        public V264EncoderListener(int port)
            : this(port, null)
        {
        }

        public V264EncoderListener(int port, X509Certificate2 certificate)
            : this(port, certificate, null)
        {
        }

        public V264EncoderListener(int port, X509Certificate2 certificate, Action<Socket, X509Certificate2> accepted)
        {
            _port = port;
            _certificate = certificate;
            _accepted = accepted;
        }

        public void Start()
        {
            // A dual-mode IPv6 socket also accepts IPv4 clients, which then appear as IPv4-mapped
            // addresses.
            if (Socket.OSSupportsIPv6)
            {
                _listener = new Socket(AddressFamily.InterNetworkV6, System.Net.Sockets.SocketType.Stream, ProtocolType.Tcp);
                _listener.DualMode = true;
                _listener.Bind(new IPEndPoint(IPAddress.IPv6Any, _port));
            }
            else
            {
                _listener = new Socket(AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Stream, ProtocolType.Tcp);
                _listener.Bind(new IPEndPoint(IPAddress.Any, _port));
            }
            // Up to 100 pending connections can wait to be accepted.
            _listener.Listen(100);
            _listener.BeginAccept(OnAccept, _listener);
            Program.Trace(TraceLevel.Info, "{0} listener started on port {1}{2}", _accepted == null ? "Encoder" : "Player", _port, _certificate != null ? " (SSL)" : "");
        }

        public void Stop()
        {
            // The field is cleared before Close, so a second Stop finds null and does nothing.
            Socket listener = _listener;
            _listener = null;
            listener?.Close();
        }

        private void OnAccept(IAsyncResult ar)
        {
            Socket listener = (Socket)ar.AsyncState;
            Socket socket;
            try
            {
                // EndAccept fails once the listener is closed, and then the chain stops here.
                socket = listener.EndAccept(ar);
            }
            catch (Exception)
            {
                // Closed by Stop.
                return;
            }
            try
            {
                // The next accept starts before this socket is handled, so a slow handler or
                // connection start does not hold up new clients.
                listener.BeginAccept(OnAccept, listener);
            }
            catch (Exception) { }

            // NoDelay from the settings applies to both encoder and player sockets.
            socket.NoDelay = Settings.Default.NoDelay;
            if (_accepted != null)
            {
                _accepted(socket, _certificate);
                return;
            }
            new V264EncoderConnection(socket, _certificate).Start();
        }
    }
}
