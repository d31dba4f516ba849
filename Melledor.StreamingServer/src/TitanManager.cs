/*
 * Listens on the configured TitanPort and pushes alarm-input state changes to every connected
 * client as short ASCII frames. Start opens an IPv6 listener, an IPv4 listener or both, depending
 * on what the platform supports. OnAcceptSocket registers each accepted socket and arms the next
 * accept, OnRead only drains incoming data to detect when a client disconnects, and Send fans a
 * frame out to all clients. Code run under _objectLock through Globals.MyLock covers the listeners
 * and the client list, while each client's SendLock covers its queue and Sending flag; Send takes
 * _objectLock before SendLock. A client whose send or receive fails, or whose queue reaches 50
 * frames, is removed and closed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Melledor.StreamingServer.CommsMessages;

namespace Melledor.StreamingServer
{
    internal class TitanManager
    {
        /// <summary>
        /// Per-client state: the socket, an 8 KB receive buffer, and a FIFO of frames waiting while
        /// an asynchronous send is in flight. Sending is true from a BeginSend that did not
        /// complete synchronously until OnSent finds the queue empty.
        /// </summary>
        class SocketState
        {
            public SocketState(Socket socket)
            {
                Socket = socket;
                ReadBuffer = new byte[8192];
                SendBuffers = new Queue<byte[]>();
                Sending = false;
                SendLock = new object();
            }

            public Socket Socket { get; private set; }
            public byte[] ReadBuffer { get; private set; }

            public Queue<byte[]> SendBuffers { get; private set; }
            public bool Sending { get; set; }
            public object SendLock { get; private set; }

            /// <summary>
            /// Failures from Shutdown and Close are ignored and Socket is cleared afterwards, so a
            /// second call does nothing.
            /// </summary>
            public void Dispose()
            {
                if (Socket != null)
                {
                    try
                    {
                        Socket.Shutdown(SocketShutdown.Both);
                    }
                    catch
                    {
                    }
                    try
                    {
                        Socket.Close();
                    }
                    catch
                    {
                    }
                    Socket = null;
                }
            }
        }

        #region Instance

        /// <summary>
        /// The single shared instance, created on first read of Instance inside a block passed
        /// _instanceLock.
        /// </summary>
        private static TitanManager _instance = null;
        private static object _instanceLock = new object();

        private TitanManager()
        {
        }

        public static TitanManager Instance
        {
            get
            {
                return (TitanManager)Globals.MyLockToReturnObject(_instanceLock, "_instanceLock", () => {
                    if (_instance == null)
                    {
                        _instance = new TitanManager();
                    }
                    return _instance;
                });
            }
        }

        /// <summary>
        /// Each listener is null when not listening. OnAcceptSocket compares its listener against
        /// these fields to decide whether that listener is still current.
        /// </summary>
        private TcpListener _listenerV6;
        private TcpListener _listenerV4;
        private object _objectLock = new object();
        /// <summary>
        /// Connected clients; this list is changed only inside blocks run under _objectLock.
        /// </summary>
        private List<SocketState> _sockets = new List<SocketState>();

        /// <summary>
        /// Throws InvalidOperationException if a listener already exists, so Stop must run before a
        /// restart. Other failures do not propagate: both listeners are stopped and cleared, and
        /// the error is traced with a stage code and the HResult. The stage codes are 1 for
        /// creating IPv6, 2 for creating IPv4, 3 for starting IPv6 and 4 for starting IPv4.
        /// </summary>
        public void Start()
        {
            Program.Trace(System.Diagnostics.TraceLevel.Info, "Starting TitanManager on port {0}", Properties.Settings.Default.TitanPort);
            Globals.MyLock(_objectLock, "_objectLock", () => {
                if (_listenerV4 != null || _listenerV6 != null)
                {
                    throw new InvalidOperationException();
                }

                int errorCode = 0;
                try
                {
                    if (Socket.OSSupportsIPv6)
                    {
                        errorCode = 1;
                        _listenerV6 = new TcpListener(IPAddress.IPv6Any, Properties.Settings.Default.TitanPort);

                        // Note: my testing has indicated that .net TcpListener behaves slightly differently depending
                        //  on whether it's running on a Linux/Unix server or a Windows server.
                        // On Linux, an IPv6 TcpListener will only receive incoming IPv6 connections.
                        // On Windows, an IPv6 TcpListener will receive both IPv4 and IPv6 connection attempts.
                        // All other combinations in Windows Xp, Windows Vista, Windows 7, Windows Server 2003, ... seemed
                        // to always only accept IPv6 connections.  Also need an IPv4 listener.
                        // 
                        // Trying to set the IPv6Only socket option to false on Linux causes an exception to be thrown (not supported).
                        // Trying this on Windows results in it falling back to an IPv4 socket.
                        if (Environment.OSVersion.Platform.ToString().ToLower().StartsWith("win"))
                        {
                            // Dual mode is enabled only on Windows major version 6 or later, and
                            // only when IPv4 is also available; on older versions the listener
                            // stays IPv6-only.
                            if ((Environment.OSVersion.Version.Major >= 6) && Socket.OSSupportsIPv4)
                            {
                                _listenerV6.Server.SetSocketOption(System.Net.Sockets.SocketOptionLevel.IPv6, System.Net.Sockets.SocketOptionName.IPv6Only, 0);
                            }
                        }
                    }
                    if (Socket.OSSupportsIPv4)
                    {
                        errorCode = 2;
                        if (Environment.OSVersion.Platform.ToString().ToLower().StartsWith("win"))
                        {
                            // On Windows, an IPv4 listener is added only when there is no
                            // dual-mode IPv6 listener. Elsewhere it is added only when there is no
                            // IPv6 listener at all, so a non-Windows host with IPv6 support gets
                            // no IPv4 listener.
                            if (Environment.OSVersion.Version.Major < 6 || _listenerV6 == null)
                            {
                                _listenerV4 = new TcpListener(IPAddress.Any, Properties.Settings.Default.TitanPort);
                            }
                        }
                        else if (_listenerV6 == null)
                        {
                            _listenerV4 = new TcpListener(IPAddress.Any, Properties.Settings.Default.TitanPort);
                        }
                    }
                    if (_listenerV6 != null)
                    {
                        errorCode = 3;
                        // Each listener arms one pending accept and passes itself as the state
                        // object, so OnAcceptSocket knows which listener to re-arm.
                        _listenerV6.Start();
                        _listenerV6.BeginAcceptSocket(OnAcceptSocket, _listenerV6);
                    }
                    if (_listenerV4 != null)
                    {
                        errorCode = 4;
                        _listenerV4.Start();
                        _listenerV4.BeginAcceptSocket(OnAcceptSocket, _listenerV4);
                    }
                }
                catch (Exception e)
                {
                    // Rolls back any listener that was already created or started, so a later
                    // Start does not trip the InvalidOperationException guard.
                    if (_listenerV6 != null)
                    {
                        try
                        {
                            _listenerV6.Stop();
                        }
                        catch
                        {
                        }
                        finally
                        {
                            _listenerV6 = null;
                        }
                    }
                    if (_listenerV4 != null)
                    {
                        try
                        {
                            _listenerV4.Stop();
                        }
                        catch
                        {
                        }
                        finally
                        {
                            _listenerV4 = null;
                        }
                    }
                    Program.Trace(System.Diagnostics.TraceLevel.Error, "TitanManager::Start errorCode = {0}, 0x{1:X}", errorCode, e.HResult);
                }
            });
        }

        /// <summary>
        /// Stops and clears both listeners, then closes every client and empties the list, all
        /// inside one _objectLock block. Accept callbacks that arrive afterwards find their
        /// listener no longer current and stop it again.
        /// </summary>
        public void Stop()
        {
            Program.Trace(System.Diagnostics.TraceLevel.Info, "Stopping TitanManager on port {0}", Properties.Settings.Default.TitanPort);
            Globals.MyLock(_objectLock, "_objectLock", () => {
                if (_listenerV6 != null)
                {
                    try
                    {
                        _listenerV6.Stop();
                    }
                    catch
                    {
                    }
                    finally
                    {
                        _listenerV6 = null;
                    }
                }
                if (_listenerV4 != null)
                {
                    try
                    {
                        _listenerV4.Stop();
                    }
                    catch
                    {
                    }
                    finally
                    {
                        _listenerV4 = null;
                    }
                }
                foreach (var socket in _sockets)
                {
                    socket.Dispose();
                }
                _sockets.Clear();
            });
        }

        /// <summary>
        /// Produces output only for V4 or V2 alarm-input status messages; V2 messages carry no
        /// input id and are sent as input 1. Any other message leaves the title null and is
        /// dropped, as are messages with an empty stream name. Only Disabled and On are forwarded,
        /// as "0" and "1". For example, input 3, On and title "Cam1" give AP0200031004Cam1END.
        /// </summary>
        public void Send(Comms_CommsMsg msg)
        {
            string title = null;
            CommsMessages.VB20.AlarmInputStatus status = CommsMessages.VB20.AlarmInputStatus.Disabled;
            byte alarmInputId = 0;
            var x = msg as CommsMessages.VB20.Comms_AlarmInputStatusVB20MsgV4;
            if (x != null)
            {
                title = x.StreamName;
                status = x.AlarmInputStatus;
                alarmInputId = x.AlarmInputId;
            }
            else
            {
                var y = msg as CommsMessages.VB20.Comms_AlarmInputStatusVB20MsgV2;
                if (y != null)
                {
                    title = y.StreamName;
                    status = y.AlarmInputStatus;
                    alarmInputId = 1;
                }
            }
            if (status == CommsMessages.VB20.AlarmInputStatus.Disabled || status == CommsMessages.VB20.AlarmInputStatus.On)
            {
                if (!string.IsNullOrEmpty(title))
                {
                    // The length field is three digits up to 999; a longer title widens it.
                    // Encoding.ASCII turns each non-ASCII character into a single '?' byte, so the
                    // byte count still matches title.Length.
                    Send(Encoding.ASCII.GetBytes(string.Format("AP02{0:0000}{1}{2:000}{3}END", alarmInputId, status == CommsMessages.VB20.AlarmInputStatus.On ? "1" : "0", title.Length, title)));
                }
            }
        }

        /// <summary>
        /// Sends one frame to every client inside an _objectLock block. An idle client gets a
        /// BeginSend at once, and a client with a send in flight gets the frame queued. A client
        /// that already has 50 frames queued, or whose BeginSend throws, is dropped instead. The
        /// same byte array is shared by all clients.
        /// </summary>
        private void Send(Byte[] buffer)
        {
            int MAXBUFFERSCOUNT = 50;    //max 50 messages in memory buffer for each client
            var toRemove = new List<SocketState>();
            Globals.MyLock(_objectLock, "_objectLock", () => {
                foreach (var socketState in _sockets)
                {
                    Globals.MyLock(socketState.SendLock, "SendLock", () => {
                        if (false == socketState.Sending)
                        {
                            try
                            {
                                // Sending is set only when the send goes asynchronous; a
                                // synchronous completion leaves the client idle, and OnSent
                                // returns at once for it.
                                if (false == socketState.Socket.BeginSend(buffer, 0, buffer.Length, SocketFlags.None, OnSent, socketState).CompletedSynchronously)
                                {
                                    socketState.Sending = true;
                                }
                            }
                            catch
                            {
                                toRemove.Add(socketState);
                            }
                        }
                        else if (socketState.SendBuffers.Count >= MAXBUFFERSCOUNT)
                        {
                            toRemove.Add(socketState);
                        }
                        else
                        {
                            socketState.SendBuffers.Enqueue(buffer);
                        }
                    });
                }
                // Removed clients leave the list inside the lock but are disposed only after the
                // lock block has finished.
                foreach (var socketState in toRemove)
                {
                    _sockets.Remove(socketState);
                }
            });
            foreach (var socketState in toRemove)
            {
                socketState.Dispose();
            }
        }

        /// <summary>
        /// Completes one accept and immediately arms the next, but only while this listener is
        /// still current; a listener that Stop has replaced or cleared is stopped instead. If the
        /// accept or the NoDelay setting fails, the socket is closed and socket becomes null, so
        /// only the re-arm happens.
        /// </summary>
        private void OnAcceptSocket(IAsyncResult result)
        {
            TcpListener listener = result.AsyncState as TcpListener;
            if (listener == null)
            {
                return;
            }
            Socket socket = null;
            try
            {
                socket = listener.EndAcceptSocket(result);
                // When the NoDelay setting is true, Nagle's algorithm is turned off, so short
                // frames go out without being held back.
                socket.NoDelay = Properties.Settings.Default.NoDelay;
            }
            catch
            {
                if (socket != null)
                {
                    try
                    {
                        try
                        {
                            socket.Shutdown(SocketShutdown.Both);
                        }
                        catch
                        {
                        }
                        try
                        {
                            socket.Close();
                        }
                        catch
                        {
                        }
                    }
                    catch
                    {
                    }
                    finally
                    {
                        socket = null;
                    }
                }
            }
            Globals.MyLock(_objectLock, "_objectLock", () => {
                if (_listenerV6 == listener || _listenerV4 == listener)
                {
                    try
                    {
                        listener.BeginAcceptSocket(OnAcceptSocket, listener);
                    }
                    catch
                    {
                    }
                    if (socket != null)
                    {
                        SocketState socketState = null;
                        try
                        {
                            socketState = new SocketState(socket);
                            // The receive starts before the client is added to the list, so if it
                            // fails here the socket is disposed without ever being listed.
                            socketState.Socket.BeginReceive(socketState.ReadBuffer, 0, socketState.ReadBuffer.Length, SocketFlags.None, OnRead, socketState);
                            _sockets.Add(socketState);
                        }
                        catch
                        {
                            if (socketState != null)
                            {
                                socketState.Dispose();
                            }
                        }
                    }
                }
                else
                {
                    try
                    {
                        listener.Stop();
                    }
                    catch
                    {
                    }
                    finally
                    {
                        listener = null;
                    }
                }
            });
        }

        /// <summary>
        /// Incoming bytes are read and discarded, and reading continues while data arrives. A
        /// zero-byte read (the peer has closed the connection) or an exception leaves socketState
        /// non-null, which causes the client to be removed from the list and closed.
        /// </summary>
        private void OnRead(IAsyncResult result)
        {
            SocketState socketState = result.AsyncState as SocketState;
            if (socketState == null)
            {
                return;
            }
            try
            {
                if (socketState.Socket.EndReceive(result) > 0)
                {
                    socketState.Socket.BeginReceive(socketState.ReadBuffer, 0, socketState.ReadBuffer.Length, SocketFlags.None, OnRead, socketState);
                    socketState = null;
                }
            }
            catch
            {
            }
            if (socketState != null)
            {
                Globals.MyLock(_objectLock, "_objectLock", () => {
                    _sockets.Remove(socketState);
                });
                socketState.Dispose();
            }
        }

        /// <summary>
        /// Synchronous completions return at once; the code that began those sends updates Sending
        /// itself. After an asynchronous send finishes, queued frames go out in order until one
        /// goes asynchronous, and that frame's own OnSent continues the chain.
        /// </summary>
        private void OnSent(IAsyncResult result)
        {
            if (result.CompletedSynchronously)
            {
                return;
            }
            SocketState socketState = result.AsyncState as SocketState;
            if (socketState == null)
            {
                return;
            }
            try
            {
                socketState.Socket.EndSend(result);
                Globals.MyLock(socketState.SendLock, "SendLock", () => {
                    if (socketState.Sending)
                    {
                        if (socketState.SendBuffers.Count == 0)
                        {
                            socketState.Sending = false;
                        }
                        while (socketState.SendBuffers.Count > 0)
                        {
                            byte[] buffer = socketState.SendBuffers.Dequeue();
                            if (socketState.Socket.BeginSend(buffer, 0, buffer.Length, SocketFlags.None, OnSent, socketState).CompletedSynchronously)
                            {
                                if (socketState.SendBuffers.Count == 0)
                                {
                                    socketState.Sending = false;
                                }
                            }
                            else
                            {
                                break;
                            }
                        }
                        // Clearing socketState marks success. If EndSend or BeginSend throws, or
                        // Sending was already false, socketState stays set and the finally block
                        // removes and closes the client.
                        socketState = null;
                    }
                });
            }
            catch
            {
            }
            finally
            {
                if (socketState != null)
                {
                    Globals.MyLock(_objectLock, "_objectLock", () => {
                        _sockets.Remove(socketState);
                    });
                    socketState.Dispose();
                }
            }
        }

        #endregion
    }
}
