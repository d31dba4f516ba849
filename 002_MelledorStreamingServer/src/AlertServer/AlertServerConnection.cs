using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Melledor.StreamingServer.CommsMessages.AlertServer;
using Melledor.StreamingServer.Properties;

namespace Melledor.StreamingServer.AlertServer
{
    /// <summary>
    /// The link to the Alert Server (AlertServerHost:AlertServerPort). Encoders' alert messages go
    /// out on it; its answers go to the player connection named in them. Each message travels as
    /// [int32 big-endian length][message bytes]. A lost link is tried again every
    /// AlertServerTimeout seconds, which also bounds each connection attempt.
    /// </summary>
    internal class AlertServerConnection
    {
        private static AlertServerConnection _instance = null;
        private static object _instanceLock = new object();

        private Thread _thread = null;
        private ManualResetEvent _stopEvent = new ManualResetEvent(false);
        private TcpClient _client = null;
        private NetworkStream _networkStream = null;
        private object _sendLock = new object();

        public event EventHandler Connected = delegate { };
        public event EventHandler Disconnected = delegate { };

        private AlertServerConnection()
        {
        }

        public static AlertServerConnection Instance
        {
            get
            {
                return (AlertServerConnection)Globals.MyLockToReturnObject(_instanceLock, "_instanceLock", () =>
                {
                    if (_instance == null)
                    {
                        _instance = new AlertServerConnection();
                    }
                    return _instance;
                });
            }
        }

        public void Start()
        {
            if (_thread == null)
            {
                _stopEvent.Reset();
                _thread = new Thread(Run);
                _thread.IsBackground = true;
                _thread.Start();
            }
        }

        public void Stop()
        {
            if (_thread != null)
            {
                _stopEvent.Set();
                TcpClient client = _client;
                if (client != null)
                {
                    client.Close();
                }
                _thread.Join();
                _thread = null;
            }
        }

        /// <summary>
        /// Sends the message when the link is up; otherwise it is dropped.
        /// </summary>
        public void SendMessage(Comms_AlertServerMsg msg)
        {
            NetworkStream networkStream = _networkStream;
            if (msg == null || networkStream == null)
            {
                return;
            }

            Globals.MyLock(_sendLock, "_sendLock", () =>
            {
                try
                {
                    byte[] frame = new byte[4 + msg.RawData.Length];
                    Buffer.BlockCopy(BitConverter.GetBytes(IPAddress.HostToNetworkOrder(msg.RawData.Length)), 0, frame, 0, 4);
                    Buffer.BlockCopy(msg.RawData, 0, frame, 4, msg.RawData.Length);
                    networkStream.Write(frame, 0, frame.Length);
                }
                catch (Exception e)
                {
                    Program.Trace(TraceLevel.Warning, "Alert Server send failed: {0}", e.Message);
                    networkStream.Close();
                }
            });
        }

        private void Run()
        {
            int timeoutMs = Settings.Default.AlertServerTimeout * 1000;

            do
            {
                TcpClient client = new TcpClient();
                try
                {
                    if (!client.ConnectAsync(Settings.Default.AlertServerHost, Settings.Default.AlertServerPort).Wait(timeoutMs))
                    {
                        throw new TimeoutException("connection timed out");
                    }
                    client.SendTimeout = timeoutMs;
                    _client = client;
                    _networkStream = client.GetStream();
                    Program.Trace(TraceLevel.Info, "Alert Server {0}:{1} connected", Settings.Default.AlertServerHost, Settings.Default.AlertServerPort);
                    Connected(this, EventArgs.Empty);

                    while (true)
                    {
                        int length = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(Read(4), 0));
                        if (length < 0 || length > Settings.Default.MaxMessageSizeMB * 1024 * 1024)
                        {
                            throw new InvalidDataException("message length " + length);
                        }
                        if (length > 0)
                        {
                            Comms_AlertServerMsg msg = ServerMsg.ClientCreate(Read(length)) as Comms_AlertServerMsg;
                            if (msg != null)
                            {
                                PlayerConnectionManager.Instance.SendAlertServerMessage(msg);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Program.Trace(TraceLevel.Warning, "Alert Server {0}:{1}: {2}", Settings.Default.AlertServerHost, Settings.Default.AlertServerPort, e.GetBaseException().Message);
                }
                finally
                {
                    client.Close();
                    if (_networkStream != null)
                    {
                        _networkStream = null;
                        _client = null;
                        Disconnected(this, EventArgs.Empty);
                    }
                }
            }
            while (!_stopEvent.WaitOne(timeoutMs));
        }

        private byte[] Read(int count)
        {
            byte[] buffer = new byte[count];
            int offset = 0;
            while (offset < count)
            {
                int read = _networkStream.Read(buffer, offset, count - offset);
                if (read == 0)
                {
                    throw new EndOfStreamException("closed by the Alert Server");
                }
                offset += read;
            }
            return buffer;
        }
    }
}
