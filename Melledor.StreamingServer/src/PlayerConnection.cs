/*
 * PlayerConnection serves one remote player over a framed socket from two background threads. The
 * read thread decodes each incoming message and dispatches it: authentication, stream listing,
 * stream requests, streaming on/off, and forwarding of pass-through messages to the stream side.
 * The run thread wakes on _runEvent or once a second. It applies any pending stream change, then
 * asks the attached V264LiveStream to serve this player. Stop is the single teardown path and is
 * called from either thread, from send failures and from the stream. It is guarded so its work
 * runs once.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using System.Threading;
using Melledor.Common;
using Melledor.StreamingServer.CommsMessages;
using Melledor.StreamingServer.CommsMessages.Client;
using Melledor.StreamingServer.Communication;
using Melledor.StreamingServer.Properties;
using Melledor.StreamingServer.V264;

namespace Melledor.StreamingServer
{
    /// <summary>
    /// One player socket (plain or SSL). Messages travel as [int32 big-endian length][message
    /// bytes]; a zero length is a keep-alive and a length over MaxMessageSizeMB closes the
    /// connection. A reader thread handles the player's messages, a run thread pulls the attached
    /// stream's data whenever TriggerAdditionalRunActions is called.
    /// </summary>
    internal class PlayerConnection
    {
        /// <summary>
        /// Carries the previous and new connection type for ConnectionTypeChanged.
        /// </summary>
        public class ConnectionTypeEventArgs : EventArgs
        {
            public ConnectionTypeEventArgs(ConnectionType oldValue, ConnectionType value)
            {
                OldValue = oldValue;
                Value = value;
            }

            public ConnectionType OldValue { get; private set; }
            public ConnectionType Value { get; private set; }
        }

        /// <summary>
        /// Each event starts with an empty handler, so the code raises them without a null check.
        /// </summary>
        public event EventHandler<ConnectionTypeEventArgs> ConnectionTypeChanged = delegate { };
        public event EventHandler SocketDisconnected = delegate { };
        /// <summary>
        /// Raised when the type, the player info, the user or the watched stream changes.
        /// </summary>
        public event PlayerConnectionEventHandler StatusChanged = delegate { };

        /// <summary>
        /// Set to null by the first Stop, which is how later Stop calls know the work is done.
        /// </summary>
        private Socket _socket;
        private X509Certificate2 _certificate;
        private FramedStream _stream;
        /// <summary>
        /// Guards the swap of _socket and _running in Stop.
        /// </summary>
        private object _stateLock = new object();
        /// <summary>
        /// Wakes the run thread. Being auto-reset, several Set calls before it runs collapse into
        /// one pass.
        /// </summary>
        private AutoResetEvent _runEvent = new AutoResetEvent(false);
        /// <summary>
        /// Loop condition for both threads; cleared by Stop.
        /// </summary>
        private volatile bool _running;
        /// <summary>
        /// True while the player wants data: set by STREAM_REQUEST (unless it asks to wait for
        /// START_STREAMING) and START_STREAMING, cleared by STOP_STREAMING.
        /// </summary>
        private volatile bool _streaming;
        /// <summary>
        /// A stream name handed from ChangeStream to the run thread, which clears it once taken.
        /// </summary>
        private volatile string _changeToStreamName;

        public PlayerConnection(Socket socket, X509Certificate2 certificate)
        {
            _socket = socket;
            _certificate = certificate;
            Id = Guid.NewGuid();
            ConnectionType = ConnectionType.None;
            // Captured now so logs and ToString still show the address after the socket is closed.
            RemoteEndPoint = socket.RemoteEndPoint == null ? string.Empty : socket.RemoteEndPoint.ToString();
        }

        #region Properties

        public Guid Id { get; private set; }
        /// <summary>
        /// First 8 hex digits of the Guid written without dashes, used as the short tag in every
        /// trace line.
        /// </summary>
        public string ShortId { get { return Id.ToString("N").Substring(0, 8); } }
        public ConnectionType ConnectionType { get; private set; }
        public string RemoteEndPoint { get; private set; }
        public bool IsSSL { get { return _certificate != null; } }
        public string PlayerInfo { get; private set; }
        public string Licence { get; private set; }
        public User User { get; private set; }
        public Stream Stream { get; private set; }
        public string StreamName { get; private set; }
        public bool RequestedDefaultChannel { get; private set; }

        #endregion

        #region Start / Stop

        /// <summary>
        /// FramedStream is built before _running is set. If building it throws, the threads are
        /// never started and the connection is torn down.
        /// </summary>
        public void Start()
        {
            try
            {
                _stream = new FramedStream(_socket, _certificate, this);
                _running = true;
            }
            catch (Exception e)
            {
                Program.Trace(TraceLevel.Warning, "P#(0x{0}) Start failed {1}: {2}", ShortId, RemoteEndPoint, e.Message);
                Stop();
                return;
            }

            Program.Trace(TraceLevel.Info, "P#(0x{0}) Connected {1}{2}", ShortId, RemoteEndPoint, IsSSL ? " (SSL)" : "");
            new Thread(ReadThread) { IsBackground = true, Name = "Player read " + ShortId }.Start();
            new Thread(RunThread) { IsBackground = true, Name = "Player run " + ShortId }.Start();
        }

        /// <summary>
        /// Detaches from the stream, closes the socket and raises SocketDisconnected, once.
        /// </summary>
        public void Stop()
        {
            // The socket is taken and nulled under the lock, so only one caller proceeds past the
            // null check.
            Socket socket = null;
            Globals.MyLock(_stateLock, "_stateLock", delegate
            {
                socket = _socket;
                _socket = null;
                _running = false;
            });
            if (socket == null)
                return;

            // Detaching first removes this player from the live stream before the socket goes
            // away.
            DetachFromStream();
            try
            {
                if (_stream != null)
                    _stream.Close();
                socket.Close();
            }
            catch
            {
            }
            // Wakes the run thread at once so it sees _running false and exits, instead of waiting
            // up to a second.
            _runEvent.Set();
            Program.Trace(TraceLevel.Info, "P#(0x{0}) Disconnected {1}", ShortId, RemoteEndPoint);
            // Raised outside the lock, after the socket is closed.
            SocketDisconnected(this, EventArgs.Empty);
        }

        #endregion

        #region Sending

        /// <summary>
        /// Sends one framed message. Throws when the connection is closed or the write fails, so
        /// callers can give up on a player that has gone.
        /// </summary>
        public void SendToClient(Comms_CommsMsg msg)
        {
            // The closed check comes before the null check, so a closed connection throws even for
            // a null message.
            if (!_running)
            {
                throw new ObjectDisposedException("PlayerConnection", "Player connection is closed");
            }
            if (msg == null)
                return;

            try
            {
                _stream.Write(msg);
                if (DailyTraceSwitch.Instance.Level >= DailyTraceSwitch.SWITCH_LEVEL.SWITCH_LEVEL_4_CLIENTINOUT && Settings.Default.PlayerLogs)
                {
                    Program.Trace("P#(0x{0}) S->P: {1}", ShortId, msg.ToString());
                }
            }
            catch (Exception)
            {
                // Stop runs on a pool thread rather than on the caller's thread. The exception
                // still reaches the caller.
                ThreadPool.QueueUserWorkItem(delegate { Stop(); });
                throw;
            }
        }

        /// <summary>
        /// SendToClient, false instead of an exception when the player has gone.
        /// </summary>
        public bool TrySend(Comms_CommsMsg msg)
        {
            try
            {
                SendToClient(msg);
                return true;
            }
            catch
            {
                return false;
            }
        }

        #endregion

        #region Reading

        private void ReadThread()
        {
            try
            {
                // Each pass reads one framed message. Read blocks until a message arrives or the
                // stream fails.
                while (_running)
                {
                    // When ClientCreate gives null, the message is skipped and the loop goes on.
                    Comms_CommsMsg msg = ServerMsg.ClientCreate(_stream.Read());
                    if (msg != null)
                    {
                        if (DailyTraceSwitch.Instance.Level >= DailyTraceSwitch.SWITCH_LEVEL.SWITCH_LEVEL_4_CLIENTINOUT && Settings.Default.PlayerLogs)
                        {
                            Program.Trace("P#(0x{0}) P->S: {1}", ShortId, msg.ToString());
                        }
                        ProcessMessage(msg);
                    }
                }
            }
            catch (Exception e)
            {
                // After a deliberate Stop the closed stream makes Read throw; that case is not
                // traced.
                if (_running)
                    Program.Trace(TraceLevel.Verbose, "P#(0x{0}) Read: {1}", ShortId, e.Message);
            }
            // Always tears down on exit; if Stop already ran this call returns at once.
            Stop();
        }

        private void ProcessMessage(Comms_CommsMsg msg)
        {
            switch ((ClientMsgType)msg.MsgType)
            {
                case ClientMsgType.CONNECTION_TYPE_MSG:
                    {
                        // Events fire only when the type actually changes, so a repeated message
                        // is silent.
                        ConnectionType oldValue = ConnectionType;
                        ConnectionType = ((Comms_ConnectionTypeMsg)msg).ConnectionType;
                        if (oldValue != ConnectionType)
                        {
                            ConnectionTypeChanged(this, new ConnectionTypeEventArgs(oldValue, ConnectionType));
                            StatusChanged(this);
                        }
                    }
                    break;
                case ClientMsgType.PLAYER_INFO_MSG:
                    PlayerInfo = ((Comms_PlayerInfoMsg)msg).Info;
                    StatusChanged(this);
                    break;
                case ClientMsgType.AUTHENTICATE_MSG:
                    Authenticate((Comms_AuthenticateMsg)msg);
                    break;
                case ClientMsgType.STREAMS_DESCRIBE_MSG:
                    DescribeStreams();
                    break;
                case ClientMsgType.STREAM_REQUEST_MSG:
                    RequestStream((Comms_StreamRequestMsg)msg);
                    break;
                case ClientMsgType.START_STREAMING_MSG:
                    // Sets the flag, then wakes the run thread so it serves data without waiting
                    // for the one-second timeout.
                    _streaming = true;
                    _runEvent.Set();
                    break;
                case ClientMsgType.STOP_STREAMING_MSG:
                    // The run thread keeps calling ServePlayerConnection, now with false.
                    _streaming = false;
                    break;
                case ClientMsgType.INTRA_REQUEST_MSG:
                    // Copied to a local because another thread can clear Stream between the check
                    // and the call.
                    Stream stream = Stream;
                    if (stream != null)
                        stream.RequestIntraFrame();
                    break;
                case ClientMsgType.SET_DYNAMIC_STREAM_MSG:
                    SetDynamicStream((Comms_SetDynamicStreamMsg)msg);
                    break;
                // These message types are not handled here; the connection manager passes them on
                // to the stream side.
                case ClientMsgType.VB20_MSG:
                case ClientMsgType.PASS_THROUGH_V2_MSG:
                case ClientMsgType.ALERT_SERVER_MSG:
                case ClientMsgType.STREAM_PASS_THROUGH_V2_MSG:
                case ClientMsgType.PTT_REQUEST_MSG:
                case ClientMsgType.PTT_DATA_MSG:
                    PlayerConnectionManager.Instance.SendMessageToStream(this, msg);
                    break;
                // Unknown message types are ignored.
                default:
                    break;
            }
        }

        #endregion

        #region Player messages

        private void Authenticate(Comms_AuthenticateMsg msg)
        {
            User user;
            // The date and nonce form is used only when both are present; otherwise the user and
            // password pair is checked on its own.
            if (!string.IsNullOrEmpty(msg.DateString) && !string.IsNullOrEmpty(msg.Nonce))
            {
                user = ConfigManager.Instance().AuthenticateUser(msg.User, msg.Pass, msg.DateString, msg.Nonce);
            }
            else
            {
                user = ConfigManager.Instance().AuthenticateUser(msg.User, msg.Pass);
            }

            // On failure User keeps whatever it held before, so an earlier successful login stays
            // in force.
            if (user == null)
            {
                Program.Trace(TraceLevel.Warning, "P#(0x{0}) Authentication failed for {1}", ShortId, msg.User);
                SendToClient(new Comms_ErrorMsg(ErrorMsgCodes.AuthFailed));
                return;
            }

            // A licence is optional; one that is supplied must be valid and not in use elsewhere.
            if (!string.IsNullOrEmpty(msg.Licence))
            {
                if (Program.ClientLicences == null || !Program.ClientLicences.IsValidLicence(msg.Licence))
                {
                    SendToClient(new Comms_ErrorMsg(ErrorMsgCodes.InvalidLicence));
                    return;
                }
                // A client licence serves one connection at a time; licences match as IsValidLicence
                // matches them, with all whitespace stripped.
                string licence = Regex.Replace(msg.Licence, @"\s", "");
                // Scans every other connection. A licence held by this same connection does not
                // count as taken.
                if (PlayerConnectionManager.Instance.GetPlayerConnections().Exists(pc => pc != this && pc.Licence == licence))
                {
                    SendToClient(new Comms_ErrorMsg(ErrorMsgCodes.NoFreeLicences));
                    return;
                }
                Licence = licence;
            }

            // User is set only after the licence checks, so a refused licence leaves the
            // connection unauthenticated.
            User = user;
            SendToClient(new Comms_PermissionsMsg(user.AllowPTZ, user.AllowInput, user.AllowProfile, user.AllowFileAccess,
                user.AllowEventAccess, user.AllowFileDelete, user.AllowEventDelete, user.AllowAlarmOutput, user.AllowAudioOutput,
                user.AllowUserConfiguration, user.AllowAdmin, user.AllowRecordControl, user.AllowLocalRecord, user.AllowLocalSnapshot,
                user.AllowEncryptionServices, user.AllowRemoteServices));
            // Any of these sends throws if the player has gone. The exception ends the read
            // thread, which then stops the connection.
            ConfigManager.Instance().UpdateUserConnectionTime(user.Guid, DateTime.Now);
            if (Program.LocalSettings.SendClientConfiguration)
            {
                SendToClient(new Comms_ConfigUpdateMsg(user.MobileApplictionConfigXml));
            }
            PlayerConnectionManager.Instance.SendStoredLiveEventsToPlayer(this);
            Program.Trace(TraceLevel.Info, "P#(0x{0}) Authenticated as {1}", ShortId, user.Name);
            StatusChanged(this);
        }

        private void DescribeStreams()
        {
            User user = User;
            if (user == null)
            {
                SendToClient(new Comms_ErrorMsg(ErrorMsgCodes.AuthFailed));
                return;
            }
            // Lists only the streams this user may see. Both name fields carry stream.Name, and
            // the flag is true when the stream is connected.
            List<StreamStatus> streams = new List<StreamStatus>();
            foreach (Stream stream in ConfigManager.Instance().GetStreams())
            {
                if (user.AuthenicateForStream(stream))
                {
                    streams.Add(new StreamStatus(stream.Name, stream.Name, stream.StreamState == StreamState.Connected));
                }
            }
            SendToClient(new Comms_AvailableStreamsMsg(streams));
        }

        private void RequestStream(Comms_StreamRequestMsg msg)
        {
            User user = User;
            if (user == null)
            {
                SendToClient(new Comms_ErrorMsg(ErrorMsgCodes.AuthFailed));
                return;
            }
            // A missing source is treated as empty, which selects the default channel.
            string source = msg.Source ?? string.Empty;
            // The lookup is given the user, so an empty or default-channel source can resolve to
            // that user's dynamic stream.
            Stream stream = ConfigManager.Instance().GetStream(source, user);
            if (stream == null)
            {
                SendToClient(new Comms_ErrorMsg(ErrorMsgCodes.SourceDoesNotExist));
                return;
            }
            // The default channel gives the user's dynamic stream, which needs no authorisation
            // of its own.
            bool defaultChannel = (source.Length == 0 || string.Compare(source, Settings.Default.DefaultChannelName, true) == 0)
                && string.Compare(stream.Guid, user.DynamicStream, true) == 0;
            // Example: source "" and a stream whose Guid equals user.DynamicStream, ignoring case,
            // skip the check. Any other named stream needs AuthenicateForStream.
            if (!defaultChannel && !user.AuthenicateForStream(stream))
            {
                SendToClient(new Comms_ErrorMsg(ErrorMsgCodes.SourceConnectRefused));
                return;
            }

            // Remembered so ChangeStream with defaultChannelOnly moves this player when the user's
            // dynamic stream changes.
            RequestedDefaultChannel = defaultChannel;
            // Set before attaching so the run thread's first pass already sees the right value.
            _streaming = !msg.RequireStartStreaming;
            AttachToStream(stream);
        }

        private void SetDynamicStream(Comms_SetDynamicStreamMsg msg)
        {
            // Setting a user's dynamic stream is user configuration.
            if (User == null || !User.AllowUserConfiguration)
            {
                SendToClient(new Comms_ErrorMsg(ErrorMsgCodes.AuthFailed));
                return;
            }
            ConfigManager configManager = ConfigManager.Instance();
            // An empty stream name removes the dynamic stream. UserIdIsName chooses whether UserId
            // is looked up as a name or an id.
            if (string.IsNullOrEmpty(msg.StreamName))
            {
                if (msg.UserIdIsName)
                    configManager.RemoveDynamicStreamFromUserName(msg.UserId);
                else
                    configManager.RemoveDynamicStreamFromUserId(msg.UserId);
            }
            else
            {
                // No reply is sent on success.
                if (msg.UserIdIsName)
                    configManager.SetUserNameDynamicStreamName(msg.UserId, msg.StreamName);
                else
                    configManager.SetUserIdDynamicStreamName(msg.UserId, msg.StreamName);
            }
        }

        #endregion

        #region Stream attachment

        private void AttachToStream(Stream stream)
        {
            // Detaching first keeps the player on at most one live stream.
            DetachFromStream();
            V264LiveStream liveStream = stream as V264LiveStream;
            Stream = stream;
            StreamName = stream.Name;
            // When the live stream refuses the player, Stream still points at it and the player is
            // told it is waiting for the source.
            if (liveStream != null && !liveStream.AttachPlayerConnection(this))
            {
                TrySend(new Comms_WaitingForSourceMsg());
            }
            Program.Trace(TraceLevel.Info, "P#(0x{0}) Watching {1}", ShortId, stream.Name);
            StatusChanged(this);
            // Wakes the run thread so serving starts at once.
            _runEvent.Set();
        }

        private void DetachFromStream()
        {
            // Stream is cleared before the live stream is told, so the run thread stops serving
            // it.
            V264LiveStream liveStream = Stream as V264LiveStream;
            Stream = null;
            if (liveStream != null)
            {
                liveStream.DetachPlayerConnection(this);
            }
        }

        /// <summary>
        /// Moves this player to the named stream (on its run thread, as the caller holds the
        /// connection manager's lock). With defaultChannelOnly only a player that asked for the
        /// default channel moves (the user's dynamic stream changed).
        /// </summary>
        public void ChangeStream(string streamName, bool defaultChannelOnly)
        {
            if (defaultChannelOnly && !RequestedDefaultChannel)
                return;
            // Only the latest name is kept if this is called again before the run thread picks it
            // up.
            _changeToStreamName = streamName;
            _runEvent.Set();
        }

        /// <summary>
        /// The stream has dropped this player (encoder gone or the player fell out of the
        /// buffer): detach and close the connection.
        /// </summary>
        public void ForceDetachFromStream(V264LiveStream stream)
        {
            // Dropped from the stream being watched: the whole connection closes. Dropped from any
            // other stream: only that stale attachment is removed.
            if (Stream == stream)
            {
                Stop();
            }
            else
            {
                stream.DetachPlayerConnection(this);
            }
        }

        /// <summary>
        /// Wakes the run thread so it pulls what the stream has buffered since.
        /// </summary>
        public void TriggerAdditionalRunActions()
        {
            _runEvent.Set();
        }

        private void RunThread()
        {
            while (_running)
            {
                // Returns on a Set or after 1000 ms, so the attached stream is served at least
                // once a second.
                _runEvent.WaitOne(1000);
                // The volatile field is read once, so a name set after this read is handled on the
                // next pass.
                string changeToStreamName = _changeToStreamName;
                if (changeToStreamName != null)
                {
                    _changeToStreamName = null;
                    Stream stream = ConfigManager.Instance().GetStreamFromName(changeToStreamName);
                    // A name that resolves to no stream, or to the current one, leaves the
                    // attachment as it is.
                    if (stream != null && stream != Stream)
                    {
                        AttachToStream(stream);
                    }
                }
                V264LiveStream liveStream = Stream as V264LiveStream;
                // _running is checked again, because Stop may have run during the wait or the
                // attach.
                if (_running && liveStream != null)
                {
                    // Streams that are not V264LiveStream are attached but never served here.
                    liveStream.ServePlayerConnection(this, _streaming);
                }
            }
        }

        #endregion

        public override string ToString()
        {
            // The user name is empty until authentication succeeds.
            return string.Format("0x{0} {1} {2} {3} {4} {5}", ShortId, RemoteEndPoint, ConnectionType, PlayerInfo, User == null ? "" : User.Name, StreamName);
        }
    }
}
