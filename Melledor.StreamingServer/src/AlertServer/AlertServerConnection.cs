/*
 * Keeps one background connection to the Alert Server. Start launches a thread whose Run loop
 * connects, reads framed messages and hands each alert message to PlayerConnectionManager. After
 * any failure it waits AlertServerTimeout seconds and connects again. SendMessage writes from
 * other threads through the shared _stream field, which is set only while a link is up. Stop sets
 * _stopEvent and closes the client so the blocked read fails, then joins the thread; Start resets
 * the event, so Start after Stop runs again.
 */
using System;
using System.Diagnostics;
using System.Net.Sockets;
using System.Threading;
using Melledor.StreamingServer.CommsMessages.AlertServer;
using Melledor.StreamingServer.Communication;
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
        private FramedStream _stream = null;

        public event EventHandler Connected = delegate { };
        public event EventHandler Disconnected = delegate { };

        private AlertServerConnection()
        {
        }

        public static AlertServerConnection Instance
        {
            get
            {
                // The factory lambda creates the instance only when none exists yet, so later
                // calls get the same object.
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
                // Reset first: after a Stop the event is still set, so the loop test in Run would
                // end the thread after one attempt.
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
                // Closing the client makes the blocking read in Run fail, so the thread leaves its
                // read loop and Join can return.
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
            // Copied to a local because Run can set _stream to null at any moment; the local keeps
            // the null check and the write on the same object.
            FramedStream stream = _stream;
            if (msg == null || stream == null)
            {
                return;
            }

            try
            {
                stream.Write(msg);
            }
            catch (Exception e)
            {
                Program.Trace(TraceLevel.Warning, "Alert Server send failed: {0}", e.Message);
                stream.Close();
            }
        }

        private void Run()
        {
            // One value serves as the connect limit, the send timeout and the wait between
            // attempts; for example, a setting of 5 gives 5000 ms.
            int timeoutMs = Settings.Default.AlertServerTimeout * 1000;

            do
            {
                TcpClient client = new TcpClient();
                try
                {
                    // Wait returns false when the connect is still pending after timeoutMs. A
                    // refused connect throws an AggregateException instead, and the catch reports
                    // its base exception's message.
                    if (!client.ConnectAsync(Settings.Default.AlertServerHost, Settings.Default.AlertServerPort).Wait(timeoutMs))
                    {
                        throw new TimeoutException("connection timed out");
                    }
                    client.SendTimeout = timeoutMs;
                    _client = client;
                    _stream = new FramedStream(client.Client, null, null);
                    Program.Trace(TraceLevel.Info, "Alert Server {0}:{1} connected", Settings.Default.AlertServerHost, Settings.Default.AlertServerPort);
                    Connected(this, EventArgs.Empty);

                    while (true)
                    {
                        // Messages of other types are ignored; the loop ends only through an
                        // exception, such as the one a closed socket raises.
                        Comms_AlertServerMsg msg = ServerMsg.ClientCreate(_stream.Read()) as Comms_AlertServerMsg;
                        if (msg != null)
                        {
                            PlayerConnectionManager.Instance.SendAlertServerMessage(msg);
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
                    // _stream is set only after a successful connect, so Disconnected is raised
                    // only for a link that first raised Connected.
                    if (_stream != null)
                    {
                        _stream = null;
                        _client = null;
                        Disconnected(this, EventArgs.Empty);
                    }
                }
            }
            while (!_stopEvent.WaitOne(timeoutMs));
        }
    }
}
