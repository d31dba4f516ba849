/*
 * Accepts TCP clients on one port and pushes every buffer passed to Send to all of them, dropping
 * any client that fails or falls behind. Start opens an IPv6 listener, an IPv4 listener or both.
 * Each accept callback re-arms itself and adds the new socket to _sockets under _objectLock. A
 * read loop per socket only watches for the peer closing. Send writes directly to an idle socket
 * and otherwise queues under that socket's SendLock, and OnSent drains the queue. Stop clears the
 * listener fields first, so late accept callbacks see a mismatch and stop instead of re-arming,
 * then disposes every client.
 */
namespace Melledor.StreamingServer
{
    using System;
    using System.Net;
    using System.Net.Sockets;
    using System.Collections.Generic;
    using Melledor.StreamingServer.Properties;

    public class GPS2TCPManager
    {
        /// <summary>
        /// Per-client state. SendLock guards Sending and SendBuffers. Sending becomes true once a
        /// send goes asynchronous, and while it is true later buffers are queued instead of sent.
        /// </summary>
        private class SocketState
        {
            public SocketState(Socket socket)
            {
                Socket = socket;
                // The received bytes are never inspected; the buffer only gives BeginReceive
                // somewhere to write while OnRead waits for the peer to close.
                ReadBuffer = new byte[1024];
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
            /// Shutdown and Close each swallow their own exception, so a failure in one still runs
            /// the other; nulling Socket makes a second Dispose a no-op.
            /// </summary>
            public void Dispose()
            {
                if (Socket != null)
                {
                    try { Socket.Shutdown(SocketShutdown.Both); }
                    catch { }
                    try { Socket.Close(); }
                    catch { }
                    Socket = null;
                }
            }
        }

        private int _port;
        private string _name;
        /// <summary>
        /// Guards both listener fields and _sockets. Send takes a socket's SendLock while holding
        /// this lock, and no shown code takes this lock while holding a SendLock.
        /// </summary>
        private object _objectLock = new object();
        private TcpListener _listenerV6 = null;
        private TcpListener _listenerV4 = null;
        private List<SocketState> _sockets = new List<SocketState>();

        public GPS2TCPManager(int port, string name)
        {
            this._port = port;
            this._name = name;
        }

        public void Start()
        {
            Program.Trace(System.Diagnostics.TraceLevel.Info, "Starting GPS2TCPManager({0}) on port {1}", _name, _port);

            Globals.MyLock(this._objectLock, "_objectLock", () =>
            {
                // A second Start without Stop throws here, before the try, so the exception
                // reaches the caller after Globals.MyLock releases the lock.
                if (this._listenerV4 != null || this._listenerV6 != null)
                    throw new InvalidOperationException();

                // Records the last stage reached (1 and 2 create the IPv6 and IPv4 listeners, 3
                // and 4 start them) and is traced with the HResult on failure.
                int errorCode = 0;
                try
                {
                    if (Socket.OSSupportsIPv6)
                    {
                        errorCode = 1;
                        this._listenerV6 = new TcpListener(IPAddress.IPv6Any, this._port);
                        // Clearing IPv6Only lets the IPv6 listener also take IPv4 clients, which
                        // is why the IPv4 branch below skips its own listener in this case.
                        if (Environment.OSVersion.Platform.ToString().ToLower().StartsWith("win") && Environment.OSVersion.Version.Major >= 6 && Socket.OSSupportsIPv4)
                            this._listenerV6.Server.SetSocketOption(SocketOptionLevel.IPv6, SocketOptionName.IPv6Only, 0);
                    }
                    if (Socket.OSSupportsIPv4)
                    {
                        errorCode = 2;
                        // Worked cases: Windows 6 or later with IPv6 gets only the dual-mode IPv6
                        // listener; Windows below 6 gets an IPv4 listener even when an IPv6 one
                        // exists; other platforms use IPv4 only when no IPv6 listener was created.
                        if (Environment.OSVersion.Platform.ToString().ToLower().StartsWith("win"))
                        {
                            // Windows only has ipv6 on anything greater then xp
                            if (Environment.OSVersion.Version.Major < 6 || this._listenerV6 == null)
                                this._listenerV4 = new TcpListener(IPAddress.Any, this._port);
                        }
                        else if (this._listenerV6 == null)
                            this._listenerV4 = new TcpListener(IPAddress.Any, this._port);
                    }

                    if (this._listenerV6 != null)
                    {
                        errorCode = 3;
                        this._listenerV6.Start();
                        // Passing the listener as state lets OnAcceptSocket tell which one fired
                        // and whether it is still current.
                        this._listenerV6.BeginAcceptSocket(OnAcceptSocket, this._listenerV6);
                    }

                    if (this._listenerV4 != null)
                    {
                        errorCode = 4;
                        this._listenerV4.Start();
                        this._listenerV4.BeginAcceptSocket(OnAcceptSocket, this._listenerV4);
                    }
                }
                catch (Exception e)
                {
                    // A failure tears down whichever listeners were made and leaves both fields
                    // null, so Start can be called again; the exception is traced, not rethrown.
                    if (this._listenerV6 != null)
                    {
                        try { this._listenerV6.Stop(); } catch { }
                        finally { this._listenerV6 = null; }
                    }
                    if (this._listenerV4 != null)
                    {
                        try { this._listenerV4.Stop(); } catch { }
                        finally { this._listenerV4 = null; }
                    }
                    Program.Trace(System.Diagnostics.TraceLevel.Error, "GPS2TCPManager::Start errorCode = {0}, 0x{1:X}", errorCode, e.HResult);
                }
            });
        }

        public void Stop()
        {
            Program.Trace(System.Diagnostics.TraceLevel.Info, "Stopping GPS2TCPManager({0}) on port {1}", _name, _port);

            Globals.MyLock(this._objectLock, "_objectLock", () =>
            {
                // Nulling the fields under the lock is what tells a pending OnAcceptSocket not to
                // re-arm.
                if (this._listenerV6 != null)
                {
                    try { this._listenerV6.Stop(); }
                    catch { }
                    finally { this._listenerV6 = null; }
                }

                if (this._listenerV4 != null)
                {
                    try { this._listenerV4.Stop(); }
                    catch { }
                    finally { this._listenerV4 = null; }
                }

                // Pending receive and send callbacks for these clients then fail, find nothing to
                // remove from the cleared list, and their second Dispose does nothing.
                foreach (SocketState s in this._sockets)
                    s.Dispose();
                this._sockets.Clear();
            });
        }

        public void Send(byte[] buffer)
        {
            // Once 50 buffers are queued behind a pending send, the next call drops the client
            // instead of queueing a 51st.
            int MAXBUFFERSCOUNT = 50;
            List<SocketState> toRemove = new List<SocketState>();

            Globals.MyLock(this._objectLock, "_objectLock", () =>
            {
                foreach (SocketState s in this._sockets)
                {
                    // SendLock is held across BeginSend and the Sending assignment, so OnSent,
                    // which takes the same lock after EndSend, sees Sending already true.
                    Globals.MyLock(s.SendLock, "SendLock", () =>
                    {
                        if (s.Sending)
                        {
                            if (s.SendBuffers.Count < MAXBUFFERSCOUNT)
                                s.SendBuffers.Enqueue(buffer);
                            else
                                toRemove.Add(s);
                        }
                        else
                        {
                            try
                            {
                                // A send that completes synchronously leaves Sending false, so the
                                // next Send writes directly again; OnSent ignores that completion.
                                if (!s.Socket.BeginSend(buffer, 0, buffer.Length, SocketFlags.None, OnSent, s).CompletedSynchronously)
                                    s.Sending = true;
                            }
                            catch
                            {
                                toRemove.Add(s);
                            }
                        }
                    });
                }

                // Clients are removed under _objectLock, but disposed only after the lock is
                // released below.
                foreach (SocketState s in toRemove)
                    this._sockets.Remove(s);
            });

            foreach (SocketState s in toRemove)
                s.Dispose();
        }

        private void OnAcceptSocket(IAsyncResult result)
        {
            TcpListener listener = result.AsyncState as TcpListener;
            if (listener == null)
                return;

            Socket socket = null;
            try
            {
                socket = listener.EndAcceptSocket(result);
                // If EndAcceptSocket or the NoDelay setting throws, any accepted socket is closed
                // and socket stays null, yet the listener is still re-armed below.
                socket.NoDelay = Settings.Default.NoDelay;
            }
            catch
            {
                if (socket != null)
                {
                    try { socket.Shutdown(SocketShutdown.Both); }
                    catch { }
                    try { socket.Close(); }
                    catch { }
                    finally { socket = null; }
                }
            }

            Globals.MyLock(this._objectLock, "_objectLock", () =>
            {
                // A listener no longer held in either field was cleared by Stop or a failed Start,
                // so it is stopped and not re-armed.
                if (this._listenerV6 == listener || this._listenerV4 == listener)
                {
                    try { listener.BeginAcceptSocket(OnAcceptSocket, listener); }
                    catch { }

                    if (socket != null)
                    {
                        SocketState state = null;
                        try
                        {
                            state = new SocketState(socket);
                            // The receive is started before the state joins _sockets; if it
                            // throws, the client is never listed and is disposed.
                            state.Socket.BeginReceive(state.ReadBuffer, 0, state.ReadBuffer.Length, SocketFlags.None, OnRead, state);
                            this._sockets.Add(state);
                        }
                        catch
                        {
                            if (state != null)
                                state.Dispose();
                        }
                    }
                }
                else
                {
                    try { listener.Stop(); }
                    catch { }
                    finally { listener = null; }
                }
            });
        }

        /// <summary>
        /// Keeps one receive pending per client and discards what arrives. Nulling state marks that
        /// a new receive was started. A zero-byte read from a closed peer or any exception leaves
        /// it set, and the client is then removed and disposed.
        /// </summary>
        private void OnRead(IAsyncResult result)
        {
            SocketState state = result.AsyncState as SocketState;
            if (state == null)
                return;

            try
            {
                if (state.Socket.EndReceive(result) > 0)
                {
                    state.Socket.BeginReceive(state.ReadBuffer, 0, state.ReadBuffer.Length, SocketFlags.None, OnRead, state);
                    state = null;
                }
            }
            catch
            {
            }

            if (state != null)
            {
                Globals.MyLock(this._objectLock, "_objectLock", () =>
                {
                    this._sockets.Remove(state);
                });
                state.Dispose();
            }
        }

        /// <summary>
        /// Under SendLock, starts queued buffers one after another: each one that completes
        /// synchronously is followed at once by the next, and the loop stops at the first that goes
        /// asynchronous, whose own OnSent continues the drain.
        /// </summary>
        private void OnSent(IAsyncResult result)
        {
            // Synchronous completions are handled by whoever called BeginSend, which checks
            // CompletedSynchronously itself.
            if (result.CompletedSynchronously)
                return;

            SocketState state = result.AsyncState as SocketState;
            if (state == null)
                return;

            try
            {
                state.Socket.EndSend(result);
                Globals.MyLock(state.SendLock, "SendLock", () =>
                {
                    if (state.Sending)
                    {
                        if (state.SendBuffers.Count == 0)
                            state.Sending = false;

                        while (state.SendBuffers.Count > 0)
                        {
                            byte[] b = state.SendBuffers.Dequeue();
                            if (!state.Socket.BeginSend(b, 0, b.Length, SocketFlags.None, OnSent, state).CompletedSynchronously)
                                break;

                            if (state.SendBuffers.Count == 0)
                                state.Sending = false;
                        }
                        // state is nulled only when Sending was true; an exception or a false
                        // Sending leaves it set, and finally removes and disposes the client.
                        state = null;
                    }       
                });
            }
            catch
            {
            }
            finally
            {
                if (state != null)
                {
                    Globals.MyLock(this._objectLock, "_objectLock", () =>
                    {
                        this._sockets.Remove(state);
                    });
                    state.Dispose();
                }
            }
        }
    }
}
