/*
 * Runs one encoder's TCP connection on its own background thread. Start launches Run, which reads
 * framed messages until the socket fails, the receive timeout expires, or Process returns false;
 * Run then always raises Disconnected. Messages are discarded until a STREAM_ID message arrives,
 * and Attach then binds the connection to its configured live stream and starts the report timer.
 * After that, UDP negotiation is handled here and every other message goes through Dispatch to
 * MessageReceived, the same path UdpMessageReceived uses. Dispatch and the timer callback share
 * _dataSinceLastReport and _lastHeartbeatTimestamp to decide when a status report is due and what
 * it carries.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Melledor.StreamingServer.CommsMessages;
using Melledor.StreamingServer.Communication;
using Melledor.StreamingServer.CommsMessages.Encoder;
using Melledor.StreamingServer.CommsMessages.Encoder.UDP;
using Melledor.StreamingServer.Properties;
using Melledor.StreamingServer.Udp;

namespace Melledor.StreamingServer.V264
{
    /// <summary>
    /// One encoder's socket (plain or SSL). Reads framed messages ([int32 big-endian length]
    /// [message], length 0 = keep-alive), hands the encoder to the stream its STREAM_ID names and
    /// then passes its messages to that stream; sends the stream's messages and periodic status
    /// reports back. An encoder silent for EncoderTimeoutSeconds is dropped.
    /// </summary>
    internal class V264EncoderConnection
    {
        /// <summary>
        /// Shared by all connections and incremented atomically, so each connection gets a distinct
        /// ShortId in hex padded to four digits: the first is "0001", the 26th "001A".
        /// </summary>
        private static int _lastShortId;

        private readonly Socket _socket;
        private readonly X509Certificate2 _certificate;
        private FramedStream _stream;
        /// <summary>
        /// Volatile because Stop and SendMessage run on other threads than the Run loop that reads
        /// it.
        /// </summary>
        private volatile bool _running;
        private Timer _reportTimer;
        private V264LiveStream _liveStream;
        private uint _lastHeartbeatTimestamp;
        /// <summary>
        /// Set on the receiving thread by Dispatch and cleared by the timer callback, so it is
        /// volatile.
        /// </summary>
        private volatile bool _dataSinceLastReport;
        /// <summary>
        /// Compared with unchecked subtraction in SendStatusReport, so the Environment.TickCount
        /// wrap-around does not break the interval.
        /// </summary>
        private int _lastReportTickCount = Environment.TickCount;

        public event EventHandler Disconnected;
        public event EventHandler<Comms_CommsMsg> MessageReceived;

        public V264EncoderConnection(Socket socket, X509Certificate2 certificate)
        {
            _socket = socket;
            _certificate = certificate;
            IPEndPoint = socket.RemoteEndPoint as IPEndPoint;
            ShortId = Interlocked.Increment(ref _lastShortId).ToString("X4");
            StreamName = string.Empty;
        }

        public string ShortId { get; private set; }
        public IPEndPoint IPEndPoint { get; private set; }
        public string StreamId { get; private set; }
        public string StreamName { get; private set; }
        public UdpSession UdpSession { get; set; }
        public bool IsSSLStream { get { return _certificate != null; } }
        /// <summary>
        /// Set only when Run ends because no data arrived within the receive timeout.
        /// </summary>
        public bool RecieveTimeOut { get; private set; }

        /// <summary>
        /// The stream whose packet timestamps the status reports carry.
        /// </summary>
        public byte? HeartbeatStreamId { private get; set; }

        public bool IsRunning()
        {
            return _running;
        }

        public void Start()
        {
            // Set before the thread starts, so the loop in Run does not exit at once.
            _running = true;
            new Thread(Run) { IsBackground = true, Name = "Encoder " + ShortId }.Start();
        }

        /// <summary>
        /// Closing the socket makes a blocked read in Run throw. Because _running is already false,
        /// that exception is not logged, and the finally block still raises Disconnected.
        /// </summary>
        public void Stop()
        {
            _running = false;
            try
            {
                _socket.Close();
            }
            catch { }
        }

        public void SendMessage(Comms_CommsMsg msg)
        {
            // Messages sent before Run has created _stream, or after the connection has stopped,
            // are dropped silently.
            if (msg == null || !_running || _stream == null)
            {
                return;
            }
            try
            {
                _stream.Write(msg);
            }
            catch (Exception e)
            {
                Program.Trace(TraceLevel.Warning, "E#(0x{0} {1}) Send failed: {2}", ShortId, StreamName, e.Message);
                // A failed write closes the socket, which also ends the read loop in Run.
                Stop();
            }
        }

        /// <summary>
        /// A message the UDP session rebuilt from this encoder's datagrams.
        /// </summary>
        public void UdpMessageReceived(Comms_CommsMsg msg)
        {
            Dispatch(msg);
        }

        private void Run()
        {
            try
            {
                // The setting is in seconds and ReceiveTimeout in milliseconds, so 30 becomes
                // 30000. A read that waits longer fails and is caught by the timeout handler
                // below.
                _socket.ReceiveTimeout = Settings.Default.EncoderTimeoutSeconds * 1000;
                _stream = new FramedStream(_socket, _certificate, this);
                while (_running)
                {
                    // A null result from EncoderCreate is skipped and reading continues.
                    Comms_CommsMsg msg = ServerMsg.EncoderCreate(_stream.Read());
                    if (msg != null && !Process(msg))
                    {
                        // A refusal from Attach leaves the loop, and the finally block then closes
                        // the socket.
                        break;
                    }
                }
            }
            catch (IOException e) when ((e.InnerException as SocketException)?.SocketErrorCode == SocketError.TimedOut || (e.InnerException as SocketException)?.SocketErrorCode == SocketError.WouldBlock)
            {
                RecieveTimeOut = true;
                Program.Trace(TraceLevel.Warning, "E#(0x{0} {1}) No data for {2} seconds, dropping {3}", ShortId, StreamName, Settings.Default.EncoderTimeoutSeconds, IPEndPoint);
            }
            catch (Exception e)
            {
                // Only unexpected failures are logged; a close caused by Stop has already cleared
                // _running.
                if (_running)
                {
                    Program.Trace(TraceLevel.Info, "E#(0x{0} {1}) Connection closed: {2}", ShortId, StreamName, e.Message);
                }
            }
            finally
            {
                // The order matters: SendMessage starts refusing, the timer stops sending reports,
                // the socket closes, and only then are listeners told of the disconnect.
                _running = false;
                _reportTimer?.Dispose();
                try
                {
                    _socket.Close();
                }
                catch { }
                Disconnected?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Returns false when the connection must close.
        /// </summary>
        private bool Process(Comms_CommsMsg msg)
        {
            EncoderMsgType type = (EncoderMsgType)msg.MsgType;
            // Until Attach succeeds, _liveStream stays null and only STREAM_ID is acted on.
            if (_liveStream == null)
            {
                if (type == EncoderMsgType.STREAM_ID_MSG)
                {
                    return Attach(((Comms_StreamIdMsg)msg).StreamId);
                }
                // Nothing is passed on before the encoder has named its stream.
                return true;
            }

            // UDP is offered only when it is enabled and no session exists yet. The reply carries
            // this socket's local TCP port, the session id and its key. These messages never reach
            // the stream.
            if (type == EncoderMsgType.UDP_PROTOCOL_MSG)
            {
                if (msg is Comms_UdpSupportedMsg && Settings.Default.EncoderUdpEnable && UdpSession == null)
                {
                    UdpSession session = UdpSessionManager.Add(this);
                    if (session != null)
                    {
                        SendMessage(new Comms_UdpSupportedMsg((ushort)((IPEndPoint)_socket.LocalEndPoint).Port, session.Id, session.EncryptionKey));
                    }
                }
                return true;
            }

            Comms_VideoStreamInfoMsg videoInfo = msg as Comms_VideoStreamInfoMsg;
            UdpSession udpSession = UdpSession;
            // While a UDP session exists, each stream-info message tells the session which stream
            // id carries audio, SI video or ordinary video. The video format is 1 for H.265 and 0
            // otherwise.
            if (udpSession != null && msg is Comms_StreamInfoMsg)
            {
                if (videoInfo == null)
                {
                    udpSession.AudioChannelId = ((Comms_StreamInfoMsg)msg).StreamId;
                }
                else if (videoInfo.VideoType == V264VideoType.VideoTypeSI)
                {
                    udpSession.IntraChannelId = videoInfo.StreamId;
                }
                else
                {
                    udpSession.VideoChannelId = videoInfo.StreamId;
                    udpSession.VideoStreamFormat = (byte)(videoInfo.VideoType == V264VideoType.VideoTypePlayH265 ? 1 : 0);
                }
            }

            Dispatch(msg);
            return true;
        }

        /// <summary>
        /// Returns false, which closes the connection, when the guid is unknown, the stream is
        /// neither Running nor Connected, or the stream accepts SSL only and this socket is plain.
        /// StreamId is kept even when the encoder is refused.
        /// </summary>
        private bool Attach(string streamId)
        {
            StreamId = streamId;
            V264LiveStream stream = ConfigManager.Instance().GetStreamFromGuid(streamId) as V264LiveStream;
            if (stream == null)
            {
                Program.Trace(TraceLevel.Warning, "E#(0x{0}) Unknown encoder {1} from {2}", ShortId, streamId, IPEndPoint);
                ConfigManager.Instance().AddUnknownEncoder(streamId);
                return false;
            }
            StreamName = stream.Name;
            if (stream.StreamState != StreamState.Running && stream.StreamState != StreamState.Connected)
            {
                Program.Trace(TraceLevel.Warning, "E#(0x{0} {1}) Refused: stream is {2}", ShortId, StreamName, stream.StreamState);
                return false;
            }
            if (stream.SecureConnectionOnly && !IsSSLStream)
            {
                Program.Trace(TraceLevel.Warning, "E#(0x{0} {1}) Refused: stream accepts SSL connections only", ShortId, StreamName);
                return false;
            }

            // _liveStream is set before SetEncoder, so from the next message onward Process passes
            // everything on.
            _liveStream = stream;
            stream.SetEncoder(this);
            // Values below one are raised to one second, so a setting of 0 gives 1000 ms and 5
            // gives 5000 ms. The timer first fires after one period and then once every period.
            int period = Math.Max(1, Settings.Default.ReportFrequencyStreamingSeconds) * 1000;
            _reportTimer = new Timer(SendStatusReport, null, period, period);
            Program.Trace(TraceLevel.Info, "E#(0x{0} {1}) Connected {2}{3}", ShortId, StreamName, IPEndPoint, IsSSLStream ? " (SSL)" : "");
            return true;
        }

        private void Dispatch(Comms_CommsMsg msg)
        {
            Comms_PacketDataMsg packet = msg as Comms_PacketDataMsg;
            if (packet != null)
            {
                _dataSinceLastReport = true;
                if (packet.StreamId == HeartbeatStreamId)
                {
                    _lastHeartbeatTimestamp = packet.TimeStamp;
                }
            }
            // This runs on whichever thread delivered the message: the TCP reader or the UDP
            // session's caller.
            MessageReceived?.Invoke(this, msg);
        }

        /// <summary>
        /// Every ReportFrequencyStreamingSeconds while data flows, else every ReportFrequencySeconds.
        /// </summary>
        private void SendStatusReport(object state)
        {
            // The timer ticks every streaming period. With a 5 s streaming period and a 60 s idle
            // period and no data, the ticks at 5 s through 55 s find less than 60000 ms elapsed
            // and skip, and the tick at 60 s sends. The unchecked subtraction keeps the difference
            // right after TickCount wraps to negative.
            if (_dataSinceLastReport || unchecked(Environment.TickCount - _lastReportTickCount) >= Settings.Default.ReportFrequencySeconds * 1000)
            {
                _dataSinceLastReport = false;
                _lastReportTickCount = Environment.TickCount;
                SendMessage(new Comms_StatusReportMsg(_lastHeartbeatTimestamp));
            }
        }
    }
}
