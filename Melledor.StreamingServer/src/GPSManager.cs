/*
 * Forwards selected status lines from queued messages as UDP datagrams on a background thread. One
 * shared instance starts a worker per Start and hands it a ThreadContext holding the target host
 * and port, the message queue and three events. AddMessage appends to the queue under QueueLock
 * and signals QueueAddedEvent. The worker swaps the queue for its own empty list, sends each
 * matching line and waits on MessageSent, which OnSent sets. Stop signals TerminateEvent and drops
 * its reference, and the worker then leaves its loop and disposes the context.
 */
using Melledor.StreamingServer.CommsMessages.VB20;
namespace Melledor.StreamingServer
{
    using System;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading;
    using System.Collections.Generic;
    using Melledor.StreamingServer.Properties;

    internal class GPSManager
    {
        static private GPSManager _instance = null;
        static private object _instanceLock = new object();

        /// <summary>
        /// The running worker's context, or null when stopped, guarded by _threadcontextLock. The
        /// worker keeps its own reference, so nulling this field does not free the context.
        /// </summary>
        private ThreadContext _threadcontext;
        private object _threadcontextLock = new object();

        private GPSManager()
        {
        }

        static public GPSManager Instance
        {
            get
            {
                // Created on first access; the lock makes concurrent first calls share one
                // instance.
                return (GPSManager)Globals.MyLockToReturnObject(_instanceLock, "_instanceLock", () =>
                {
                    if (GPSManager._instance == null)
                        GPSManager._instance = new GPSManager();
                    return GPSManager._instance;
                });

            }
        }

        public void Start()
        {
            Globals.MyLock(this._threadcontextLock, "_threadcontextLock", () =>
            {
                // A second Start while running does nothing. After Stop the field is null, so
                // Start launches a new thread and context even if the previous worker is still
                // finishing its batch.
                if (this._threadcontext == null)
                {
                    Thread t = new Thread(OnStart);
                    // A background thread does not keep the process alive.
                    t.IsBackground = true;
                    t.Start(this._threadcontext = new ThreadContext(Settings.Default.GPSForwardHost, Settings.Default.GPSForwardPort));
                }
            });
        }

        public void Stop()
        {
            Globals.MyLock(this._threadcontextLock, "_threadcontextLock", () =>
            {
                if (this._threadcontext != null)
                {
                    // Only signals; the worker disposes the context once it sees the event.
                    this._threadcontext.TerminateEvent.Set();
                    this._threadcontext = null;
                }
            });
        }

        public void AddMessage(Comms_GPSStatusVB20MsgV2 gpsMessage)
        {
            Globals.MyLock(this._threadcontextLock, "_threadcontextLock", () =>
            {
                // Messages added while no worker is running are dropped. QueueLock is taken nested
                // inside _threadcontextLock here.
                if (this._threadcontext != null)
                {
                    Globals.MyLock(this._threadcontext.QueueLock, "QueueLock", () =>
                    {
                        this._threadcontext.Queue.Add(gpsMessage);
                        // QueueAddedEvent is a manual-reset event, so it stays signalled until the
                        // worker resets it while swapping.
                        this._threadcontext.QueueAddedEvent.Set();
                    });
                }
            });
        }

        /// <summary>
        /// Worker loop for one ThreadContext; runs until TerminateEvent is set, then disposes that
        /// context.
        /// </summary>
        private void OnStart(object obj)
        {
            List<Comms_GPSStatusVB20MsgV2> tmpMessage;
            List<Comms_GPSStatusVB20MsgV2> messages;
            ThreadContext threadcontext = obj as ThreadContext;
            if (threadcontext == null)
                return;

            // The UdpClient is connected to one host and port, so every BeginSend without an
            // endpoint goes there. A resolve failure is traced and the context is released.
            UdpClient udp;
            try
            {
                udp = new UdpClient(threadcontext.Host, threadcontext.Port);
            }
            catch (Exception e)
            {
                Program.Trace(System.Diagnostics.TraceLevel.Warning, "Failed to create GPS forward socket: 0x{0:X}", e.HResult);
                // Clears the field only if it still points at this context, so a context from a
                // newer Start is left alone.
                Globals.MyLock(this._threadcontextLock, "_threadcontextLock", () =>
                {
                    if (this._threadcontext == threadcontext)
                        this._threadcontext = null;
                });
                threadcontext.Dispose();
                return;
            }
            // The using statement closes the client when the loop exits; ThreadContext.Dispose
            // then closes it again inside try/catch.
            using (UdpClient client = threadcontext.UdpClient = udp)
            {
                messages = new List<Comms_GPSStatusVB20MsgV2>();
                tmpMessage = null;

                // WaitAny returns the lowest signalled index, so TerminateEvent at index 0 wins
                // over pending work or a completed send.
                WaitHandle[] startWaitHandles = 
                {
                    threadcontext.TerminateEvent,   // index 0
                    threadcontext.QueueAddedEvent,  // index 1
                };
                WaitHandle[] sendMessageWaitHandles = 
                {
                    threadcontext.TerminateEvent,   // index 0
                    threadcontext.MessageSent,      // index 1
                };
                char[] splitOn = new char[] { '\r', '\n' };

                // A non-zero result means the queue was signalled.
                while (WaitHandle.WaitAny(startWaitHandles) != 0)
                {

                    // Swap messages and tmpMessage
                    Globals.MyLock(threadcontext.QueueLock, "QueueLock", () =>
                    {
                        // Double buffering: producers keep adding to the previously cleared list
                        // while this thread sends from the one it took. Resetting inside QueueLock
                        // means a message added after the swap sets the event again and is picked
                        // up on the next pass.
                        tmpMessage = threadcontext.Queue;
                        threadcontext.Queue = messages;
                        messages = tmpMessage;
                        threadcontext.QueueAddedEvent.Reset();
                    });

                    // Send Messages
                    foreach (Comms_GPSStatusVB20MsgV2 gpsMessage in messages)
                    {
                        threadcontext.MessageSent.Reset();
                        // A status can hold several lines; CR and LF both split, and the empty
                        // piece between a CR and an LF is dropped.
                        foreach (string status in gpsMessage.Status.Split(splitOn, StringSplitOptions.RemoveEmptyEntries))
                        {
                            try
                            {
                                // Only lines starting with "$GPRMC" or "$GPGGA" are forwarded; all
                                // others are skipped without a trace.
                                if (status.StartsWith("$GPRMC") || status.StartsWith("$GPGGA"))
                                {
                                    StringBuilder data = new StringBuilder();
                                    // The payload is the server id, a NUL, the stream name, a NUL
                                    // and the line, encoded as ASCII. For example, id 7, stream
                                    // cam1 and line $GPGGA,1 give the bytes of
                                    // "7\0cam1\0$GPGGA,1".
                                    data.Append(Settings.Default.GPSForwardServerId);
                                    data.Append('\0');
                                    data.Append(gpsMessage.StreamName);
                                    data.Append('\0');
                                    data.Append(status);
                                    byte[] b = Encoding.ASCII.GetBytes(data.ToString());
                                    threadcontext.UdpClient.BeginSend(b, b.Length, OnSent, threadcontext);

                                    // Wait until 'OnSent' gets called
                                    if (WaitHandle.WaitAny(sendMessageWaitHandles) == 0)
                                        break;
                                }
                            }
                            catch (Exception e)
                            {

                                // A failed send for one line is traced and the next line is still
                                // tried.
                                Program.Trace(System.Diagnostics.TraceLevel.Warning, "Failed to send GPS{0} to Talmevex: 0x{1:X}", status, e.HResult);
                            }
                        }
                    }
                    // Clearing leaves an empty list to be swapped back in as the queue.
                    messages.Clear();
                }
            }
            threadcontext.Dispose();
        }

        /// <summary>
        /// MessageSent is set in finally, so the worker's wait is released whether EndSend
        /// succeeded or threw; the failure is only traced.
        /// </summary>
        private void OnSent(IAsyncResult result)
        {
            ThreadContext context = null;
            try
            {
                context = result.AsyncState as ThreadContext;
                context.UdpClient.EndSend(result);
            }
            catch (Exception e)
            {
                Program.Trace(System.Diagnostics.TraceLevel.Warning, "Failed to send GPS to Talmevex: 0x{0:X}", e.HResult);
            }
            finally
            {
                try { context.MessageSent.Set(); }
                catch { }
            }
        }

        /// <summary>
        /// State shared by the public methods and one worker thread. Queue and its swap are guarded
        /// by QueueLock, and the three manual-reset events carry termination, new work and send
        /// completion.
        /// </summary>
        private class ThreadContext : IDisposable
        {
            private bool disposed = false;
            public ThreadContext(string host, int port)
            {
                this.Host = host;
                this.Port = port;

                this.TerminateEvent = new ManualResetEvent(false);
                this.MessageSent = new ManualResetEvent(false);
                this.QueueAddedEvent = new ManualResetEvent(false);

                this.QueueLock = new object();
                this.Queue = new List<Comms_GPSStatusVB20MsgV2>();
            }

            public string Host { get; private set; }
            public int Port { get; private set; }

            public ManualResetEvent TerminateEvent { get; private set; }
            public ManualResetEvent MessageSent { get; private set; }
            public ManualResetEvent QueueAddedEvent { get; private set; }

            public List<Comms_GPSStatusVB20MsgV2> Queue { get; set; }
            public object QueueLock { get; set; }

            public UdpClient UdpClient { get; set; }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            protected virtual void Dispose(bool disposing)
            {
                // disposed turns repeat calls into no-ops; a call with disposing false releases
                // nothing.
                if (disposing && !disposed)
                {
                    if (TerminateEvent != null)
                    {
                        TerminateEvent.Close();
                        TerminateEvent = null;
                    }
                    if (QueueAddedEvent != null)
                    {
                        QueueAddedEvent.Close();
                        QueueAddedEvent = null;
                    }
                    if (MessageSent != null)
                    {
                        MessageSent.Close();
                        MessageSent = null;
                    }
                    if (UdpClient != null)
                    {
                        // On the worker path the using block has already closed this client; the
                        // try/catch keeps a second close from throwing out of Dispose.
                        try { UdpClient.Close(); }
                        catch { }
                        finally { UdpClient = null; }
                    }

                    disposed = true;
                }
            }
        }
    }
}
