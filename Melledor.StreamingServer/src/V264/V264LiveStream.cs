/*
 * Acts as the server side of one live V264 encoder stream. Each encoder message goes to
 * EncoderMessageReceived, which switches on its type. Stream info and SI init messages build up
 * the stream description until _Internal_IsReadyForData reports readiness, and then players may
 * attach. Packet and frame-id messages are added to the rolling buffer, which players read through
 * their queue positions. The Recording property and the stopped-sending handler decide whether the
 * encoder is asked to keep sending. Most shared state changes under _lockObject, and queue
 * positions change under their own lock, which is taken after _lockObject.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Melledor.Common;
using Melledor.StreamingServer.CommsMessages;
using Melledor.StreamingServer.CommsMessages.AlertServer;
using Melledor.StreamingServer.CommsMessages.Encoder;
using Melledor.StreamingServer.CommsMessages.PassThrough;
using Melledor.StreamingServer.CommsMessages.PTT;
using Melledor.StreamingServer.CommsMessages.VB20;
using Melledor.StreamingServer.AlertServer;
using Melledor.StreamingServer.Events;
using Melledor.StreamingServer.PTZ;
using Melledor.StreamingServer.Utility;
using Melledor.StreamingServer.V264.SocketTunnel;
namespace Melledor.StreamingServer.V264
{

    #region Delegates

    internal partial class V264LiveStream : Stream
    {
        #region Declarations
        /// <summary>
        /// Current encoder connection. It is read under _lockObject in IsEncoderRunning, and it is
        /// passed back into SetEncoder when a matching stream id arrives.
        /// </summary>
        protected V264EncoderConnection mEncoder;
        protected volatile EncoderResetState _encoderResetState;
        protected volatile PlayerConnectionResetState _playerConnectionResetState;
        protected object _lockObject = new object();

        private const int MAX_GENERATED_SOCKET_TUNNEL_HANDLE = 50000;
        private const int PROFILE_SWITCH_CHECK_PERIOD_IN_MILLI_SECONDS = 7000;
        private const int EVENT_TIME_CHECK_PERIOD_IN_MILLI_SECONDS = 500;

        /// <summary>
        /// Stream info messages in arrival order. Each new one clears mSiInits, so SI init messages
        /// must arrive after the last stream info before readiness is rechecked.
        /// </summary>
        protected List<Comms_StreamInfoMsg> mStreamInfoMsgs = new List<Comms_StreamInfoMsg>();
        protected List<Comms_SIInitMsg> mSiInits = new List<Comms_SIInitMsg>();
        /// <summary>
        /// Maps an encoder stream id to its kind. Entries are added with Dictionary.Add, so a
        /// second info message for the same stream id throws ArgumentException from inside the
        /// lock.
        /// </summary>
        protected Dictionary<byte, StreamTypes> mStreamTypes = new Dictionary<byte, StreamTypes>();
        /// <summary>
        /// Read position of each attached player in mDataQueue. A non-empty map keeps the encoder
        /// sending after a stopped-sending message.
        /// </summary>
        protected Dictionary<PlayerConnection, RollingDataBuffer.QueuePosition> mClientQueuePositions = new Dictionary<PlayerConnection, RollingDataBuffer.QueuePosition>();
        protected object _mClientQueuePositionsLock = new object();
        /// <summary>
        /// Shared buffer of incoming packets, sized by the constructor's incomingBufferLen. For SI
        /// video it is switched to require entry points.
        /// </summary>
        protected RollingDataBuffer mDataQueue;
        protected SIBehaviour mSiBehaviour = SIBehaviour.DontCheckBufferWhenOnDemand;
        /// <summary>
        /// Set from _Internal_IsReadyForData each time stream info or an SI init arrives. It is
        /// volatile because packet handling reads it without taking the lock.
        /// </summary>
        protected volatile bool mReadyForPlayers;
        private PTZTranslator _ptzTranslator;
        private object _ptzTranslatorLock = new object();

        /// <summary>
        /// Frame interval in milliseconds, taken from the SI video stream info. It stays -1 until
        /// such a stream is announced.
        /// </summary>
        private int mSiInterval = -1;
        /// <summary>
        /// Id of the non-SI video stream, set from its stream info. It stays -1 until one arrives.
        /// </summary>
        private int mPlayStreamId = -1;
        private int _socketTunnelMessageVersionFromEncoder = 1;
        /// <summary>
        /// Encoder kind. When it is VB20, packet messages go through the extra settings-driven
        /// checks in EncoderMessageReceived.
        /// </summary>
        private volatile CommsMessages.PassThrough.EncoderType mEncoderType = CommsMessages.PassThrough.EncoderType.Unknown;


        // Passthrough messages
        private Comms_CapabilitiesResPtMsgV1 _lastCapabilitiesResponseMsg;
        private Comms_ProfileOptionsPtMsgV1 _lastProfileOptionsMsg;
        private Comms_DataSaverPtMsgV1 _lastDataSaverPtMsg;
        private Comms_CycleInputOptionsPtMsgV1 _lastCycleInputOptionsMsg;
        private Comms_StreamTextPtMsgV1 _lastStreamTextPtMsg;
        private Comms_EncryptionStatusOrSetMsgV2 _lastEncryptionStatusOrSetMsgV2;
        private Comms_SocketTunnelServicesPtMsgV1 _lastSocketTunnelServicesMsgV1;
        private Comms_SocketTunnelServicesPtMsgV2 _lastSocketTunnelServicesMsgV2;


        // Signal strength - passthrough
        private bool _signalStrengthRequestSent;
        private Comms_SignalStrengthResPtMsgV2 _lastSignalStrengthResponseMsg;

        // VB20 messages
        private Comms_CommsMsg _lastAlarmInputStatusVB20MsgV2;
        private Comms_CommsMsg _lastAlarmOutputStatusMsgV2;
        private Comms_AlarmEventStatusVB20MsgV2 _lastAlarmEventStatusMsg;
        private Comms_AudioRecordingStatusVB20MsgV2 _lastAudioRecordingStatusMsg;
        private Comms_JpgRecordingStatusVB20MsgV2 _lastJpgRecordingStatusMsg;
        private Comms_VideoRecordingStatusVB20MsgV2 _lastVideoRecordingStatusMsg;
        private Comms_CardStatusVB20MsgV2 _lastCardStatusMsg;
        private Comms_AudioOutputStatusVB20MsgV2 _lastAudioOutputStatusMsg;
        private Comms_GPSStatusVB20MsgV2 _lastGPSStatusMsg;
        private Comms_NetworkStatusVB20MsgV2 _lastNetworkStatusMsg;
        private Comms_SoftwareVersionVB20MsgV2 _lastSoftwareVersionMsg;
        private Comms_IPAddressVB20MsgV2 _lastIPAddressMsg;
        private Comms_ChannelStatusVB20MsgV2 _lastChannelStatusMsg;

        private Comms_PlaybackFileVB20MsgV2 _lastPlaybackFileMsg;

        private Comms_CCUIDPtMsgV1 _lastCCUIDPtMsgV1;

        // PTT
        private PttSessionManager mPttSessionManager;

        // Recording
        private bool _isRecording;
        private Recorder _recorder;

        #region Image Request
        private List<PlayerConnection> _imageRequests = new List<PlayerConnection>();  // Intra Requests
        /// <summary>
        /// Tick counts start at construction time, so any period measured from them counts from
        /// when the stream object was created.
        /// </summary>
        private int _imageRequestTickCount = Environment.TickCount;
        private int _signalStrengthRequestTickCount = Environment.TickCount;

        #endregion Image Request

        #region AlarmStatus
        /// <summary>
        /// Latest alarm input status per int key. SortedList keeps the entries ordered by that key.
        /// </summary>
        private SortedList<int, Comms_AlarmInputStatusVB20MsgV4> _lastAlarmInputStatusMsgList = new SortedList<int, Comms_AlarmInputStatusVB20MsgV4>();
        private SortedList<int, Comms_AlarmOutputStatusVB20MsgV4> _lastAlarmOutputStatusMsgList = new SortedList<int, Comms_AlarmOutputStatusVB20MsgV4>();
        private Dictionary<byte, List<PlayerConnection>> _inputSnapshotRequests = new Dictionary<byte, List<PlayerConnection>>();
        #endregion AlarmStatus


        #region Events Request
        // Alarm Event Logs
        private Dictionary<DataFileType, ClientVB20Requests> _dataFileCountRequests = new Dictionary<DataFileType, ClientVB20Requests>();
        private Dictionary<DataFileType, ClientVB20Requests> _dataFileListingRequests = new Dictionary<DataFileType, ClientVB20Requests>();
        private Dictionary<ushort, FullFileListingRequests> _dataFileFullListingRequests = new Dictionary<ushort, FullFileListingRequests>();
        private Dictionary<ConfigFileType, ClientVB20Requests> _getConfigFileRequests = new Dictionary<ConfigFileType, ClientVB20Requests>();
        private Dictionary<ushort, ClientVB20Request> _dataFileRequests = new Dictionary<ushort, ClientVB20Request>();
        private Dictionary<ushort, ClientVB20Request> _freezeBufferRequests = new Dictionary<ushort, ClientVB20Request>();
        private Dictionary<ushort, ClientVB20Request> _rawImageRequests = new Dictionary<ushort, ClientVB20Request>();
        private Dictionary<int, ClientVB20Request> _alarmEventLogRequests = new Dictionary<int, ClientVB20Request>();
        private Dictionary<int, ClientVB20Request> _eventsLogRequests = new Dictionary<int, ClientVB20Request>();

        /// <summary>
        /// Next data-file request id. It starts at 1.
        /// </summary>
        private ushort _datafileRequestID = 1;

        #endregion Events Request

        #region socketTunnel

        // A collection of all the socket tunnel references we have for this encoder.
        private Dictionary<int, SocketTunnelStreamReference> _socketTunnelReferencs = new Dictionary<int, SocketTunnelStreamReference>();
        private object _socketTunnelReferenceLock = new object();

        // The current "generated" target handle.
        private volatile int _socketTunnelGeneratedTargetHandleId = 1;

        /// <summary>
        /// Fires every 60,000 ms. Its Elapsed handler is attached in the constructor.
        /// </summary>
        private System.Timers.Timer _encoderSocketTunnelCheckTimer = new System.Timers.Timer(1000 * 60);

        #endregion

        #region CONFIG
        private string _encoderIpAddress = "";
        #endregion

        #region Event triggers
        private object _connectDisconnectEventLock = new object();
        /// <summary>
        /// DateTime.MinValue means no disconnect event time has been set yet.
        /// </summary>
        private DateTime _disconnectEventSetTime = DateTime.MinValue;

        private Comms_TriggeredEventVB20MsgV1 _disconnectEvent;

        /// <summary>
        /// While true, the next packet on a stream other than 1 whose byte at offset 4 is 0x27
        /// causes an empty packet on stream 1 to be added first. A packet arriving on stream 1
        /// itself clears the flag without adding anything.
        /// </summary>
        private bool _vb20BlankIntraStreamOneHack;

        /// <summary>
        /// Together with the next field, this tracks the last VB20 packet timestamp for the gap
        /// check. It is cleared on a stopped-sending message, so the first packet after a restart
        /// is never compared with an older one.
        /// </summary>
        private bool _receivedPacketDataMessage;
        private uint _lastReceivedPacketDataMessageTimestamp;
        #endregion Event triggers

        #region Encoder
        private byte mLicenceTypeFromEncoder;
        private StreamState _previousStreamState;
        private bool mSentStartSendingMsg;
        private PacketDataMsgFormat mPacketDataMsgFormat;

        private string _encoderMachinePlatform = "";
        private string _encoderMachineID = "";
        private string _lastencoderMachineIDFromConfig = "";
        private readonly Version LINUX_ENCODER_WITH_LUI = new Version(1, 5, 1, 3);
        private Version _encoderVersion = new Version();

        /// <summary>
        /// Per-stream wall-clock and timestamp pairs, used only by the packet timing trace. They
        /// are cleared on each SI init message.
        /// </summary>
        private Dictionary<byte, Times> _lastTimes = new Dictionary<byte, Times>();
        #endregion

        #endregion

        #region Constructors

        /// <summary>
        /// Passes the configuration to the base Stream and sets up the buffer, the SI behaviour,
        /// the PTT manager and the tunnel timer handler. Recording, readiness and the encoder
        /// binding all begin from the field defaults.
        /// </summary>
        public V264LiveStream(
            string guid,
            string name,
            bool secureConnectionOnly,
            string notificationEmails,
            bool notifyEncoderConnections,
            bool notifyEncoderAlarms,
            bool enableOutputs,
            int gps2TcpPort,
            string vproxyAddress,
            int vproxyPort,
            EncoderLicenceType encoderLicenceType,
            int incomingBufferLen,
            int siBehaviour,
            bool isPoolLicence,
            bool isRecording,
            EncoderEvents encoderEvents,
            string mobileApplictionConfigXml,
            bool luiLicenced,
            bool luiLicencedRevoked)
            : base(
                guid,
                name,
                secureConnectionOnly,
                notificationEmails,
                notifyEncoderConnections,
                notifyEncoderAlarms,
                enableOutputs,
                gps2TcpPort,
                vproxyAddress,
                vproxyPort,
                encoderLicenceType,
                isPoolLicence,
                isRecording,
                encoderEvents,
                mobileApplictionConfigXml,
                luiLicenced,
                luiLicencedRevoked)
        {
            mDataQueue = new RollingDataBuffer(incomingBufferLen);
            // The int is cast straight to the enum, so values outside SIBehaviour's defined
            // members are kept as they are.
            mSiBehaviour = (SIBehaviour)siBehaviour;
            // Shown until encryption details are reported.
            EncryptionString = "None";
            mPttSessionManager = new PttSessionManager(this);
            _encoderSocketTunnelCheckTimer.Elapsed += _encoderSocketTunnelCheckTimer_Elapsed;
        }

        #endregion

        #region Validation

        /// <summary>
        /// Checks the licence byte reported by the encoder against the configured
        /// EncoderLicenceType. An Unknown configuration accepts any byte. Bytes 0x01 to 0x03 each
        /// need one matching type, and 0x04 accepts VB1X or VB1XBodycam. Any other byte is
        /// rejected. For example, a reported 0x04 with a VB1XBodycam configuration returns true,
        /// and 0x05 always returns false unless the configuration is Unknown.
        /// </summary>
        private bool CheckLicence(byte encoderLicenceType)
        {
            if (this.EncoderLicenceType == Melledor.StreamingServer.EncoderLicenceType.Unknown) return true;

            bool allowed = false;
            switch (encoderLicenceType)
            {
                case 0x01:
                    allowed = (this.EncoderLicenceType == Melledor.StreamingServer.EncoderLicenceType.VB1X);
                    break;
                case 0x02:
                    allowed = (this.EncoderLicenceType == Melledor.StreamingServer.EncoderLicenceType.VB2X);
                    break;
                case 0x03:
                    allowed = (this.EncoderLicenceType == Melledor.StreamingServer.EncoderLicenceType.VB3X);
                    break;
                case 0x04:
                    allowed = (this.EncoderLicenceType == Melledor.StreamingServer.EncoderLicenceType.VB1X || this.EncoderLicenceType == Melledor.StreamingServer.EncoderLicenceType.VB1XBodycam);
                    break;
            }

            return allowed;

        }

        #endregion Validation

        /// <summary>
        /// True only when an encoder is bound and reports itself running. The check runs under
        /// _lockObject, so it cannot interleave with code that replaces mEncoder under the same
        /// lock.
        /// </summary>
        internal bool IsEncoderRunning()
        {
            return Globals.MyLockToReturn(_lockObject, "_lockObject", () =>
            {
                if (mEncoder != null && mEncoder.IsRunning())
                {
                    return true;
                }
                else
                {
                    return false;
                }
            });
        }

        /// <summary>
        /// Stops the base stream, then resets this stream, then stops the GPS-to-TCP manager if one
        /// exists. Nulling the manager lets a second Stop call skip it.
        /// </summary>
        public override void Stop()
        {
            base.Stop();
            Reset();
            if (_gps2tcpManager != null)
            {
                _gps2tcpManager.Stop();
                _gps2tcpManager = null;
            }
        }

        /// <summary>
        /// The getter returns this class's _isRecording, which can differ from the value the base
        /// received. The setter forces the value to false when the server licence lacks server
        /// recording.
        /// </summary>
        public override bool Recording
        {
            get
            {
                return _isRecording;
            }
            set
            {
                // The base receives the value as requested, before the licence check below can
                // change it.
                base.Recording = value;
                Globals.MyLock(_lockObject, "_lockObject", () =>
                {
                    if (!Program.ServerLicence.ServerRecording)
                    {
                        if (value)
                            Program.Trace(TraceLevel.Warning, "E#({0}) Recording stays off: the server licence does not allow server recording", Name);
                        value = false;
                    }

                    if (value)
                    {
                        // Turning recording on only does work when recording was off. A recorder
                        // is created only once the stream is ready for players, and
                        // StartSendingCheck runs in either case.
                        if (!_isRecording)
                        {
                            if (mReadyForPlayers)
                            {
                                CreateRecorder();
                            }
                            StartSendingCheck();
                        }
                    }
                    else
                    {
                        // The encoder is told to stop only if recording was on and no player holds
                        // a queue position. The recorder is destroyed even when recording was
                        // already off.
                        if (_isRecording && !IsAnyPlayerConnectedWithQueuePosition())
                        {
                            StopSendingCheck();
                        }
                        DestroyRecorder();
                    }
                    _isRecording = value;
                });
            }
        }

        #region Encoder Encryption

        public event delEncryptionStatusChanged EncryptionStatusChanged;

        public string EncryptionString { get; private set; }

        /// <summary>
        /// False while no encoder connection is bound.
        /// </summary>
        public bool EncoderIsSSL
        {
            get
            {
                return mEncoder == null ? false : mEncoder.IsSSLStream;
            }
        }

        #endregion

        #region Encoder Connection
        /// <summary>
        /// Central entry for encoder messages. An optional trace runs first, then the type switch
        /// dispatches the message, and finally players are nudged to run any pending work. A break
        /// inside a case still reaches that final call. A thrown exception skips it.
        /// </summary>
        public void EncoderMessageReceived(object sender, Comms_CommsMsg msg)
        {
            // Trace
            if (DailyTraceSwitch.Instance.Level >= DailyTraceCategories.trcingRtp && Properties.Settings.Default.LogEncoderTraffic)
            {
                int _now = Environment.TickCount;

                if (msg is Comms_SIInitMsg)
                {
                    _lastTimes.Clear();
                }

                if (msg is Comms_PacketDataMsg)
                {
                    Comms_PacketDataMsg pdm = (Comms_PacketDataMsg)msg;

                    Times lastTime;
                    if (!_lastTimes.TryGetValue(pdm.StreamId, out lastTime))
                    {
                        _lastTimes[pdm.StreamId] = lastTime = new Times()
                        {
                            LastTime = _now,
                            LastTimestamp = pdm.TimeStamp
                        };
                    }

                    // The two deltas are wall-clock time and encoder timestamp time. For example,
                    // if ticks go from 1000 to 1040 (40) while timestamps go from 500 to 533 (33),
                    // diff is 7 and the cumulative drift grows by 7. The first packet of each
                    // stream gives zero for both deltas, because its entry was just created from
                    // the current values. The int minus uint expression is computed as long.
                    int ourDiff = _now - lastTime.LastTime;
                    uint encoderDiff = pdm.TimeStamp - lastTime.LastTimestamp;
                    long diff = ourDiff - encoderDiff;

                    lastTime.CumulativeDiff += diff;

                    Program.Trace($"E#({Name}) E->S: {msg} Tdiff:{ourDiff,4} TsDiff:{encoderDiff,4} diff:{diff,3} {lastTime.CumulativeDiff,3}");
                    lastTime.LastTime = _now;
                    lastTime.LastTimestamp = pdm.TimeStamp;
                }
                else
                {
                    Program.Trace("E#({0}) E->S: {1}", Name, msg.ToString());
                }
            }

            switch ((EncoderMsgType)msg.MsgType)
            {
                // Only a stream id equal to this stream's Guid, ignoring case, is acted on. It
                // resets the stream without the flag, rebinds the current encoder, and discards
                // any recorder.
                case EncoderMsgType.STREAM_ID_MSG:
                    {
                        if (String.Compare(((Comms_StreamIdMsg)msg).StreamId, Guid, true) == 0)
                        {
                            Reset(false);
                            SetEncoder(mEncoder);
                            Globals.MyLock(_lockObject, "_lockObject", () =>
                            {
                                DestroyRecorder();
                            });
                        }
                    }
                    break;
                case EncoderMsgType.ENCODER_INFO:
                    // The licence byte is stored before SetEncoderPartTwo runs, which is where the
                    // second stage of encoder setup continues.
                    mLicenceTypeFromEncoder = ((Comms_EncoderInfoMsg)msg).EncoderLicenceType;
                    if (mLicenceTypeFromEncoder == 0x10)
                    {
                        mLicenceTypeFromEncoder = 0x02; //From encoders perspective this is the most similar
                    }
                    SetEncoderPartTwo(mEncoder);
                    break;
                case EncoderMsgType.XML_MSG:
                    ProcessEncoderXmlMsg(msg as Comms_XmlMsg);
                    break;
                case EncoderMsgType.VIDEO_STREAM_INFO_MSG:
                case EncoderMsgType.AUDIO_STREAM_INFO_MSG:
                    {
                        Globals.MyLock(_lockObject, "_lockObject", () =>
                        {
                            Comms_StreamInfoMsg siMsg = (Comms_StreamInfoMsg)msg;

                            mStreamInfoMsgs.Add(siMsg);
                            // A new stream description makes earlier SI init messages stale, so
                            // they are dropped and readiness is recomputed from the current state.
                            mSiInits.Clear();
                            if (siMsg is Comms_AudioStreamInfoMsg)
                            {
                                mStreamTypes.Add(siMsg.StreamId, StreamTypes.Audio);
                            }
                            else
                            {
                                Comms_VideoStreamInfoMsg videoStreamInfoMsg = (Comms_VideoStreamInfoMsg)siMsg;
                                StreamTypes streamType = ((videoStreamInfoMsg.VideoType == V264VideoType.VideoTypeSI) ? StreamTypes.VideoSI : StreamTypes.Video);
                                mStreamTypes.Add(siMsg.StreamId, streamType);

                                if (streamType == StreamTypes.VideoSI)
                                {
                                    // SI video makes the buffer require entry points and records
                                    // the SI frame interval. Plain video records which stream id
                                    // is played.
                                    mDataQueue.EntryBehaviour = EntryBehaviour.EntryPointRequired;
                                    mSiInterval = videoStreamInfoMsg.FrameIntervalMs;
                                }
                                else if (streamType == StreamTypes.Video)
                                {
                                    mPlayStreamId = siMsg.StreamId;
                                }
                            }

                            // Readiness is stored and tested in one expression. OnReadyForPlayers
                            // runs each time the check passes, including repeat passes.
                            if ((mReadyForPlayers = _Internal_IsReadyForData()) == true)
                            {
                                OnReadyForPlayers();
                            }
                        });
                    }
                    break;
                case EncoderMsgType.STOPPED_SENDING_MSG:
                    // Clearing this flag restarts the VB20 timestamp gap check with the next
                    // packet.
                    _receivedPacketDataMessage = false;
                    Program.Trace(TraceLevel.Info, "E#({0}) Received a stopped sending msg", Name);
                    // Emptying the buffer returns the players' current top positions, which are
                    // handed on for removal so that no player keeps pointing into cleared data.
                    List<RollingDataBuffer.QueuePosition> currentClientTopPositions = mDataQueue.Clear();
                    QueuePostionToBeRemoved(currentClientTopPositions);

                    // The locks are taken with _lockObject first and the queue-position lock
                    // second. If players are attached or recording is on, the encoder is asked to
                    // restart. Otherwise the stop check runs.
                    Globals.MyLock(_lockObject, "_lockObject", () =>
                    {
                        Globals.MyLock(_mClientQueuePositionsLock, "_mClientQueuePositionsLock", () =>
                        {
                            if (mClientQueuePositions.Count > 0 || _isRecording)
                            {
                                SafeSendToEncoder(new Comms_ReStartSendingMsg());
                            }
                            else
                            {
                                StopSendingCheck();
                            }
                        });
                    });
                    break;

                case EncoderMsgType.SI_INIT_MSG:
                    Globals.MyLock(_lockObject, "_lockObject", () =>
                    {
                        Comms_SIInitMsg siInit = (msg as Comms_SIInitMsg);
                        mSiInits.Add(siInit);

                        if ((mReadyForPlayers = _Internal_IsReadyForData()) == true)
                        {
                            OnReadyForPlayers();
                        }
                    });
                    break;
                case EncoderMsgType.PACKET_DATA_MSG:

                    // For VB20 encoders, three settings-controlled checks run before the packet is
                    // buffered. Each one can end the case early.
                    if (mEncoderType == CommsMessages.PassThrough.EncoderType.VB20)
                    {
                        // A packet that arrives before the stream is ready makes the stream reset
                        // with the flag set. The packet is then dropped.
                        if (Properties.Settings.Default.UseVb20HackMissingSI && !mReadyForPlayers)
                        {
                            Program.Trace(TraceLevel.Warning, "E#({0}) DISCONNECTING VB20 - PACKET_DATA_MSG BEFORE SI_INIT_MSG", Name);
                            Reset(true);
                            break;
                        }

                        if (Properties.Settings.Default.UseVb20HackIntraMarker)
                        {
                            // VB20 HACK - NEEDED UNTIL FIRMWARE UPDATE TO SEND BLANK INTRA MARKER
                            Comms_PacketDataMsg vb20PacketDataMsg = msg as Comms_PacketDataMsg;

                            if (_vb20BlankIntraStreamOneHack)
                            {
                                // don't need to count the number of 4 byte start codes before the NALU type, we know its immediately after the 12 byte V264 header
                                // if type == 7 then this is an SPS marker, which indicates is the start of a new video frame
                                if (vb20PacketDataMsg.StreamId != 01)
                                {
                                    // The length must exceed 4 before index 4 is read. Otherwise
                                    // the indexer would throw on a short packet.
                                    if (vb20PacketDataMsg.Data.Length > (4 /* ipl */ + 0/*start code len */) && vb20PacketDataMsg.Data[4] == 0x27) // ipl + start code length
                                    {
                                        Program.Trace(TraceLevel.Warning, "E#({0}) ADDING BLANK INTRA MARKER FOR VB20", Name);

                                        // The empty packet carries the same timestamp as the
                                        // triggering packet, and it is added before that packet.
                                        AddData(new Comms_PacketDataMsg(01, vb20PacketDataMsg.TimeStamp, new byte[0]));

                                        _vb20BlankIntraStreamOneHack = false;
                                    }
                                }
                                else
                                {
                                    _vb20BlankIntraStreamOneHack = false;
                                }
                            }
                        }
                        
                        if (Properties.Settings.Default.UseVb20HackTimestamp)
                        {
                            Comms_PacketDataMsg vb20PacketDataMsg = msg as Comms_PacketDataMsg;

                            if (_receivedPacketDataMessage)
                            {
                                // Unsigned subtraction wraps, so a timestamp that goes backwards
                                // gives a huge difference. For example, 100 followed by 90 gives
                                // 4294967286, which a normal threshold treats as a gap that resets
                                // the stream.
                                uint diff = vb20PacketDataMsg.TimeStamp - _lastReceivedPacketDataMessageTimestamp;

                                if (diff > Properties.Settings.Default.Vb20HackTimestampThreshold)
                                {
                                    Program.Trace(TraceLevel.Warning, "E#({0}) DISCONNECTING VB20 - TIMESTAMP DIFFERENCE IS {1}", Name, diff);
                                    Reset(true);
                                    break;
                                }
                            }

                            // The timestamp is recorded only for packets that passed the check, so
                            // each packet is compared with the last accepted one.
                            _receivedPacketDataMessage = true;
                            _lastReceivedPacketDataMessageTimestamp = vb20PacketDataMsg.TimeStamp;
                        }
                    }
                    // The cast uses as, so a message whose type byte says packet data but whose
                    // object is another class reaches AddData as null.
                    AddData(msg as Comms_PacketDataMsg);
                    break;
                case EncoderMsgType.RAW_FRAMEID_MSG:
                    AddData(msg as Comms_RawFrameIdMsg);
                    break;
                case EncoderMsgType.PASS_THROUGH_V2_MSG:
                    ProcessEncoderPassThroughMsg(msg as Comms_PassthroughMsg);
                    break;
                case EncoderMsgType.PING_MSG:
                    Comms_PingMsg pingMsg = msg as Comms_PingMsg;
                    // Only requests are answered. The same object is flagged as a response and
                    // sent back, and incoming responses are ignored.
                    if (pingMsg != null && !pingMsg.IsResponse)
                    {
                        pingMsg.IsResponse = true;
                        SafeSendToEncoder(pingMsg);
                    }
                    break;
                case EncoderMsgType.RESTART_SENDING_MSG:
                case EncoderMsgType.SI_REQUEST_MSG:
                case EncoderMsgType.STATUS_REPORT_MSG:
                    // These types are rejected as invalid from the encoder. The exception leaves
                    // this method, so players are not nudged for this message.
                    throw new ArgumentException("Invalid message received");

                case EncoderMsgType.PTT_INIT_MSG:
                    if (mPttSessionManager != null)
                    {
                        Comms_PTTInitMsg pttInitMsg = msg as Comms_PTTInitMsg;
                        if (pttInitMsg != null)
                        {
                            // Each PTT case checks that the manager exists and that the cast
                            // succeeded, and quietly skips the message otherwise.
                            mPttSessionManager.Init(pttInitMsg.Codec);
                        }
                    }
                    break;
                case EncoderMsgType.PTT_REQUEST_MSG:
                    if (mPttSessionManager != null)
                    {
                        Comms_PTTRequestMsg pttRequestMsg = msg as Comms_PTTRequestMsg;

                        if (pttRequestMsg != null)
                        {
                            if (pttRequestMsg.Start)
                            {
                                mPttSessionManager.RequestStart(this);
                            }
                            else
                            {
                                mPttSessionManager.RequestStop(this);
                            }
                        }
                    }
                    break;
                case EncoderMsgType.PTT_DATA_MSG:
                    if (mPttSessionManager != null)
                    {
                        Comms_PTTDataMsg pttDataMsg = msg as Comms_PTTDataMsg;
                        if (pttDataMsg != null)
                        {
                            mPttSessionManager.SendPTTDataMsg(this, pttDataMsg);
                        }
                    }
                    break;
                case EncoderMsgType.VB20_MSG:
                    ProcessEncoderVB20Msg(msg as Comms_VB20Msg);
                    break;
                case EncoderMsgType.ALERT_SERVER_MSG:
                    ProcessEncoderAlertServerMsg(msg as Comms_AlertServerMsg);
                    break;

                default:
                    break;
            }

            // Runs after every handled or ignored message, including early breaks for reset VB20
            // packets.
            TriggerPlayersToDoAdditionalRunActions();
        }

        /// <summary>
        /// Forwards encoder alert messages to the shared alert server connection. A message without
        /// an Id is rebuilt with this stream's Name as its Id, keeping its direction and data, so
        /// the alert server can tell which stream sent it. Null input is ignored.
        /// </summary>
        private void ProcessEncoderAlertServerMsg(Comms_AlertServerMsg alertServerMsg)
        {
            if (alertServerMsg != null)
            {
                if(String.IsNullOrEmpty(alertServerMsg.Id))
                {
                    alertServerMsg = new Comms_AlertServerMsg(alertServerMsg.Direction, this.Name, alertServerMsg.Data);
                }

                AlertServerConnection.Instance.SendMessage(alertServerMsg);
            }
        }

        #endregion

        #region Client Connection

        /// <summary>
        /// Builds the capabilities response that a given user is allowed to see. A null user gives
        /// null. A user with input, PTZ and profile rights gets the original message instance. Any
        /// other user gets a new message where each denied group is zeroed or nulled. Snapshot and
        /// signal strength are always kept. For example, a user with only PTZ rights gets the PTZ
        /// fields and auxiliaries, while profileNames and inputs are null and both selected indexes
        /// are 0.
        /// </summary>
        private Comms_CapabilitiesResPtMsgV1 AdjustCapabilities(Comms_CapabilitiesResPtMsgV1 msg, User user)
        {
            Comms_CapabilitiesResPtMsgV1 newMsg = null;

            if (user != null)
            {
                if (user.AllowInput && user.AllowPTZ && user.AllowProfile)
                {
                    newMsg = msg;
                }
                else
                {
                    // These defaults (0, None and null) are what a client receives for any group
                    // the user lacks rights to.
                    int ptz = 0;
                    PtzTranslation ptzt = PtzTranslation.None;
                    byte ptzTranslationAddress = 0;
                    byte ptzTranslationMode = 0;
                    Comms_CapabilitiesResPtMsgV1.Auxiliary[] auxiliaries = null;
                    String[] profileNames = null;
                    byte selectedProfile = 0;
                    Comms_CapabilitiesResPtMsgV1.Input[] inputs = null;
                    byte selectedInput = 0;

                    if (user.AllowPTZ)
                    {
                        ptz = msg.PTZ;
                        ptzt = msg.PtzTranslation;
                        ptzTranslationAddress = msg.PtzTranslationAddress;
                        ptzTranslationMode = msg.PtzTranslationMode;
                        auxiliaries = msg.Auxiliaries;
                    }

                    if (user.AllowProfile)
                    {
                        profileNames = msg.ProfileNames;
                        selectedProfile = msg.SelectedProfileIndex;
                    }

                    if (user.AllowInput)
                    {
                        inputs = msg.Inputs;
                        selectedInput = msg.SelectedInputId;
                    }

                    newMsg = new Comms_CapabilitiesResPtMsgV1(
                        msg.Snapshot,
                        msg.SignalStrength,
                        ptz,
                        profileNames,
                        selectedProfile,
                        inputs,
                        selectedInput,
                        ptzt,
                        ptzTranslationAddress,
                        ptzTranslationMode,
                        auxiliaries);
                }
            }
            return newMsg;
        }

        #endregion Client Connection

    }

    #endregion

}
