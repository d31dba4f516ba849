/*
 * Listens for unicast UDP datagrams on one port and raises DataReceived with the sender and the
 * data. On Windows 6 or later a single IPv6 socket with IPv6Only cleared also takes IPv4 traffic.
 * Older Windows systems, and systems without IPv6, get a separate IPv4 socket. Start and Stop run
 * under the same lock; Start does nothing once started, and Stop closes both sockets so Start can
 * open them again.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace Melledor.StreamingServer.Udp
{
    public class DataEventArgs : EventArgs
    {
        public DataEventArgs(IPEndPoint ipEndPoint, byte[] data)
        {
            IPEndPoint = ipEndPoint;
            Data = data;
        }

        public IPEndPoint IPEndPoint
        {
            get;
            private set;
        }

        public byte[] Data
        {
            get;
            private set;
        }
    }

    class UdpListener
    {
        public const int DEFAULT_UDP_BUFFER_SIZE = 65536;

        /// <summary>
        /// The empty default delegate lets OnReceive raise the event without a null check.
        /// </summary>
        public event EventHandler<DataEventArgs> DataReceived = delegate { };

        private UdpClient _listenerV6;
        private UdpClient _listenerV4;
        private object _objectLock = new object();
        private bool _started;
        private int _port;

        /// <summary>
        /// Read only in Start, so SetUDPBufferSizes must be called before Start to take effect.
        /// </summary>
        int _udpBufferSizeToUse = DEFAULT_UDP_BUFFER_SIZE;

        public UdpListener(int port)
        {
            _port = port;
        }

        /// <summary>
        /// IPEndPoint is a field so it can be passed by ref to EndReceive, which overwrites it with
        /// each datagram's sender; one instance is reused for every receive on its client.
        /// </summary>
        public class UdpState
        {
            public UdpClient UdpClient;
            public IPEndPoint IPEndPoint;
        }

        public void SetUDPBufferSizes(int bufferSize)
        {
            _udpBufferSizeToUse = bufferSize;
        }

        public void Start()
        {
            
            Globals.MyLock(this._objectLock, "_objectLock", () =>
            {
                // A second Start while started leaves the running sockets alone.
                if (!this._started)
                {
                    try
                    {
                        var localEndPointIPv6 = new IPEndPoint(System.Net.IPAddress.IPv6Any, _port);
                        var localEndPointIPv4 = new IPEndPoint(System.Net.IPAddress.Any, _port);
                        if (Socket.OSSupportsIPv6)
                        {
                            this._listenerV6 = new UdpClient(AddressFamily.InterNetworkV6);
                            // With IPv6Only cleared the IPv6 socket is dual-mode, and IPv4 senders
                            // show up as IPv4-mapped IPv6 addresses.
                            if (Environment.OSVersion.Platform.ToString().ToLower().StartsWith("win") && Environment.OSVersion.Version.Major >= 6 && Socket.OSSupportsIPv4)
                            {
                                this._listenerV6.Client.SetSocketOption(SocketOptionLevel.IPv6, SocketOptionName.IPv6Only, 0);
                            }
                        }
                        // A separate IPv4 socket is made only on Windows before version 6, or when
                        // no IPv6 socket was created.
                        if (Socket.OSSupportsIPv4 && ((Environment.OSVersion.Platform.ToString().ToLower().StartsWith("win") && Environment.OSVersion.Version.Major < 6) || this._listenerV6 == null))
                        {
                            this._listenerV4 = new UdpClient(AddressFamily.InterNetwork);
                        }
                        if (this._listenerV6 != null)
                        {
                            // The receive buffer size is set before Bind, while the socket is
                            // still unbound.
                            this._listenerV6.Client.ReceiveBufferSize = _udpBufferSizeToUse;
                            this._listenerV6.Client.Bind(localEndPointIPv6);
                            this._listenerV6.BeginReceive(this.OnReceive, new UdpState
                            {
                                UdpClient = this._listenerV6,
                                IPEndPoint = localEndPointIPv6
                            });
                        }
                        if (this._listenerV4 != null)
                        {
                            this._listenerV4.Client.ReceiveBufferSize = _udpBufferSizeToUse;
                            this._listenerV4.Client.Bind(localEndPointIPv4);
                            this._listenerV4.BeginReceive(this.OnReceive, new UdpState
                            {
                                UdpClient = this._listenerV4,
                                IPEndPoint = localEndPointIPv4
                            });
                        }
                    }
                    catch
                    {
                        // On any failure the sockets opened so far are closed and the error is
                        // rethrown; _started stays false.
                        this.Stop();
                        throw;
                    }
                    this._started = true;
                }
            });
        }

        public void Stop()
        {
            Globals.MyLock(this._objectLock, "_objectLock", () =>
            {
                // Close errors are ignored, and the fields are nulled either way so Start can
                // create fresh clients.
                if (this._listenerV6 != null)
                {
                    try
                    {
                        this._listenerV6.Close();
                    }
                    catch
                    {
                    }
                    finally
                    {
                        this._listenerV6 = null;
                    }
                }
                if (this._listenerV4 != null)
                {
                    try
                    {
                        this._listenerV4.Close();
                    }
                    catch
                    {
                    }
                    finally
                    {
                        this._listenerV4 = null;
                    }
                }
                this._started = false;
            });
        }

        private void OnReceive(IAsyncResult result)
        {
            var udpState = result.AsyncState as UdpState;
            if (udpState == null)
            {
                return;
            }

            try
            {
                // A datagram from an IPv4 sender on the dual-mode socket yields an IPv4-mapped
                // sender address here.
                var buffer = udpState.UdpClient.EndReceive(result, ref udpState.IPEndPoint);
                if (buffer != null)
                {
                    this.DataReceived(this, new DataEventArgs(udpState.IPEndPoint, buffer));
                }
            }
            catch (Exception)
            {

            }
            // Any exception, including one thrown by a DataReceived handler, is swallowed and
            // the next receive is started; it fails harmlessly once the socket has been closed.
            try
            {
                udpState.UdpClient.BeginReceive(this.OnReceive, udpState);
            }
            catch (Exception)
            {

            }
        }
    }
}
