/*
 * Handles the pan-tilt-zoom (PTZ), push-to-talk (PTT), client-replay and encoder-control side of
 * the live stream. A player's PTZ request is turned into encoder bytes by _ptzTranslator and
 * wrapped in a pass-through message, and bytes the translator raises on its own go to the encoder
 * through PtzTranslator_MessageEvent. PTT start, stop and data calls are handed to
 * mPttSessionManager. SendCachedMessages replays the last status messages the stream has kept to
 * one player. StartSendingCheck and StopSendingCheck use the mSentStartSendingMsg flag so that
 * each start or stop message goes to the encoder once. OnReadyForPlayers recreates the recorder
 * and picks the heartbeat stream, and DataMonitor measures bitrate over a sliding time window.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Serialization;
using Melledor.Common;
using Melledor.StreamingServer.CommsMessages;
using Melledor.StreamingServer.CommsMessages.Encoder;
using Melledor.StreamingServer.CommsMessages.PassThrough;
using Melledor.StreamingServer.CommsMessages.PTT;
using Melledor.StreamingServer.CommsMessages.VB20;
using Melledor.StreamingServer.PTZ;
using Melledor.StreamingServer.Utility;
using Melledor.StreamingServer.V264.SocketTunnel;
using V264VideoType = Melledor.StreamingServer.CommsMessages.Encoder.V264VideoType;

namespace Melledor.StreamingServer.V264
{
    internal partial class V264LiveStream : Stream
    {
        #region Private_Methods

        /// <summary>
        /// Translate PTZRequestMessage into Bytes.
        /// Messages are sent directly to the Encoder rather than the PlayerConnection
        /// </summary>
        private CommsMessages.PassThrough.Comms_PTZBytesReqPtMsgV1 TranslatePtzMessage(Comms_PTZReqPtMsgV1 ptzRequestMessage)
        {
            // Stays null unless a translator call yields an array shorter than 255 bytes, so
            // callers must handle a null return.
            CommsMessages.PassThrough.Comms_PTZBytesReqPtMsgV1 ptzBytesRequestMessage = null;

            byte[] ptzBytes = null;

            // A command not listed here leaves ptzBytes null and the method returns null. Most
            // cases pass Argument1 through unchanged, but the four diagonal moves cast it to int
            // first.
            switch (ptzRequestMessage.Command)
            {
                case PTZRequestMessageCommand.Up:
                    ptzBytes = this._ptzTranslator.Up(ptzRequestMessage.Argument1);
                    break;

                case PTZRequestMessageCommand.Down:
                    ptzBytes = this._ptzTranslator.Down(ptzRequestMessage.Argument1);
                    break;

                case PTZRequestMessageCommand.Left:
                    ptzBytes = this._ptzTranslator.Left(ptzRequestMessage.Argument1);
                    break;

                case PTZRequestMessageCommand.Right:
                    ptzBytes = this._ptzTranslator.Right(ptzRequestMessage.Argument1);
                    break;

                case PTZRequestMessageCommand.UpLeft:
                    ptzBytes = this._ptzTranslator.UpLeft((int)ptzRequestMessage.Argument1);
                    break;

                case PTZRequestMessageCommand.UpRight:
                    ptzBytes = this._ptzTranslator.UpRight((int)ptzRequestMessage.Argument1);
                    break;

                case PTZRequestMessageCommand.DownLeft:
                    ptzBytes = this._ptzTranslator.DownLeft((int)ptzRequestMessage.Argument1);
                    break;

                case PTZRequestMessageCommand.DownRight:
                    ptzBytes = this._ptzTranslator.DownRight((int)ptzRequestMessage.Argument1);
                    break;

                case PTZRequestMessageCommand.ZoomIn:
                    ptzBytes = this._ptzTranslator.ZoomIn(ptzRequestMessage.Argument1);
                    break;

                case PTZRequestMessageCommand.ZoomOut:
                    ptzBytes = this._ptzTranslator.ZoomOut(ptzRequestMessage.Argument1);
                    break;

                case PTZRequestMessageCommand.FocusNear:
                    ptzBytes = this._ptzTranslator.FocusNear(ptzRequestMessage.Argument1);
                    break;

                case PTZRequestMessageCommand.FocusFar:
                    ptzBytes = this._ptzTranslator.FocusFar(ptzRequestMessage.Argument1);
                    break;

                case PTZRequestMessageCommand.IrisOpen:
                    ptzBytes = this._ptzTranslator.IrisOpen();
                    break;

                case PTZRequestMessageCommand.IrisClose:
                    ptzBytes = this._ptzTranslator.IrisClose();
                    break;

                case PTZRequestMessageCommand.Home:
                    ptzBytes = this._ptzTranslator.Home();
                    break;

                case PTZRequestMessageCommand.GotoPreset:
                    ptzBytes = this._ptzTranslator.GotoPreset(ptzRequestMessage.Argument1);
                    break;

                case PTZRequestMessageCommand.SetPreset:
                    ptzBytes = this._ptzTranslator.SetPreset(ptzRequestMessage.Argument1);
                    break;

                case PTZRequestMessageCommand.Stop:
                    ptzBytes = this._ptzTranslator.Stop();
                    break;

                case PTZRequestMessageCommand.Auxiliary:
                    // An Argument2 greater than zero means on; zero or a negative value means off.
                    ptzBytes = this._ptzTranslator.SetAuxiliary(ptzRequestMessage.Argument1, (ptzRequestMessage.Argument2 > 0));
                    break;

                case PTZRequestMessageCommand.StartTour:
                    ptzBytes = this._ptzTranslator.StartTour(ptzRequestMessage.Argument1);
                    break;

                case PTZRequestMessageCommand.AutoFocus:
                    ptzBytes = this._ptzTranslator.AutoFocus(ptzRequestMessage.Argument1);
                    break;

                case PTZRequestMessageCommand.AutoIris:
                    ptzBytes = this._ptzTranslator.AutoIris(ptzRequestMessage.Argument1);
                    break;

                case PTZRequestMessageCommand.BacklightCompensation:
                    // An Argument1 greater than zero turns compensation on; anything else turns it
                    // off.
                    ptzBytes = this._ptzTranslator.BacklightCompensation((ptzRequestMessage.Argument1 > 0));
                    break;
                case PTZRequestMessageCommand.InfraRed:
                    ptzBytes = this._ptzTranslator.InfraRed(ptzRequestMessage.Argument1);
                    break;
            }

            // Arrays of 255 bytes or more are dropped and the method returns null. A length from 0
            // to 254, including an empty array, is wrapped.
            if ((ptzBytes != null) && (ptzBytes.Length < 255))
            {
                // BitConverter renders bytes 0x01 and 0xA0 as "01-A0", and removing the dashes
                // gives "01A0" for the trace.
                Program.Trace(TraceLevel.Verbose, "E#({0}) <- PTZ Bytes = {1}", Name, BitConverter.ToString(ptzBytes).Replace("-", string.Empty));
                // The bytes are copied into a new List, so later changes to the translator's array
                // do not reach the message.
                ptzBytesRequestMessage = new CommsMessages.PassThrough.Comms_PTZBytesReqPtMsgV1(new List<byte>(ptzBytes));
            }

            return ptzBytesRequestMessage;
        }

        /// <summary>
        /// Bytes Received from PTZTranslator therefore they must be sent directly to the encoder
        /// </summary>
        private void PtzTranslator_MessageEvent(object sender, ByteEventArgs e)
        {
            // Unlike TranslatePtzMessage, this path sends immediately and applies no length limit;
            // events with null Bytes are ignored.
            if (e.Bytes != null)
            {
                SafeSendToEncoder(new CommsMessages.PassThrough.Comms_PTZBytesReqPtMsgV1(new List<byte>(e.Bytes)));
                // This traces whether or not the send succeeded, because the result of
                // SafeSendToEncoder is not checked here.
                Program.Trace(TraceLevel.Verbose, "E#({0}) <- PTZ Bytes = {1}", Name, BitConverter.ToString(e.Bytes).Replace("-", string.Empty));
            }
        }

        /// <summary>
        /// Starts or stops the player's PTT session; when there is no session manager, the request
        /// is dropped without notice.
        /// </summary>
        public override void PTTRequestReceived(PlayerConnection playerConnection, bool start)
        {
            if (mPttSessionManager != null)
            {
                if (start)
                {
                    mPttSessionManager.RequestStart(playerConnection);
                }
                else
                {
                    mPttSessionManager.RequestStop(playerConnection);
                }
            }
        }

        public override void PTTDataReceived(PlayerConnection playerConnection, Comms_PTTDataMsg msg)
        {
            // As with PTTRequestReceived, data that arrives while mPttSessionManager is null is
            // discarded.
            if (mPttSessionManager != null)
            {
                mPttSessionManager.SendPTTDataMsg(playerConnection, msg);
            }
        }
        #endregion Private_Methods

        #region Private_Types

        /// <summary>
        /// A plain holder for a last int time, a last uint timestamp and a 64-bit running total of
        /// differences; it has no behaviour of its own.
        /// </summary>
        private class Times
        {
            public int LastTime;
            public uint LastTimestamp;
            public long CumulativeDiff;
        }

        /// <summary>
        /// Groups pending VB20 requests that share one data file type and date range, with one
        /// message per player.
        /// </summary>
        private class FullFileListingRequests
        {
            public FullFileListingRequests(DataFileType dataFileType, DateTime startDateTime, DateTime endDateTime)
            {
                this.DataFileType = dataFileType;
                this.StartDateTime = startDateTime;
                this.EndDateTime = endDateTime;
                // Environment.TickCount is a millisecond count that wraps around, so elapsed time
                // taken from it is only meaningful as a difference between two readings.
                this.LastTickCount = Environment.TickCount;
                // Because this is keyed by PlayerConnection, a player holds at most one request
                // here: Add throws on a duplicate key and the indexer overwrites.
                this.Requests = new Dictionary<PlayerConnection, Comms_VB20Msg>();
            }

            public DataFileType DataFileType { get; set; }

            public DateTime StartDateTime { get; set; }

            public DateTime EndDateTime { get; set; }

            public int LastTickCount { get; set; }

            public Dictionary<PlayerConnection, Comms_VB20Msg> Requests { get; set; }
        }

        /// <summary>
        /// The same per-player request map and tick stamp as FullFileListingRequests, without a
        /// file type or date range.
        /// </summary>
        private class ClientVB20Requests
        {
            public ClientVB20Requests()
            {
                this.LastTickCount = Environment.TickCount;
                this.Requests = new Dictionary<PlayerConnection, Comms_VB20Msg>();
            }

            public int LastTickCount { get; set; }

            public Dictionary<PlayerConnection, Comms_VB20Msg> Requests { get; set; }
        }

        /// <summary>
        /// Pairs a requesting player with its message; the player can be reassigned, but RequestMsg
        /// is only set by the constructor.
        /// </summary>
        private class ClientVB20Request
        {
            public ClientVB20Request(PlayerConnection playerConnection, Comms_VB20Msg requestMsg)
            {
                this.PlayerConnection = playerConnection;
                this.RequestMsg = requestMsg;
            }

            public PlayerConnection PlayerConnection { get; set; }

            public Comms_VB20Msg RequestMsg { get; private set; }
        }

        /// <summary>
        /// Monitors some data over a time period e.g. over the last 5 seconds how much data has been sent on average.
        /// </summary>
        private class DataMonitor
        {
            /// <summary>
            /// One sample: the stopwatch reading when AddBytes ran and the number of bytes added.
            /// </summary>
            private class ListEntry
            {
                public ListEntry(long milliseconds, long byteCount)
                {
                    Milliseconds = milliseconds;
                    ByteCount = byteCount;
                }

                public long Milliseconds { get; private set; }
                public long ByteCount { get; private set; }
            }

            /// <summary>
            /// The window length in milliseconds; the constructor ensures it is greater than zero,
            /// which GetBitRate divides by.
            /// </summary>
            private long _milliseconds;
            /// <summary>
            /// Samples are appended with non-decreasing stopwatch times, so the list runs oldest
            /// first, and RemoveOldEntries depends on that order.
            /// </summary>
            private List<ListEntry> _list = new List<ListEntry>();
            /// <summary>
            /// Running sum of ByteCount over the entries in _list, kept in step by AddBytes and
            /// RemoveOldEntries.
            /// </summary>
            private long _byteCount;
            /// <summary>
            /// Null before Start and after Stop; AddBytes ignores data while it is null.
            /// </summary>
            private Stopwatch _watch;
            private object _objectLock = new object();

            /// <summary>
            /// Monitors how much data has been sent over the last specified milliseconds
            /// </summary>
            public DataMonitor(long milliseconds)
            {
                // A zero window would make GetBitRate divide by zero, so it is rejected here.
                if (milliseconds <= 0)
                {
                    throw new ArgumentException("Argument must be greater than zero", "milliseconds");
                }

                _milliseconds = milliseconds;
            }

            /// <summary>
            /// Start replaces the stopwatch with a new one from zero but keeps old samples; Stop
            /// clears them, so calling Stop before Start begins with an empty window.
            /// </summary>
            public void Start()
            {
                Globals.MyLock(_objectLock, nameof(_objectLock), () =>
                {
                    _watch = new Stopwatch();
                    _watch.Start();
                });
            }

            public void Stop()
            {
                Globals.MyLock(_objectLock, nameof(_objectLock), () =>
                {
                    if (_watch != null)
                    {
                        _watch.Stop();
                        _watch = null;
                    }
                    _list.Clear();
                    _byteCount = 0;
                });
            }

            public void AddBytes(uint byteCount)
            {
                Globals.MyLock(_objectLock, nameof(_objectLock), () =>
                {
                    // Bytes reported before Start or after Stop are discarded.
                    if (_watch != null)
                    {
                        long elapsedMilliseconds = _watch.ElapsedMilliseconds;
                        // Pruning before appending keeps _byteCount limited to samples inside the
                        // window.
                        RemoveOldEntries(elapsedMilliseconds);

                        _list.Add(new ListEntry(elapsedMilliseconds, byteCount));
                        _byteCount += byteCount;
                    }
                });
            }

            /// <summary>
            /// Divides by the full window length, not by the time elapsed, so readings taken before
            /// one full window has passed come out low. With a 5000 ms window holding 62,500 bytes,
            /// 62,500 × 8000 / 5000 gives 100,000 bits per second. After Stop, the sum is zero, so
            /// this returns 0.
            /// </summary>
            public long GetBitRate()
            {
                return (long)Globals.MyLockToReturnObject(_objectLock, nameof(_objectLock), () =>
                {
                    if (_watch != null)
                    {
                        long elapsedMilliseconds = _watch.ElapsedMilliseconds;
                        RemoveOldEntries(elapsedMilliseconds);
                    }

                    // Multiplying before dividing keeps precision in integer arithmetic, and the
                    // division truncates any remainder.
                    long bitrate = (_byteCount * 8000) / _milliseconds; // For 1 second (8 * bytes for 1 secode
                    return bitrate;
                });
            }

            /// <summary>
            /// Walks from the oldest entry and stops at the first one still inside the window. With
            /// a 5000 ms window at elapsed 12000 and entries at 6000, 7500 and 8000, the first is
            /// 6000 ms old and is removed; the second is 4500 ms old and is kept, so firstIndex is
            /// 1. An entry exactly 5000 ms old is kept because the test is &lt;=.
            /// </summary>
            private void RemoveOldEntries(long elapsedMilliseconds)
            {
                int firstIndex = 0;
                long totalBytes = 0;
                for (int i = 0; i < _list.Count; i++)
                {
                    long timeDiff = elapsedMilliseconds - _list[i].Milliseconds;
                    if (timeDiff <= _milliseconds)
                    {
                        break;
                    }

                    firstIndex = i + 1;
                    totalBytes += _list[i].ByteCount;
                }

                // Remove redundant items 
                if (firstIndex > 0)
                {
                    _list.RemoveRange(0, firstIndex);
                    // Subtracts only the bytes of the removed entries, so the running sum stays
                    // equal to the total over what remains.
                    _byteCount = _byteCount - totalBytes;
                }
            }
        }

        #endregion

        #region Sending_To_Clients
        /// <summary>
        /// Replays every cached last-known status message to one player in a fixed order. Any
        /// exception is swallowed, so one failed send silently skips all the messages after it.
        /// </summary>
        public void SendCachedMessages(PlayerConnection playerConnection)
        {
            try
            {
                // Send Last Sent Stored Messages
                if (_lastSignalStrengthResponseMsg != null)
                {
                    playerConnection.SendToClient(_lastSignalStrengthResponseMsg);
                }
                if (_lastAlarmInputStatusVB20MsgV2 != null)
                {
                    playerConnection.SendToClient(_lastAlarmInputStatusVB20MsgV2);
                }

                // Send Last Version of update from each GPI input
                Globals.MyLock(_lastAlarmInputStatusMsgList, nameof(_lastAlarmInputStatusMsgList), () =>
                {
                    for (int i = 0; i < _lastAlarmInputStatusMsgList.Count; i++)
                    {
                        playerConnection.SendToClient(_lastAlarmInputStatusMsgList.Values[i]);
                    }
                });

                if (_lastAlarmOutputStatusMsgV2 != null)
                {
                    playerConnection.SendToClient(_lastAlarmOutputStatusMsgV2);
                }

                // Send Last Version of update from each GPO input
                Globals.MyLock(_lastAlarmOutputStatusMsgList, nameof(_lastAlarmOutputStatusMsgList), () =>
                {
                    for (int i = 0; i < _lastAlarmOutputStatusMsgList.Count; i++)
                    {
                        playerConnection.SendToClient(_lastAlarmOutputStatusMsgList.Values[i]);
                    }
                });

                if (_lastAlarmEventStatusMsg != null)
                {
                    playerConnection.SendToClient(_lastAlarmEventStatusMsg);
                }
                if (_lastAudioRecordingStatusMsg != null)
                {
                    playerConnection.SendToClient(_lastAudioRecordingStatusMsg);
                }
                if (_lastJpgRecordingStatusMsg != null)
                {
                    playerConnection.SendToClient(_lastJpgRecordingStatusMsg);
                }
                if (_lastVideoRecordingStatusMsg != null)
                {
                    playerConnection.SendToClient(_lastVideoRecordingStatusMsg);
                }
                if (_lastCardStatusMsg != null)
                {
                    playerConnection.SendToClient(_lastCardStatusMsg);
                }
                if (_lastAudioOutputStatusMsg != null)
                {
                    playerConnection.SendToClient(_lastAudioOutputStatusMsg);
                }
                if (_lastGPSStatusMsg != null)
                {
                    playerConnection.SendToClient(_lastGPSStatusMsg);
                }
                if (_lastNetworkStatusMsg != null)
                {
                    playerConnection.SendToClient(_lastNetworkStatusMsg);
                }
                if (_lastSoftwareVersionMsg != null)
                {
                    playerConnection.SendToClient(_lastSoftwareVersionMsg);
                }
                if (_lastIPAddressMsg != null)
                {
                    playerConnection.SendToClient(_lastIPAddressMsg);
                }
                if (_lastChannelStatusMsg != null)
                {
                    playerConnection.SendToClient(_lastChannelStatusMsg);
                }
                if (_lastPlaybackFileMsg != null)
                {
                    playerConnection.SendToClient(_lastPlaybackFileMsg);
                }

                // This message is not replayed as cached; it is rebuilt from the cached CCUId and
                // this stream's current Name.
                if (_lastCCUIDPtMsgV1 != null)
                {
                    Comms_CCUIDPtMsgV1 msg = new Comms_CCUIDPtMsgV1(_lastCCUIDPtMsgV1.CCUId, Name);
                    playerConnection.SendToClient(msg);
                }

                // The encoder type is sent only once it is known, and it is built fresh each time
                // rather than cached.
                if (mEncoderType != EncoderType.Unknown)
                {
                    Comms_EncoderTypePtMsgV1 msg = new Comms_EncoderTypePtMsgV1(Name, mEncoderType);
                    playerConnection.SendToClient(msg);
                }

                // Encryption
                if (_lastEncryptionStatusOrSetMsgV2 != null)
                {
                    playerConnection.SendToClient(_lastEncryptionStatusOrSetMsgV2);
                }

                // Socket Tunnelling
                if (_lastSocketTunnelServicesMsgV2 != null)
                {
                    playerConnection.SendToClient(_lastSocketTunnelServicesMsgV2);
                }
                if (_lastSocketTunnelServicesMsgV1 != null)
                {
                    playerConnection.SendToClient(_lastSocketTunnelServicesMsgV1);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns true as soon as a registered player has a non-null queue position; players
        /// mapped to null do not count.
        /// </summary>
        private bool IsAnyPlayerConnectedWithQueuePosition()
        {
            return (bool)Globals.MyLockToReturn(_mClientQueuePositionsLock, nameof(_mClientQueuePositionsLock), () =>
               {
                   foreach (KeyValuePair<PlayerConnection, RollingDataBuffer.QueuePosition> kvp in mClientQueuePositions)
                   {
                       if (kvp.Value != null)
                       {
                           return true;
                       }
                   }
                   return false;
               });
        }

        #endregion Sending_To_Clients

        #region Private_Methods

        /// <summary>
        /// Checks that a StartSendingMsg has been sent to the Encoder to begin the inflow of encoded data.
        /// </summary>
        private void StartSendingCheck()
        {
            // Send a StartSendingMsg (If not already sent) - allows the encoder to work out whether it needs to send out content or not
            if (!mSentStartSendingMsg)
            {
                // The flag is cleared before the send is tried, so it is reset even if the send
                // fails.
                _receivedPacketDataMessage = false;
                // mSentStartSendingMsg is set only when SafeSendToEncoder returns true, so a
                // failed send is tried again on the next call.
                if (SafeSendToEncoder(new Comms_StartSendingMsg()))
                {
                    mSentStartSendingMsg = true;

                    // Traced only when the daily trace level is at least the client in/out level
                    // and encoder-traffic logging is on.
                    if ((DailyTraceSwitch.Instance.Level >= DailyTraceSwitch.SWITCH_LEVEL.SWITCH_LEVEL_4_CLIENTINOUT) && (Melledor.StreamingServer.Properties.Settings.Default.LogEncoderTraffic == true))
                    {
                        Program.Trace(TraceLevel.Info, "E#({0}) StartSendingMsg", Name);
                    }
                }
            }
        }

        /// <summary>
        /// Checks that a StopSendingMsg has been sent to the Encoder to stop the inflow of encoded data.
        /// </summary>
        private void StopSendingCheck()
        {
            // Send a StopSendingMsg if needs be
            if (mSentStartSendingMsg == true)
            {
                // If the send fails, the flag stays true and the stop is tried again on the next
                // call.
                if (SafeSendToEncoder(new Comms_StopSendingMsg()))
                {
                    mSentStartSendingMsg = false;

                    if ((DailyTraceSwitch.Instance.Level >= DailyTraceSwitch.SWITCH_LEVEL.SWITCH_LEVEL_4_CLIENTINOUT) && (Melledor.StreamingServer.Properties.Settings.Default.LogEncoderTraffic == true))
                    {
                        Program.Trace(TraceLevel.Info, "E#({0}) StopSendingMsg", Name);
                    }
                }
            }
        }

        /// <summary>
        /// Creates a Recorder
        /// </summary>
        private void CreateRecorder()
        {
            // Disposing the previous recorder first means there is at most one recorder at a time.
            this.DestroyRecorder();
            // The recorder is given this stream and the current stream-info and SI-init
            // collections.
            _recorder = new V264.Recorder(this, mStreamInfoMsgs, mSiInits);
        }

        /// <summary>
        /// Destroys a Recorder
        /// </summary>
        private void DestroyRecorder()
        {
            // Does nothing when there is no recorder; the field is cleared so a later call does
            // not dispose the same recorder again.
            if (_recorder != null)
                _recorder.Dispose();
            _recorder = null;
        }

        private void OnReadyForPlayers()
        {
            // A recorder is created only when recording is enabled for this stream.
            if (_isRecording == true)
            {
                CreateRecorder();
            }

            // Determine the streamId that will be used as the HeartBeat message for the streamingserver
            // Check previously for an SI stream
            byte? heartbeatStreamID = null;
            Comms_StreamInfoMsg streamInfoMsg;
            if ((streamInfoMsg = mStreamInfoMsgs.FirstOrDefault(x => (x is Comms_VideoStreamInfoMsg) && (((Comms_VideoStreamInfoMsg)x).VideoType == V264VideoType.VideoTypeSI))) != null)
            {
                heartbeatStreamID = streamInfoMsg.StreamId;
            }
            // Check the next available for a non SI stream
            if ((streamInfoMsg = mStreamInfoMsgs.FirstOrDefault(x => (x is Comms_VideoStreamInfoMsg) && (((Comms_VideoStreamInfoMsg)x).VideoType != V264VideoType.VideoTypeSI))) != null)
            {
                heartbeatStreamID = streamInfoMsg.StreamId;
            }
            // If no video stream just check for audio stream
            if (!heartbeatStreamID.HasValue)
            {
                if ((streamInfoMsg = mStreamInfoMsgs.FirstOrDefault(x => (x is Comms_AudioStreamInfoMsg))) != null)
                {
                    heartbeatStreamID = streamInfoMsg.StreamId;
                }
            }
            // Tell the encoder about which stream heartbeats should be tracked
            mEncoder.HeartbeatStreamId = heartbeatStreamID;
        }

        private void TriggerPlayersToDoAdditionalRunActions()
        {
            try
            {
                // The loop takes no lock. Any exception from the enumeration or from a player's
                // actions is swallowed and ends the loop, so the players after it are skipped.
                foreach (PlayerConnection playerConnection in mClientQueuePositions.Keys)
                {
                    if (playerConnection != null)
                    {
                        playerConnection.TriggerAdditionalRunActions();
                    }
                }
            }
            catch
            {
            }
        }

        #endregion Private_Methods
    }
}
