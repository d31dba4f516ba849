/*
 * Keeps one process-wide TCP link to a status server, run by a background thread that resolves the
 * configured host, connects, and retries every 2 seconds until stopped. Every message in both
 * directions is a 4-byte big-endian length followed by a body. Callers such as SendEncoderStatus
 * append frames to a shared MemoryStream under a lock and signal the worker. The worker waits on
 * events that async receive and send callbacks and two thread-pool keep-alive timers set. It does
 * the frame parsing and starts each send, so at most one send is outstanding. Stop signals
 * termination without waiting, so an old worker may still be shutting down after a new Start.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Melledor.StreamingServer.Properties;

namespace Melledor.StreamingServer.icomply
{
    internal class IComplyConnection
    {
        /// <summary>
        /// State handed to one worker thread at Start. Host and Port are captured then, so settings
        /// changes apply only to the next Start. Stop signals TerminateEvent and drops its
        /// reference, and the worker disposes the context when its loop ends.
        /// </summary>
        private class ThreadContext : IDisposable
        {
            public ThreadContext(String host, int port)
            {
                Host = host;
                Port = port;
                TerminateEvent = new ManualResetEvent(false);
            }

            public String Host { get; private set; }

            public int Port { get; private set; }

            public ManualResetEvent TerminateEvent { get; private set; }

            private bool disposed = false;
            public void Dispose()
            {
                this.Dispose(true);
                GC.SuppressFinalize(this);
            }

            /// <summary>
            /// Cleans up only on the disposing path, and the disposed flag makes repeat calls do
            /// nothing.
            /// </summary>
            protected virtual void Dispose(bool disposing)
            {
                if (disposing)
                {
                    if (!this.disposed)
                    {
                        if (TerminateEvent != null)
                        {
                            TerminateEvent.Close();
                            TerminateEvent = null;
                        }
                        this.disposed = true;
                    }
                }
            }
        }

        /// <summary>
        /// State for one live TCP connection: the socket, the outgoing queue, the receive state
        /// machine and the events that wake the worker. Header, Offset, HeaderBytes and
        /// MessageBytes track the incoming frame. While Header is true the 4-byte length prefix is
        /// read into HeaderBytes, and otherwise the body is read into MessageBytes.
        /// </summary>
        private class ConnectionContext : IDisposable
        {
            public ConnectionContext(Socket socket)
            {
                if (socket == null)
                {
                    throw new ArgumentNullException();
                }

                Socket = socket;
                Connected = true;
                Header = true;
                Offset = 0;
                // Holds the 4-byte big-endian length prefix of the incoming frame.
                HeaderBytes = new byte[4];
                MessageBytes = null;
                SendQueueLock = new object();
                SendQueue = new MemoryStream();
                Sending = false;

                // All events are manual-reset and start unsignaled. The worker must Reset each one
                // after handling it, or WaitAny would keep returning it.
                ErrorEvent = new ManualResetEvent(false);
                SocketClosedEvent = new ManualResetEvent(false);
                DataReceivedEvent = new ManualResetEvent(false);
                DataToSendEvent = new ManualResetEvent(false);
                DataSentEvent = new ManualResetEvent(false);
                KeepAliveSendEvent = new ManualResetEvent(false);
                KeepAliveReceiveEvent = new ManualResetEvent(false);
                ReceiveTimeoutEvent = new ManualResetEvent(false);
            }

            public Socket Socket { get; set; }

            public bool Connected { get; set; }

            /// <summary>
            /// True while reading a length prefix and false while reading a body.
            /// </summary>
            public bool Header { get; set; }

            public byte[] HeaderBytes { get; private set; }

            public byte[] MessageBytes { get; set; }

            /// <summary>
            /// Number of bytes already filled in the current buffer. OnEndReceive advances it and
            /// the worker resets it to 0 whenever it switches buffers.
            /// </summary>
            public int Offset { get; set; }

            /// <summary>
            /// Bytes waiting to be sent. It is replaced by a new stream each time a send starts and
            /// is guarded by SendQueueLock.
            /// </summary>
            public MemoryStream SendQueue { get; set; }

            public object SendQueueLock { get; set; }

            /// <summary>
            /// True while a BeginSend is outstanding. This keeps a second send from starting, so
            /// queued frames go out whole and in order.
            /// </summary>
            public bool Sending { get; set; }

            public ManualResetEvent ErrorEvent { get; private set; }

            public ManualResetEvent SocketClosedEvent { get; private set; }

            public ManualResetEvent DataReceivedEvent { get; private set; }

            public ManualResetEvent DataToSendEvent { get; private set; }

            public ManualResetEvent DataSentEvent { get; private set; }

            public ManualResetEvent KeepAliveSendEvent { get; private set; }

            /// <summary>
            /// The current one-shot wait registration. OnSendCheck replaces it each time it fires.
            /// </summary>
            public RegisteredWaitHandle KeepAliveSendHandle { get; set; }

            public ManualResetEvent KeepAliveReceiveEvent { get; private set; }

            public RegisteredWaitHandle KeepAliveReceiveHandle { get; set; }

            public ManualResetEvent ReceiveTimeoutEvent { get; private set; }

            private bool disposed = false;
            public void Dispose()
            {
                this.Dispose(true);
                GC.SuppressFinalize(this);
            }

            /// <summary>
            /// Closes the socket first and sets it to null, and sets each event to null after
            /// closing it. Callbacks that still arrive test for null before touching these.
            /// </summary>
            protected virtual void Dispose(bool disposing)
            {
                if (disposing)
                {
                    if (!this.disposed)
                    {
                        Connected = false;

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

                        // Taken under SendQueueLock, the same lock every writer of the queue uses.
                        Globals.MyLock(SendQueueLock, "SendQueueLock", () =>
                        {
                            if (SendQueue != null)
                            {
                                SendQueue.Close();
                                SendQueue.Dispose();
                                SendQueue = null;
                            }
                        });

                        if (ErrorEvent != null)
                        {
                            ErrorEvent.Close();
                            ErrorEvent = null;
                        }

                        if (SocketClosedEvent != null)
                        {
                            SocketClosedEvent.Close();
                            SocketClosedEvent = null;
                        }

                        if (DataReceivedEvent != null)
                        {
                            DataReceivedEvent.Close();
                            DataReceivedEvent = null;
                        }

                        if (DataToSendEvent != null)
                        {
                            DataToSendEvent.Close();
                            DataToSendEvent = null;
                        }

                        if (DataSentEvent != null)
                        {
                            DataSentEvent.Close();
                            DataSentEvent = null;
                        }

                        if (KeepAliveSendEvent != null)
                        {
                            KeepAliveSendEvent.Close();
                            KeepAliveSendEvent = null;
                        }

                        if (KeepAliveReceiveEvent != null)
                        {
                            KeepAliveReceiveEvent.Close();
                            KeepAliveReceiveEvent = null;
                        }

                        if (ReceiveTimeoutEvent != null)
                        {
                            ReceiveTimeoutEvent.Close();
                            ReceiveTimeoutEvent = null;
                        }

                        this.disposed = true;
                    }
                }
            }
        }

        /// <summary>
        /// Starts as an empty delegate, so it can be raised without a null check. Both events are
        /// raised on the worker thread.
        /// </summary>
        public event EventHandler<EventArgs> Connected = delegate(object a, EventArgs b) { };

        public event EventHandler<EventArgs> Disconnected = delegate(object a, EventArgs b) { };

        /// <summary>
        /// Idle time in milliseconds after which OnSendCheck queues a keep-alive frame. The
        /// 15-second receive watchdog uses a separate literal.
        /// </summary>
        private const int CONNECTION_TIMEOUT = 10 * 1000;

        /// <summary>
        /// Created lazily under _instanceLock by Instance.
        /// </summary>
        private static IComplyConnection _instance = null;
        private static object _instanceLock = new object();
        private Thread _thread = null;
        /// <summary>
        /// Non-null between Start and Stop and guarded by _threadcontextLock. Started reports this,
        /// not whether a socket is connected.
        /// </summary>
        private ThreadContext _threadcontext = null;
        private object _threadcontextLock = new object();
        /// <summary>
        /// The live connection that SendEncoderStatus and SendKeepAlive write into. It is non-null
        /// only while the worker holds an open connection, and _connectioncontextLock guards it.
        /// </summary>
        private ConnectionContext _connectioncontext = null;
        private object _connectioncontextLock = new object();

        private IComplyConnection()
        {
        }

        /// <summary>
        /// Creates the instance inside the lock, so concurrent first calls all receive the same
        /// object.
        /// </summary>
        public static IComplyConnection Instance
        {
            get
            {
                return (IComplyConnection)Globals.MyLockToReturnObject(_instanceLock, "_instanceLock", () =>
                {
                    if (_instance == null)
                    {
                        _instance = new IComplyConnection();
                    }
                    return _instance;
                });
            }
        }

        /// <summary>
        /// True from Start until Stop, even while the worker is disconnected or reconnecting.
        /// </summary>
        public bool Started
        {
            get
            {
                return Globals.MyLockToReturn(_threadcontextLock, "_threadcontextLock", () => { return _threadcontext != null; });
            }
        }

        /// <summary>
        /// Does nothing if already started. Host and port are read from settings here, and the
        /// thread is a background thread, so it does not keep the process alive.
        /// </summary>
        public void Start()
        {
            Globals.MyLock(_threadcontextLock, "_threadcontextLock", () =>
            {
                if (_threadcontext == null)
                {
                    // Create new thread and context
                    _thread = new Thread(new ParameterizedThreadStart(OnStart));
                    _thread.IsBackground = true;
                    _thread.Start(_threadcontext = new ThreadContext(Settings.Default.IcomplyHost, Settings.Default.IcomplyPort));
                }
            });
        }

        /// <summary>
        /// Signals termination and clears the context without waiting for the thread. A Start right
        /// afterwards runs a new worker beside the one still finishing, which is why the worker
        /// checks termination before publishing its connection and clears _connectioncontext only
        /// if it is still its own.
        /// </summary>
        public void Stop()
        {
            Globals.MyLock(_threadcontextLock, "_threadcontextLock", () =>
            {
                if (_threadcontext != null)
                {
                    _threadcontext.TerminateEvent.Set();
                    _threadcontext = null;
                }
            });
        }

        /// <summary>
        /// Returns true only when a frame was queued. It returns false for a null or empty name or
        /// when no connection is live, and nothing is buffered for later. The frame is the length
        /// prefix, then the ASCII server id, a 0 byte, the ASCII encoder name, a 0 byte, fixed
        /// bytes 1 and 0, and a state byte of 1 or 0. For example, a 2-byte server id and a 3-byte
        /// name give a body of 2+1+3+1+1+1+1 = 10, so the prefix is 10.
        /// </summary>
        public bool SendEncoderStatus(String encoderName, bool connected)
        {
            // Check the encoder name
            if (!String.IsNullOrEmpty(encoderName))
            {
                // Queue status update
                if (Globals.MyLockToReturn(_connectioncontextLock, "_connectioncontextLock", () =>
                    {
                        if (_connectioncontext != null)
                        {
                            // SendQueueLock is taken inside _connectioncontextLock here, while the
                            // worker thread takes SendQueueLock on its own.
                            if (Globals.MyLockToReturn(_connectioncontext.SendQueueLock, "SendQueueLock", () =>
                                {
                                    // The writer is never disposed, because disposing a
                                    // BinaryWriter also closes the underlying SendQueue.
                                    BinaryWriter writer = new BinaryWriter(_connectioncontext.SendQueue);

                                    // Records where this frame starts, since the queue may already
                                    // hold earlier frames that have not been sent.
                                    long offset = _connectioncontext.SendQueue.Position;
                                    // Placeholder for the length, overwritten once the body size
                                    // is known.
                                    writer.Write((int)0);
                                    writer.Write(Encoding.ASCII.GetBytes(Settings.Default.IcomplyServerId));
                                    writer.Write((byte)0);
                                    writer.Write(Encoding.ASCII.GetBytes(encoderName));
                                    writer.Write((byte)0);
                                    writer.Write((byte)1);
                                    writer.Write((byte)0);
                                    writer.Write((byte)(connected ? 1 : 0));

                                    long end = _connectioncontext.SendQueue.Position;
                                    // The length counts only the body and excludes the 4-byte
                                    // prefix.
                                    long length = end - (offset + 4);
                                    _connectioncontext.SendQueue.Position = offset;
                                    // BinaryWriter writes little-endian, so HostToNetworkOrder
                                    // turns this into a big-endian prefix on little-endian hosts,
                                    // matching the NetworkToHostOrder decode on the receive side.
                                    writer.Write(IPAddress.HostToNetworkOrder((int)length));
                                    // Moves back to the end so the next frame is appended after
                                    // this one.
                                    _connectioncontext.SendQueue.Position = end;

                                    // Wakes the worker, which sends the queue now or after the
                                    // current send completes.
                                    _connectioncontext.DataToSendEvent.Set();

                                    return true;
                                }))
                            {
                                return true;
                            }
                            else
                            {
                                return false;
                            }
                        }
                        else
                        {
                            return false;
                        }
                    }))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Queues a frame whose length is 0 and that has no body. The receive side treats a zero
        /// length as a frame with nothing to read. It returns false when no connection is live.
        /// </summary>
        private bool SendKeepAlive()
        {
            if (Globals.MyLockToReturn(_connectioncontextLock, "_connectioncontextLock", () =>
                {
                    if (_connectioncontext != null)
                    {
                        if (Globals.MyLockToReturn(_connectioncontext.SendQueueLock, "SendQueueLock", () =>
                            {
                                BinaryWriter writer = new BinaryWriter(_connectioncontext.SendQueue);

                                writer.Write((int)0);

                                _connectioncontext.DataToSendEvent.Set();

                                return true;
                            }))
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Worker loop for one ThreadContext. Each pass resolves the host, connects to the first
        /// address that accepts, and serves that connection until it ends. It then raises
        /// Disconnected and waits 2 seconds before the next pass, unless terminated.
        /// </summary>
        private void OnStart(Object obj)
        {
            ThreadContext threadcontext = obj as ThreadContext;
            if (threadcontext == null)
            {
                return;
            }

            // Zero for the first pass, so the first connection attempt happens immediately.
            int interval = 0;
            while (!threadcontext.TerminateEvent.WaitOne(interval))
            {
                try
                {
                    // Set before the attempt, so every pass after a failure or a dropped
                    // connection waits 2 seconds first.
                    interval = (2 * 1000); // Only used in the event we need to reconnect again; we don't want to hammer a wayward server with socket connections

                    // Resolved on every pass, so address changes are picked up on reconnect. A
                    // resolution failure goes to the catch below and a retry follows.
                    IPAddress[] addresses = Dns.GetHostAddresses(threadcontext.Host);
                    for (int k = 0; k < addresses.Length; ++k)
                    {
                        // Check for termination
                        if (threadcontext.TerminateEvent.WaitOne(0))
                        {
                            break;
                        }

                        // Attempt to create a TCP connection
                        Socket socket = Connect(addresses[k], threadcontext.Port);
                        if (socket != null)
                        {
                            // Ends the address loop after this connection finishes. The next pass
                            // resolves the host again and starts over from the first address.
                            k = addresses.Length; // This will cause us to exit the loop, we dont't want to try other hostnames; they'll be treated equally

                            // Create the socket and threadcontainter to manage the connection
                            using (ConnectionContext context = new ConnectionContext(socket))
                            {
                                // Open up the connection
                                try
                                {
                                    // Populate the context
                                    Globals.MyLock(_connectioncontextLock, "_connectioncontextLock", () =>
                                    {
                                        if (threadcontext.TerminateEvent.WaitOne(0)) return; // Stopped meanwhile: a newer thread may own _connectioncontext
                                        _connectioncontext = context; // Make the connectioncontext visible

                                        // Populate the queue with the current set of encoders with their status
                                        foreach (Stream stream in ConfigManager.Instance().GetStreams())
                                        {
                                            if (stream.EnableOutputs)
                                            {
                                                SendEncoderStatus(stream.Name, stream.StreamState == StreamState.Connected);
                                            }
                                        }
                                    });

                                    // We connected, inform subscribers
                                    Connected(this, EventArgs.Empty);

                                    Program.Trace(TraceLevel.Info, "Connection to EncoderStatus server established");

                                    // Kick off async receive for data
                                    context.Socket.BeginReceive(context.HeaderBytes, 0, context.HeaderBytes.Length, SocketFlags.None, OnEndReceive, context);

                                    // Set by the termination, socket-closed, receive-timeout and
                                    // error events, and it ends the serving loop.
                                    bool terminate = false;
                                    int index;
                                    // Declared outside the loop because it holds the decoded body
                                    // length between events.
                                    int length = 0;

                                    // Both registrations are one-shot (executeOnlyOnce is true),
                                    // so each callback registers itself again when it fires.
                                    context.KeepAliveSendHandle = ThreadPool.RegisterWaitForSingleObject(context.KeepAliveSendEvent, OnSendCheck, context, CONNECTION_TIMEOUT, true);
                                    // Receive watchdog: if nothing sets KeepAliveReceiveEvent
                                    // within 15 seconds, OnReceiveCheck sets ReceiveTimeoutEvent
                                    // and the connection ends. The peer therefore has to send
                                    // something, even an empty frame, at least that often.
                                    context.KeepAliveReceiveHandle = ThreadPool.RegisterWaitForSingleObject(context.KeepAliveReceiveEvent, OnReceiveCheck, context, 15 * 1000, true);

                                    // The order matters: WaitAny returns the lowest index among
                                    // signaled handles, so termination and failures win over data
                                    // and send events. Each index matches a case below.
                                    WaitHandle[] waithandles = new WaitHandle[] { threadcontext.TerminateEvent, context.SocketClosedEvent, context.ReceiveTimeoutEvent, context.ErrorEvent, context.DataReceivedEvent, context.DataToSendEvent, context.DataSentEvent };
                                    // Keeps serving while not terminated and still connected, and
                                    // only while WaitAny returns an index above 0, so a signaled
                                    // TerminateEvent ends the loop.
                                    while ((!terminate) && (context.Connected) && (((index = WaitHandle.WaitAny(waithandles)) > 0)))
                                    {
                                        // Check which event occurred
                                        switch (index)
                                        {
                                            case 0: // ThreadTerminate
                                                {
                                                    Program.Trace(TraceLevel.Info, "EncoderStatus connection stopping due to termination");
                                                    terminate = true;
                                                }
                                                break;
                                            // OnEndReceive signals this when a read returns zero
                                            // bytes, which means the peer closed the connection.
                                            case 1: // SocketClosed
                                                {
                                                    Program.Trace(TraceLevel.Warning, "EncoderStatus connection stopping due to socket closed");
                                                    terminate = true;
                                                }
                                                break;
                                            case 2: // ReceiveTimeout
                                                {
                                                    Program.Trace(TraceLevel.Warning, "EncoderStatus connection stopping due to receive timeout");
                                                    terminate = true;
                                                }
                                                break;
                                            // Set by any callback whose socket or timer operation
                                            // threw.
                                            case 3: // Error
                                                {
                                                    Program.Trace(TraceLevel.Warning, "EncoderStatus connection stopping due to error");
                                                    terminate = true;
                                                }
                                                break;
                                            case 4: // DataReceived
                                                {
                                                    // Only one receive is outstanding at a time, and it
                                                    // is issued below after this reset, so no completion
                                                    // can be lost.
                                                    context.DataReceivedEvent.Reset();
                                                    // Any bytes count as activity, including part of a
                                                    // frame, and this restarts the 15-second watchdog.
                                                    context.KeepAliveReceiveEvent.Set(); // Update the last time we heard something

                                                    if (context.Connected)
                                                    {
                                                        if (context.Header)
                                                        {
                                                            // Check if we've received the header
                                                            if (context.Offset == context.HeaderBytes.Length)
                                                            {
                                                                // The prefix is big-endian; bytes 00 00 00 0A decode
                                                                // to 10.
                                                                length = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(context.HeaderBytes, 0));

                                                                // Check if we have a message to read (if its greater than zero)
                                                                if (length > 0)
                                                                {
                                                                    context.MessageBytes = new byte[length];
                                                                    context.Header = false;
                                                                }

                                                                context.Offset = 0; // Start reading the message from the beginning
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // Once the body is complete, the state returns to
                                                            // header mode before the body is handed to
                                                            // ProcessMessage.
                                                            if (context.Offset == context.MessageBytes.Length)
                                                            {
                                                                context.Header = true;
                                                                context.Offset = 0;

                                                                ProcessMessage(context.MessageBytes);
                                                            }
                                                        }

                                                        // Asks only for the bytes still missing from the
                                                        // current buffer, starting at Offset, so a frame
                                                        // split across reads is put back together. For
                                                        // example, with a length of 10 and a first read of 6
                                                        // body bytes, the next request is 4 bytes at offset
                                                        // 6.
                                                        context.Socket.BeginReceive(context.Header ? context.HeaderBytes : context.MessageBytes, context.Offset, context.Header ? context.HeaderBytes.Length - context.Offset : context.MessageBytes.Length - context.Offset, SocketFlags.None, OnEndReceive, context);
                                                    }
                                                }
                                                break;
                                            // If a send is already outstanding, the bytes stay
                                            // queued and the DataSent case flushes them.
                                            case 5: // DataToSend
                                                {
                                                    Globals.MyLock(context.SendQueueLock, "SendQueueLock", () =>
                                                    {
                                                        // Setting this makes OnSendCheck see activity
                                                        // instead of a timeout, which restarts the 10-second
                                                        // idle countdown.
                                                        context.KeepAliveSendEvent.Set(); // Update the last time we sent something
                                                        context.DataToSendEvent.Reset();

                                                        if (!context.Sending)
                                                        {
                                                            // Takes the whole queue and swaps in an empty stream
                                                            // under the lock, so writers append to the new
                                                            // stream while this buffer is in flight.
                                                            Byte[] buffer = context.SendQueue.ToArray();
                                                            context.Socket.BeginSend(buffer, 0, buffer.Length, SocketFlags.None, OnEndSend, context);
                                                            context.Sending = true;

                                                            context.SendQueue = new MemoryStream();
                                                        }
                                                    });
                                                }
                                                break;
                                            // The previous send finished, so anything queued
                                            // meanwhile is sent right away.
                                            case 6: // DataSent
                                                {
                                                    Globals.MyLock(context.SendQueueLock, "SendQueueLock", () =>
                                                    {
                                                        context.DataSentEvent.Reset();
                                                        context.Sending = false;

                                                        // Writers always leave the position at the end, so a
                                                        // position above 0 means bytes were queued since the
                                                        // last swap.
                                                        if (context.SendQueue.Position > 0)
                                                        {
                                                            // This flush already covers any pending DataToSend
                                                            // signal, so the signal is cleared to avoid an empty
                                                            // send.
                                                            context.DataToSendEvent.Reset();

                                                            Byte[] buffer = context.SendQueue.ToArray();
                                                            context.Socket.BeginSend(buffer, 0, buffer.Length, SocketFlags.None, OnEndSend, context);
                                                            context.Sending = true;

                                                            context.SendQueue = new MemoryStream();
                                                        }
                                                    });
                                                }
                                                break;
                                        }
                                    }
                                }
                                finally
                                {
                                    // The keep-alive waits each hold a pool thread; they must not outlive the context disposed below
                                    context.KeepAliveSendHandle?.Unregister(null);
                                    context.KeepAliveReceiveHandle?.Unregister(null);
                                    // Clears the field only if it still holds this connection,
                                    // because a newer worker may already have published its own.
                                    Globals.MyLock(_connectioncontextLock, "_connectioncontextLock", () =>
                                    {
                                        if (_connectioncontext == context) _connectioncontext = null; // Make the connectioncontext no longer visible
                                    });
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // Logs any failure, including DNS resolution or connection setup, by its
                    // HResult. The loop then raises Disconnected and retries after the interval.
                    Program.Trace(TraceLevel.Error, "EncoderStatus.OnStart : 0x{0:X}", e.HResult);
                }

                // We're no longer connected, inform subscribers
                Disconnected(this, EventArgs.Empty);
            }

            // The worker owns its ThreadContext once Stop has dropped the reference, so it
            // disposes the context after leaving the loop.
            threadcontext.Dispose();
        }

        /// <summary>
        /// Runs on an I/O completion thread. It adds the bytes read to Offset and wakes the worker,
        /// and a read of zero bytes signals that the socket closed. Any exception, including one
        /// from a socket closed during disposal, sets ErrorEvent. The inner try guards against that
        /// event already being closed.
        /// </summary>
        private void OnEndReceive(IAsyncResult result)
        {
            ConnectionContext context = (result.AsyncState as ConnectionContext);
            if (context != null)
            {
                try
                {
                    if (context.Socket != null)
                    {
                        int bytesread = context.Socket.EndReceive(result);
                        context.Offset += bytesread;

                        if (bytesread == 0)
                        {
                            if (context.SocketClosedEvent != null)
                            {
                                context.SocketClosedEvent.Set();
                            }
                        }
                        else
                        {
                            if (context.DataReceivedEvent != null)
                            {
                                context.DataReceivedEvent.Set();
                            }
                        }
                    }
                }
                catch
                {
                    try
                    {
                        if (context.ErrorEvent != null)
                        {
                            context.ErrorEvent.Set();
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Completes the send on an I/O completion thread and sets DataSentEvent so the worker
        /// clears Sending. A failure sets ErrorEvent instead.
        /// </summary>
        private void OnEndSend(IAsyncResult result)
        {
            ConnectionContext context = (result.AsyncState as ConnectionContext);
            if (context != null)
            {
                try
                {
                    if (context.Socket != null)
                    {
                        context.Socket.EndSend(result);
                    }
                    if (context.DataSentEvent != null)
                    {
                        context.DataSentEvent.Set();
                    }
                }
                catch
                {
                    try
                    {
                        if (context.ErrorEvent != null)
                        {
                            context.ErrorEvent.Set();
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// One-shot callback that fires either when KeepAliveSendEvent is set by a send or after 10
        /// seconds without one. On a timeout it queues a keep-alive frame. Otherwise it resets the
        /// event so the next countdown starts clean. In both cases it registers again for another
        /// 10 seconds while the connection is up.
        /// </summary>
        private void OnSendCheck(Object state, bool timedOut)
        {
            ConnectionContext context = (state as ConnectionContext);
            if (context != null)
            {
                try
                {
                    // Releases the registration that just fired before a new one replaces it.
                    context.KeepAliveSendHandle.Unregister(null);

                    if (context.Connected)
                    {
                        if (timedOut)
                        {
                            // SendKeepAlive writes into _connectioncontext, not into this context,
                            // and queues nothing if no connection is published.
                            SendKeepAlive();
                        }
                        else
                        {
                            context.KeepAliveSendEvent.Reset();
                        }

                        context.KeepAliveSendHandle = ThreadPool.RegisterWaitForSingleObject(context.KeepAliveSendEvent, OnSendCheck, context, CONNECTION_TIMEOUT, true);
                    }
                }
                catch
                {
                    try
                    {
                        if (context.ErrorEvent != null)
                        {
                            context.ErrorEvent.Set();
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// One-shot watchdog callback. If 15 seconds pass without data, it sets ReceiveTimeoutEvent
        /// and does not register again, which ends the connection. If data arrived, it resets the
        /// event and starts another 15-second wait.
        /// </summary>
        private void OnReceiveCheck(Object state, bool timedOut)
        {
            ConnectionContext context = (state as ConnectionContext);
            if (context != null)
            {
                try
                {
                    context.KeepAliveReceiveHandle.Unregister(null);

                    if (context.Connected)
                    {
                        if (timedOut)
                        {
                            context.ReceiveTimeoutEvent.Set();
                        }
                        else
                        {
                            context.KeepAliveReceiveEvent.Reset();
                            context.KeepAliveReceiveHandle = ThreadPool.RegisterWaitForSingleObject(context.KeepAliveReceiveEvent, OnReceiveCheck, context, 15 * 1000, true);
                        }
                    }
                }
                catch
                {
                    try
                    {
                        if (context.ErrorEvent != null)
                        {
                            context.ErrorEvent.Set();
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Makes a blocking TCP connect with a socket family matching the address, and only if the
        /// OS supports that family. It returns null when the family is not handled or the connect
        /// fails, logging the failure. NoDelay is applied from settings before connecting.
        /// </summary>
        private Socket Connect(IPAddress ipaddress, int port)
        {
            Socket socket = null;
            try
            {
                if ((ipaddress.AddressFamily.Equals(AddressFamily.InterNetworkV6)) && (Socket.OSSupportsIPv6))
                {
                    socket = new Socket(AddressFamily.InterNetworkV6, System.Net.Sockets.SocketType.Stream, ProtocolType.Tcp);
                    socket.NoDelay = Settings.Default.NoDelay;
                    socket.Connect(new IPEndPoint(ipaddress, port));
                }
                else if ((ipaddress.AddressFamily.Equals(AddressFamily.InterNetwork)) && (Socket.OSSupportsIPv4))
                {
                    socket = new Socket(AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Stream, ProtocolType.Tcp);
                    socket.NoDelay = Settings.Default.NoDelay;
                    socket.Connect(new IPEndPoint(ipaddress, port));
                }
            }
            catch (Exception e)
            {
                Program.Trace(TraceLevel.Error, "EncoderStatus.Connect failed : 0x{0:X}", e.HResult);
                socket = null;
            }

            return socket;
        }

        /// <summary>
        /// Called on the worker thread with each complete message body, without its length prefix.
        /// </summary>
        private void ProcessMessage(Byte[] bytes)
        {
        }
    }
}
