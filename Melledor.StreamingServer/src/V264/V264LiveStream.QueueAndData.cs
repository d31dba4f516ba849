using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Xml;
using Melledor.Common;
using Melledor.StreamingServer.CommsMessages;
using Melledor.StreamingServer.CommsMessages.Encoder;
using Melledor.StreamingServer.CommsMessages.PassThrough;
using Melledor.StreamingServer.CommsMessages.VB20;
using Melledor.StreamingServer.Utility;
using static Melledor.StreamingServer.Utility.RollingDataBuffer;
using Melledor.StreamingServer.PTZ;
using Melledor.StreamingServer.Udp;
using Melledor.StreamingServer;

namespace Melledor.StreamingServer.V264
{
    internal partial class V264LiveStream : Stream
    {
        private QueuePosition JoinQueue(PlayerConnection pc)
        {
            // Returns null when the stream is not ready for players. A returned position may have
            // no frame yet (HasPosition false).
            QueuePosition returnQp = null;

            //// Make sure system is ready, we have all the data to play
            if (this.mReadyForPlayers == true)
            {
                //// Add the connection to the PttSessionManager
                if (this.mPttSessionManager != null)
                {
                    this.mPttSessionManager.AddPlayerConnection(pc);
                }

                // Put the player on a different join behaviour
                if (this.mDataQueue.EntryBehaviour == EntryBehaviour.EntryPointNotRequired)
                {
                    // In these modes a player that cannot start from a buffered frame asks the
                    // encoder for a fresh SI.
                    switch (this.mSiBehaviour)
                    {
                        case SIBehaviour.AlwaysCheckBuffer:
                            // This is the DEFAULT (as it's always been)
                            // Make the user start at any buffer frame
                            returnQp = this.mDataQueue.CreateQueuePosition();

                            // If that fails, request an SI
                            if (!returnQp.HasPosition)
                            {
                                // Send to encoder
                                this.SafeSendToEncoder(new Comms_SIRequestMsg());
                            }

                            break;

                        case SIBehaviour.DontCheckBuffer:
                            // This mimics handling play stream.
                            // Send to encoder
                            this.SafeSendToEncoder(new Comms_SIRequestMsg());

                            // Wait until the next time we get a SI Entry Point
                            returnQp = this.mDataQueue.CreateQueuePosition(EntryMode.WaitForNextEntryPoint);

                            break;

                        case SIBehaviour.DontCheckBufferWhenOnDemand:
                            // This will fail to join when NO SI already in the buffer AND
                            // the Streaming capability is OnDemand (complete standby)
                            if (this.mSiInterval == 0)
                            {
                                // Don't Check Buffer - On Demand!
                                // This is the mimic handling play.
                                // Send to encoder
                                this.SafeSendToEncoder(new Comms_SIRequestMsg());

                                // Wait until the next time we get a SI Entry Point
                                returnQp = this.mDataQueue.CreateQueuePosition(EntryMode.WaitForNextEntryPoint);
                            }
                            else
                            {
                                // Check Buffer - Already Streaming!
                                // This is the DEFAULT (as it's always been)
                                // Make the user start at any buffer frame
                                returnQp = this.mDataQueue.CreateQueuePosition();
                            }

                            break;
                    }
                }
                else
                {
                    returnQp = this.mDataQueue.CreateQueuePosition();
                }
            }

            return returnQp;
        }

        private void Reset()
        {
            this.Reset(true);
        }

        private void Reset(bool disconnect)
        {
            // The tunnel check timer is enabled before any state is cleared, on both disconnect
            // and reset.
            this._encoderSocketTunnelCheckTimer.Enabled = true;

            List<QueuePosition> toRemove = null;

            Globals.MyLock( this._lockObject, "_lockObject", delegate
            {
                if (disconnect)
                {
                    this._encoderResetState = EncoderResetState.Resetting;
                    this._encoderVersion = new System.Version();
                }

                this._playerConnectionResetState = PlayerConnectionResetState.Resetting;

                this.mLicenceTypeFromEncoder = 0;

                this.mReadyForPlayers = false;
                this.mPacketDataMsgFormat = PacketDataMsgFormat.Unknown;

                //// Set the encoder type to unknown
                this.mEncoderType = EncoderType.Unknown;

                this.mStreamInfoMsgs.Clear();
                this.mSiInits.Clear();
                this.mStreamTypes.Clear();
                this.mSiInterval = -1;
                this.mPlayStreamId = -1;

                // Clear returns the positions that are no longer valid. They are detached after
                // _lockObject is released, because QueuePostionToBeRemoved takes
                // _mClientQueuePositionsLock and calls into player connections.
                toRemove = this.mDataQueue.Clear();
            });
            this.QueuePostionToBeRemoved(toRemove);

            // The connections are copied under the lock and detached outside it, because
            // ForceDetachFromStream may change mClientQueuePositions while it is being enumerated.
            List<PlayerConnection> connections = new List<PlayerConnection>();
            Globals.MyLock(this._mClientQueuePositionsLock, "_mClientQueuePositionsLock", delegate
            {
                foreach (KeyValuePair<PlayerConnection, QueuePosition> pair in this.mClientQueuePositions)
                {
                    if (pair.Key != null)
                        connections.Add(pair.Key);
                }
            });


            //// Check to see if we have a disconnect due to Read Time Out and Event for the disconnect
            this.CheckEventDisconnect(this.mEncoder != null ? this.mEncoder.RecieveTimeOut : false);

            foreach (PlayerConnection pc in connections)
            {
                pc.ForceDetachFromStream(this);

            }

            Globals.MyLock(this._lockObject, "_lockObject", delegate
            {
                this._playerConnectionResetState = PlayerConnectionResetState.Nothing;

                this.mDataQueue.EntryBehaviour = EntryBehaviour.EntryPointNotRequired;

                Globals.MyLock(this._ptzTranslatorLock, "_ptzTranslatorLock", delegate
                {
                    if(this._ptzTranslator != null)
                    {
                        this._ptzTranslator.MessageEvent -= PtzTranslator_MessageEvent;
                        this._ptzTranslator.Uninit();
                        this._ptzTranslator = null;
                    }
                });


                this._lastPlaybackFileMsg = null;
                this._lastChannelStatusMsg = null;
                this._lastSoftwareVersionMsg = null;
                this._lastNetworkStatusMsg = null;
                this._lastAudioOutputStatusMsg = null;
                this._lastCardStatusMsg = null;
                this._lastVideoRecordingStatusMsg = null;
                this._lastJpgRecordingStatusMsg = null;
                this._lastAudioRecordingStatusMsg = null;
                this._lastAlarmInputStatusVB20MsgV2 = null;
                Globals.MyLock(this._lastAlarmInputStatusMsgList, "_lastAlarmInputStatusMsgList", delegate
                {
                    this._lastAlarmInputStatusMsgList.Clear();
                });
                this._lastAlarmOutputStatusMsgV2 = null;
                Globals.MyLock(this._lastAlarmOutputStatusMsgList, "_lastAlarmOutputStatusMsgList", delegate
                {
                    this._lastAlarmOutputStatusMsgList.Clear();
                });
                this._lastAlarmEventStatusMsg = null;
                this._lastCapabilitiesResponseMsg = null;
                this._lastProfileOptionsMsg = null;
                this._lastDataSaverPtMsg = null;
                this._lastCycleInputOptionsMsg = null;
                this._lastStreamTextPtMsg = null;
                this._lastSignalStrengthResponseMsg = null;
                this._lastEncryptionStatusOrSetMsgV2 = null;
                this._lastSocketTunnelServicesMsgV1 = null;
                this._lastSocketTunnelServicesMsgV2 = null;
                this._lastCCUIDPtMsgV1 = null;
                this._signalStrengthRequestSent = false;
                Globals.MyLock(this._imageRequests, "_imageRequests", delegate
                {
                    this._imageRequests.Clear();
                });

                this.EncryptionStatus = EncryptionStatusEnum.Unknown;
                this.PublicKeyFileName = string.Empty;
                this.EncryptionKeyID = string.Empty;
                this.EncryptionKeyIdentity = string.Empty;

                Globals.MyLock(this._inputSnapshotRequests, "_inputSnapshotRequests", delegate
                {
                    foreach (var item in this._inputSnapshotRequests)
                    {
                        foreach (var playerConnection in item.Value)
                        {
                            try
                            {
                                // Each pending snapshot requester gets a response with null data,
                                // so it is not left waiting after the reset.
                                playerConnection.SendToClient(new Comms_InputSnapshotResPtMsgV1(item.Key, null));
                            }
                            catch (Exception) {} // No clients to send a message to
                        }
                    }
                    this._inputSnapshotRequests.Clear();
                });

                Globals.MyLock(this._dataFileCountRequests, "_dataFileCountRequests", delegate
                {
                    this._dataFileCountRequests.Clear();
                });
                Globals.MyLock(this._dataFileListingRequests, "_dataFileListingRequests", delegate
                {
                    this._dataFileListingRequests.Clear();
                });
                Globals.MyLock(this._dataFileFullListingRequests, "_dataFileFullListingRequests", delegate
                {
                    this._dataFileFullListingRequests.Clear();
                });
                Globals.MyLock(this._getConfigFileRequests, "_getConfigFileRequests", delegate
                {
                    this._getConfigFileRequests.Clear();
                });
                // File requests survive an encoder reset and are cleared only on a real
                // disconnect.
                if (disconnect)
                {
                    Globals.MyLock(this._dataFileRequests, "_dataFileRequests", delegate
                    {
                        this._dataFileRequests.Clear();
                    });
                }
                Globals.MyLock(this._freezeBufferRequests, "_freezeBufferRequests", delegate
                {
                    this._freezeBufferRequests.Clear();
                });
                Globals.MyLock(this._rawImageRequests, "_rawImageRequests", delegate
                {
                    this._rawImageRequests.Clear();
                });
                Globals.MyLock(this._alarmEventLogRequests, "_alarmEventLogRequests", delegate
                {
                    this._alarmEventLogRequests.Clear();
                });
                Globals.MyLock(this._eventsLogRequests, "_eventsLogRequests", delegate
                {
                    this._eventsLogRequests.Clear();
                });

                if (disconnect)
                {
                    // ULTRA IMPORTANT!
                    // We only want to recreate the pttSessionManager and detach the encoder if we disconnected
                    // We do not want to do this for ENCODER RESETS as this causes live streams to ERRORED on reset
                    // There could be a time later when we do envisage wanting to this, but we aren't now

                    //// Zero the Ptt Session Manager
                    if (this.mPttSessionManager != null)
                    {
                        this.mPttSessionManager.Clear();
                        this.mPttSessionManager = null;
                    }
                    ////Create a new mPttSessionManager
                    this.mPttSessionManager = new PttSessionManager(this);

                    // Stop the encoder if we have one
                    // Do this here, so we don't overlap with the Recorder Stop
                    V264EncoderConnection encoder = null;

                    if (this.mEncoder != null)
                    {
                        // Detach the encoder from us - zero the pointer immediately (this fixes issue that we were reseting the wrong encoder)
                        encoder = this.mEncoder;
                        // mEncoder is set to null before the encoder is stopped, so
                        // SafeSendToEncoder and later resets no longer reach this connection.
                        this.mEncoder = null;
                        this._encoderIpAddress = "";
                    }

                    if (encoder != null)
                    {
                        // Release UDP socket
                        UdpSessionManager.Release(encoder);

                        // Unhooked before Stop, so the stop does not raise EncoderDisconnected
                        // back into this stream.
                        encoder.Disconnected -= this.EncoderDisconnected;
                        encoder.MessageReceived -= this.EncoderMessageReceived;

                        if (encoder.IsRunning() == true)
                        {
                            // Stop runs on the thread pool so that _lockObject is not held while
                            // it runs. _encoderResetState goes back to Nothing only after the stop
                            // finishes.
                            ThreadPool.QueueUserWorkItem(
                                delegate (object o)
                                {
                                    encoder.Stop();
                                    Program.Trace(TraceLevel.Info, "E#(0x{0} {1}) Disconnected  {2}", encoder.ShortId, encoder.StreamName, this.SafeEncoderAddress(encoder));
                                    this._encoderResetState = EncoderResetState.Nothing; // Set our own reset state - something has finished it's reset proceedure!
                                });
                        }
                        else
                        {
                            this._encoderResetState = EncoderResetState.Nothing; // Set our own reset state - something has finished it's reset proceedure!
                        }
                    }

                    this._encoderMachinePlatform = "";
                    this._encoderMachineID = "";
                }

                // Change our capabilities
                this.SupportsSnapshot = false;
                this.SuportsSignalStrength = false;

                this.EncryptionString = "None";

                // (Re)start the recorder
                if (this.StreamState != StreamState.CantRun && this.StreamState != StreamState.Errored && disconnect)
                {
                    this.StreamState = StreamState.Running;
                }

                this.DestroyRecorder();
            });
        }

        private void CheckEventConnect()
        {
            //send event trigger to server
            Comms_TriggeredEventVB20MsgV1 triggeredEventV1 = new Comms_TriggeredEventVB20MsgV1(DateTime.Now, TriggeredEventTypes.EncoderConnect, "1", "", "", this.Name, 0);
            triggeredEventV1.EncoderId = this.Guid;
            triggeredEventV1.UpdateTime(triggeredEventV1.EventTime, new System.TimeSpan(), System.TimeZoneInfo.Local.IsDaylightSavingTime(triggeredEventV1.EventTime) ? 1 : 0);
            triggeredEventV1.WriteDataToInternal();

            //we dont want to raise this event if we have a disconnect event waiting to be triggered
            bool cancelConnect = false;
            Globals.MyLock(this._connectDisconnectEventLock, "_connectDisconnectEventLock", delegate
            {
                // A pending disconnect together with this connect cancel each other out, so
                // viewers see no event for a short drop.
                if(this._disconnectEvent != null)
                {
                    this._disconnectEvent = null;
                    cancelConnect = true;
                }
            });
            if (cancelConnect)
                return;

            PlayerConnectionManager.Instance.SendMessageFromStream(this, triggeredEventV1, false, true, false);
        }

        private void CheckEventDisconnect(bool recieveTimeOut)
        {
            //raise triggered event based on disconnect reason
            string symptomCode = "";
            if (recieveTimeOut)
            {
                //error in video stream, video impacted
                symptomCode = "Receive of data on server timed out, encoder disconnected";
            }

            //send event trigger to server, but not if the shutdown flag has been set, because we dont want to notify the server of disconnects due to shutdown
            Comms_TriggeredEventVB20MsgV1 triggeredEventV1 = new Comms_TriggeredEventVB20MsgV1(DateTime.Now, TriggeredEventTypes.EncoderDisconnect, "1", symptomCode, "", this.Name, 0);
            triggeredEventV1.EncoderId = this.Guid;
            triggeredEventV1.UpdateTime(triggeredEventV1.EventTime, new System.TimeSpan(), System.TimeZoneInfo.Local.IsDaylightSavingTime(triggeredEventV1.EventTime) ? 1 : 0);
            triggeredEventV1.WriteDataToInternal();

            Globals.MyLock(this._connectDisconnectEventLock, "_connectDisconnectEventLock", delegate
            {
                // Only the latest disconnect event is kept. A newer one replaces an earlier one
                // that has not been sent yet.
                this._disconnectEvent = triggeredEventV1; //need to check if re-connected before raising this event
                this._disconnectEventSetTime = DateTime.UtcNow;
            });

            // A new background thread is started for each disconnect, so Reset does not block
            // during the wait.
            new Thread(new ThreadStart(this.RunCheckEventDisconnect)) { IsBackground = true }.Start();
        }

        private void RunCheckEventDisconnect()
        {
            Comms_TriggeredEventVB20MsgV1 tempEvent = null;
            // Waits one check period, then looks again. If CheckEventDisconnect ran again in the
            // meantime, _disconnectEventSetTime is newer and this thread leaves the sending to the
            // later thread.
            Thread.Sleep(PROFILE_SWITCH_CHECK_PERIOD_IN_MILLI_SECONDS);

            bool cancelDisconnect = false;
            Globals.MyLock(this._connectDisconnectEventLock, "_connectDisconnectEventLock", delegate
            {
                //check if this disconnect event was replaced by a new event within the event detecting threshold
                if (DateTime.UtcNow - this._disconnectEventSetTime < new TimeSpan(0, 0, 0, 0, PROFILE_SWITCH_CHECK_PERIOD_IN_MILLI_SECONDS))
                {
                    cancelDisconnect = true;
                    return;
                }

                // CheckEventConnect clears _disconnectEvent when a reconnect happens within the
                // period, so a quick reconnect sends neither the disconnect nor the connect event.
                if(this._disconnectEvent != null)
                {
                    tempEvent = this._disconnectEvent;
                    this._disconnectEvent = null;
                }
            });
            if (cancelDisconnect)
                return;

            if (tempEvent != null)
                PlayerConnectionManager.Instance.SendMessageFromStream(this, tempEvent, false, true, false);
        }

        public bool _Internal_IsReadyForData()
        {
            // Return if we've got any video info messages
            if (this.mStreamInfoMsgs.Count == 0)
            {
                return false;
            }

            //// Return if we're still waiting for some video info messages
            if (this.mStreamInfoMsgs[0].StreamCount != this.mStreamInfoMsgs.Count)
            {
                return false;
            }

            // Check if we have a play and SI streams
            bool SiStreamTypeInIt = false;
            foreach (StreamTypes t in this.mStreamTypes.Values)
            {
                if (t == StreamTypes.VideoSI)
                {
                    SiStreamTypeInIt = true;
                    break;
                }
            }
            if (SiStreamTypeInIt == false)
            {
                // No SI - it's all on the play stream
                return true;
            }

            //// We're NOT ready if there are no init messages
            if (this.mSiInits.Count == 0 || this.mSiInits[0].SeqCount != this.mSiInits.Count)
            {
                return false;
            }

            // Otherwize, we're ready for players
            return true;
        }

        private void QueuePostionToBeRemoved(List<QueuePosition> qpList)
        {
            if (qpList == null)
                return;
            foreach (QueuePosition qp in qpList)
            {
                PlayerConnection pc = null;
                Globals.MyLock(this._mClientQueuePositionsLock, "_mClientQueuePositionsLock", delegate
                {
                    foreach (KeyValuePair<PlayerConnection, QueuePosition> p in this.mClientQueuePositions)
                    {
                        //find key value pair for given queue position based on reference
                        if (object.ReferenceEquals(p.Value, qp))
                        {
                            pc = p.Key;
                            return;
                        }
                    }
                });

                // lets not empty the queue position while we are looping through it!
                if (pc != null)
                {
                    //only set to null if pair still exists, and detach connection
                    try
                    {
                        Globals.MyLock(this._mClientQueuePositionsLock, "_mClientQueuePositionsLock", delegate
                        {
                            // Writing through the indexer can throw KeyNotFoundException if the
                            // pair is removed between the two locks; this case is caught and
                            // ignored.
                            this.mClientQueuePositions[pc] = null;
                        });
                    }
                    catch(KeyNotFoundException){}

                    // The connection is still detached even when its entry was already gone.
                    pc.ForceDetachFromStream(this);
                }
            }
        }

        private void AddData(Comms_PacketDataMsg msg)
        {
            try
            {
                // Data that arrives before the stream info and SI init messages are complete is
                // discarded, not buffered.
                if (this.mReadyForPlayers == true)
                {
                    StreamTypes dataType = StreamTypes.VideoPlay;

                    Globals.MyLock( this._lockObject, "_lockObject", delegate
                    {
                        // The indexer throws when the stream id is unknown. The catch below logs
                        // this and the message is dropped.
                        dataType = this.mStreamTypes[msg.StreamId];
                    });

                    switch (dataType)
                    {
                        case StreamTypes.Audio:
                            // Eqnueue Audio
                            List<QueuePosition> qpListAudio = this.mDataQueue.Enqueue(new PacketDataFrame(msg.TimeStamp, msg.StreamId, msg.Data));
                            QueuePostionToBeRemoved(qpListAudio);
                            break;

                        case StreamTypes.VideoPlay:
                            //// Make sure we don't queue old messages
                            msg = this.CheckPacketDataMsgFormat(msg);

                            // Eqnueue Video
                            List<QueuePosition> qpListPlay = this.mDataQueue.Enqueue(new PacketDataFrame(msg.TimeStamp, msg.StreamId, msg.Data));
                            QueuePostionToBeRemoved(qpListPlay);
                            break;

                        case StreamTypes.VideoSI:
                            msg = this.CheckPacketDataMsgFormat(msg);

                            // Enqueue SI
                            if (this.mPlayStreamId != -1)
                            {
                                // SI frames are queued as entry points under the play stream's id,
                                // so players join the play stream at an SI frame. Until
                                // mPlayStreamId is set, SI data is dropped.
                                List<QueuePosition> qpListSi = this.mDataQueue.EnqueueEntryPoint(new PacketDataFrame(msg.TimeStamp, (byte)this.mPlayStreamId, msg.Data));
                                QueuePostionToBeRemoved(qpListSi);
                            }
                            break;
                    }

                    Globals.MyLock( this._lockObject, "_lockObject", delegate
                    {
                        // (De)Compute the Recorders required state
                        if (this._isRecording == true)
                        {
                            // The recorder gets msg after any conversion, so for a stream with a
                            // 16-bit format it is given the rewritten MSB data.
                            this._recorder?.AddPacketData(msg);
                        }
                    });
                }
            }
            catch (Exception e)
            {
                Program.Trace(TraceLevel.Verbose, "E#({0}) AddData: {1}", this.Name, ExceptionHelper.GetString(e));
            }
        }

        private void AddData(Comms_RawFrameIdMsg msg)
        {
            try
            {
                if (this.mReadyForPlayers == true)
                {
                    bool isStreamType = false;
                    Globals.MyLock( this._lockObject, "_lockObject", delegate
                    {
                        // Only frame ids on the play stream are queued. An unknown stream id
                        // throws and is logged below.
                        if (this.mStreamTypes[msg.StreamId] == StreamTypes.VideoPlay)
                        {
                            isStreamType = true;
                        }
                    });

                    if (isStreamType == true)
                    {
                        // Eqnueue Video
                        List<QueuePosition> qpListPlay = this.mDataQueue.Enqueue(new FrameIdDataFrame(msg.TimeStamp, msg.StreamId, msg.FrameId));
                        QueuePostionToBeRemoved(qpListPlay);
                    }
                }
            }
            catch (Exception e)
            {
                Program.Trace(TraceLevel.Verbose, "E#({0}) AddRawData: {1}", this.Name, ExceptionHelper.GetString(e));
            }
        }

        /// <summary>
        /// Returns null only when the format is neither Unknown, LSB16Bit nor MSB32Bit.
        /// </summary>
        private Comms_PacketDataMsg CheckPacketDataMsgFormat(Comms_PacketDataMsg msg)
        {
            //// This function will return a null message if the data is not decodable as old
            Comms_PacketDataMsg convertedMsg = null;
            uint msbPosition = 0;

            switch (this.mPacketDataMsgFormat)
            {
                // The format is decided once, from the first non-empty play or SI message after a
                // Reset. Every later message is handled according to that decision.
                case PacketDataMsgFormat.Unknown:
                    // Empty data can't tell us the format - pass it on unchanged
                    if (msg.Data.Length == 0)
                    {
                        convertedMsg = msg;
                        break;
                    }

                    //// Check to see if we're MSB or LSB - iteritively
                    while (msbPosition < msg.Data.Length)
                    {
                        // Fewer than 4 bytes cannot hold another length prefix, so the scan stops
                        // here and the data is treated as the 16-bit format.
                        if (msbPosition + 4 > msg.Data.Length)
                        {
                            // Nothing more to decode!
                            break;
                        }
                        // Reads a 4-byte big-endian length prefix, then skips that many payload
                        // bytes. Example: bytes 00 00 00 03 followed by 3 payload bytes advance
                        // msbPosition from 0 to 7.
                        uint transportLength = (((uint)msg.Data[msbPosition + 0]) << 24) +
                            (((uint)msg.Data[msbPosition + 1]) << 16) +
                            (((uint)msg.Data[msbPosition + 2]) << 8) +
                            (((uint)msg.Data[msbPosition + 3]) << 0);
                        // A length past the end of the data is checked before it is added, so the
                        // unsigned sum cannot wrap round.
                        if (transportLength > msg.Data.Length - msbPosition - 4)
                        {
                            // Nothing left end of data!
                            break;
                        }
                        msbPosition += 4 + transportLength;
                        // Only an exact landing on the end of the data counts as the 32-bit MSB
                        // format. The first message that does so fixes mPacketDataMsgFormat until
                        // Reset sets it back to Unknown.
                        if (msbPosition == msg.Data.Length)
                        {
                            this.mPacketDataMsgFormat = PacketDataMsgFormat.MSB32Bit;
                            convertedMsg = msg; //if we matched, send the original message on to the rolling data buffer
                            break;
                        }
                    }
                    // If we reached end of data without triggering the message to process
                    // Then we have old legacy format
                    if (this.mPacketDataMsgFormat == PacketDataMsgFormat.Unknown)
                    {
                        // It's either MSB or LSB - but we don't want to process this message at this time
                        this.mPacketDataMsgFormat = PacketDataMsgFormat.LSB16Bit;

                        // Convert
                        convertedMsg = this.ConvertPacketDataMessage(msg);
                    }
                    break;

                // The incoming messages are definitely LSB 16 bit
                case PacketDataMsgFormat.LSB16Bit:
                    convertedMsg = this.ConvertPacketDataMessage(msg);
                    break;

                // The incoming messages are definitely MSB 32 bit
                case PacketDataMsgFormat.MSB32Bit:
                    convertedMsg = msg;
                    break;
            }

            return convertedMsg;
        }

        private Comms_PacketDataMsg ConvertPacketDataMessage(Comms_PacketDataMsg msg)
        {
            Comms_PacketDataMsg returnMsg;

            // LSB 16 bit - convert to MSB 32 Bit as we expect this elsewhere
            int msbPosition = 0;
            using (MemoryStream ms = new MemoryStream())
            {
                while ((msbPosition < msg.Data.Length))
                {
                    if (msbPosition + 2 > msg.Data.Length)
                    {
                        // Nothing more to decode!
                        break;
                    }
                    // Reads a 2-byte little-endian length. Example: bytes 05 01 give 5 + (1 << 8)
                    // = 261 payload bytes.
                    int transportLength = msg.Data[msbPosition + 0] + (((int)msg.Data[msbPosition + 1]) << 8);
                    // A length that runs past the end of the data stops the conversion. The
                    // trailing bytes are dropped, not copied.
                    if (msbPosition + 2 + transportLength > msg.Data.Length)
                    {
                        // Extra bytes at the end!
                        break;
                    }
                    // Rewrites the 16-bit little-endian length as a 32-bit big-endian length.
                    // Bytes 05 01 become 00 00 01 05, the layout the MSB scan in
                    // CheckPacketDataMsgFormat expects.
                    ms.WriteByte(0);
                    ms.WriteByte(0);
                    ms.WriteByte(msg.Data[msbPosition + 1]);
                    ms.WriteByte(msg.Data[msbPosition + 0]);
                    ms.Write(msg.Data, msbPosition + 2, transportLength);
                    msbPosition += 2 + transportLength;
                }
                ms.Flush();
                // A new message is built, keeping the StreamId and TimeStamp of the input. Data
                // that holds no complete record gives an empty payload.
                returnMsg = new Comms_PacketDataMsg(msg.StreamId, msg.TimeStamp, ms.ToArray());
            }

            return returnMsg;
        }


        public int IncomingBufferLen
        {
            get
            {
                return this.mDataQueue.MaxBufferLen;
            }
        }


        public override void RequestIntraFrame()
        {
            this.SafeSendToEncoder(new Comms_SIRequestMsg());
        }

        public override void SetEncryptionOnOff(bool isEncryptionOn)
        {
            this.SafeSendToEncoder(new Comms_EncryptionStatusOrSetMsgV1(isEncryptionOn ? EncryptionStatusEnum.On : EncryptionStatusEnum.Off, ""));
        }

        public override void SetEncryptionPublicKey(string filename, byte[] keyfileData)
        {
            this.SafeSendToEncoder(new Comms_EncryptionPublicKeyChangeReqPtMsgV1(filename, keyfileData));
        }

        internal bool SafeSendToEncoder(Comms_CommsMsg msg)
        {
            // If we attach mEncoder to something, in here we can't get nulled!
            bool sent = false;
            if (msg != null)
            {
                // mEncoder is copied to a local first, because Reset can set it to null between
                // the check and the send. Returns false when there is no encoder or no message.
                V264EncoderConnection tempEncoder = this.mEncoder;	// Do this to prevent null pointer
                if (tempEncoder != null)
                {
                    tempEncoder.SendMessage(msg);
                    sent = true;
                }
            }

            return sent;
        }

        public override void SendMessage(Comms_CommsMsg msg)
        {
            this.SendMessage(null, msg);
        }

        // Send a message to the particular player - that is a time when the sent messages didn't go to everyone
        public override void SendMessage(PlayerConnection playerConnection, Comms_CommsMsg msg)
        {
            // Message types other than these three are ignored.
            switch (msg.MsgType)
            {
                case CommsMsgType.VB20_MSG:
                    this.ProcessPlayerVB20Message(playerConnection, msg as Comms_VB20Msg);
                    break;
                case CommsMsgType.ALERT_SERVER_MSG:
                    this.SafeSendToEncoder(msg);
                    break;
                case CommsMsgType.PASS_THROUGH_V2_MSG:
                    this.ProcessPlayerPassThroughMessage(playerConnection, msg as Comms_PassthroughMsg);
                    break;
            }
        }


        private void SendCapsMessage(Comms_CapabilitiesResPtMsgV1 capsMessage)
        {
            this.SendCapsMessage(null, capsMessage);
        }

        private void SendCapsMessage(PlayerConnection playerConnection, Comms_CapabilitiesResPtMsgV1 capsMessage)
        {
            //// This function will no longer be used for VW4.9
            if (capsMessage != null)
            {
                if (playerConnection != null)
                {
                    // Send message to this player
                    try
                    {
                        // Adjusts the last stored capabilities for each user's rights, not the
                        // capsMessage argument. A null result means nothing is sent to that
                        // player.
                        Comms_CapabilitiesResPtMsgV1 adjustedCaps = this.AdjustCapabilities(this._lastCapabilitiesResponseMsg, playerConnection.User);
                        if (adjustedCaps != null)
                        {
                            playerConnection.SendToClient(adjustedCaps);
                        }
                    }
                    catch { }
                }
                else
                {
                    Globals.MyLock(this._mClientQueuePositionsLock, "_mClientQueuePositionsLock", delegate
                    {
                        // Send message to everyone
                        foreach (KeyValuePair<PlayerConnection, QueuePosition> pair in this.mClientQueuePositions)
                        {
                            PlayerConnection p = pair.Key;
                            if (p != null)
                            {
                                try
                                {
                                    Comms_CapabilitiesResPtMsgV1 adjustedCaps = this.AdjustCapabilities(this._lastCapabilitiesResponseMsg, p.User);
                                    if (adjustedCaps != null)
                                    {
                                        p.SendToClient(adjustedCaps);
                                    }
                                }
                                catch { }
                            }
                        }
                    });
                }
            }
        }

        protected override void WriteXmlEx(XmlTextWriter tw)
        {
            tw.WriteStartElement("live");
            // Writes the buffer length and SI behaviour as integers inside a "live" element.
            tw.WriteElementString("incomingbufferlen", mDataQueue.MaxBufferLen.ToString());
            tw.WriteElementString("sibehaviour", ((int)this.mSiBehaviour).ToString());
            tw.WriteEndElement();
        }
    }
}
