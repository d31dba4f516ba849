/*
 * The encoder half of the stream. SetEncoder is called when an encoder connection names this
 * stream; it hooks that connection's events, records its address, and on the change to Connected
 * does the one-time connect work. EncoderDisconnected resets the stream only when the disconnect
 * comes from the current encoder, so a stale connection cannot tear down its replacement.
 * ProcessEncoderVB20Msg is the single entry for VB20 messages. Some go to dedicated handlers; the
 * software version, IP address, channel status and playback file messages are cached in V2 form
 * and forwarded; the rest go to the players unchanged. The cached fields and mEncoder are shared
 * with the rest of the class.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Timers;
using Melledor.StreamingServer.CommsMessages;
using Melledor.StreamingServer.CommsMessages.Encoder;
using Melledor.StreamingServer.CommsMessages.VB20;

namespace Melledor.StreamingServer.V264
{
    /// <summary>
    /// The encoder side of the stream: attaching and detaching the encoder connection, its
    /// permissions, and the VB20 messages it sends.
    /// </summary>
    internal partial class V264LiveStream : Stream
    {
        /// <summary>
        /// Created on the first change to Connected when GPS2TCP is enabled and a port is set. It
        /// is not created again while one exists.
        /// </summary>
        private GPS2TCPManager _gps2tcpManager;

        public SIBehaviour SIBehaviour
        {
            get { return mSiBehaviour; }
        }

        #region Encoder attach

        /// <summary>
        /// Attaches the encoder connection that named this stream. A different encoder already
        /// attached is dropped first; the same one is re-hooked once.
        /// </summary>
        internal void SetEncoder(V264EncoderConnection encoder)
        {
            if (encoder == null)
            {
                return;
            }
            // Read outside the lock and compared by reference, so the same connection attaching
            // twice is not reset.
            V264EncoderConnection previous = mEncoder;
            if (previous != null && !ReferenceEquals(previous, encoder))
            {
                // Reset runs outside _lockObject, before the new encoder is stored.
                Reset(true);
            }

            bool connected = false;
            Globals.MyLock(_lockObject, "_lockObject", () =>
            {
                // An unsubscribe of a handler that is not attached does nothing, so removing
                // before adding leaves exactly one subscription; a re-attached connection would
                // otherwise deliver each message twice.
                encoder.Disconnected -= EncoderDisconnected;
                encoder.MessageReceived -= EncoderMessageReceived;
                encoder.Disconnected += EncoderDisconnected;
                encoder.MessageReceived += EncoderMessageReceived;
                mEncoder = encoder;
                if (!ReferenceEquals(previous, encoder))
                {
                    // A new encoder has not been asked to start sending yet.
                    mSentStartSendingMsg = false;
                }

                // An IPv4 encoder on a dual-mode listener arrives as an IPv4-mapped IPv6 address;
                // mapping it back gives the plain dotted form that is stored and shown.
                IPAddress address = encoder.IPEndPoint?.Address;
                if (address != null && address.IsIPv4MappedToIPv6)
                {
                    address = address.MapToIPv4();
                }
                // With no endpoint the current address becomes empty, and the stored last address
                // is overwritten with it as well.
                _encoderIpAddress = address?.ToString() ?? "";
                LastStoredEncoderIPAddress = _encoderIpAddress;

                // True only on the change into Connected. An encoder attaching while the stream is
                // already Connected skips the connect work below.
                connected = StreamState != StreamState.Connected;
                if (connected)
                {
                    StreamState = StreamState.Connected;
                }
            });

            // Saving, event checks, GPS2TCP start and email run outside _lockObject.
            if (connected)
            {
                LastConnected = DateTime.Now;
                ConfigManager.Instance().SaveVolatile();
                CheckEventConnect();
                if (Properties.Settings.Default.GPS2TCPEnable && GPS2TCPPort != 0 && _gps2tcpManager == null)
                {
                    _gps2tcpManager = new GPS2TCPManager(GPS2TCPPort, Name);
                    _gps2tcpManager.Start();
                }
                if (NotifyEncoderConnections)
                {
                    SendNotificationEmail(string.Format("{0} - Encoder connected", Name), string.Format("Encoder connected ({0}) from {1}", Name, _encoderIpAddress));
                }
            }
        }

        /// <summary>
        /// Runs once the encoder has reported its licence type (ENCODER_INFO): a type that does
        /// not fit the stream's licence gets INVALID_LICENSE (no type yet, 0, waits for the XML
        /// message); the encoder is then told its permissions.
        /// </summary>
        private void SetEncoderPartTwo(V264EncoderConnection encoder)
        {
            // A call for a connection that is no longer the attached encoder is ignored.
            if (encoder == null || !ReferenceEquals(encoder, mEncoder))
            {
                return;
            }
            // An error is sent, and permissions are not, when a type has been reported and either
            // the stream's licence type is AutoAdd or CheckLicence rejects the reported type.
            // While the reported type is None this check is skipped and permissions are sent.
            if (mLicenceTypeFromEncoder != Communication.LicenceType.None && (EncoderLicenceType == EncoderLicenceType.AutoAdd || !CheckLicence(mLicenceTypeFromEncoder)))
            {
                Program.Trace(TraceLevel.Warning, "E#({0}) Encoder licence type {1} does not fit {2}", Name, mLicenceTypeFromEncoder, EncoderLicenceType);
                SafeSendToEncoder(new Comms_ErrorMsg(ErrorCode.INVALID_LICENSE));
                return;
            }
            SendEncoderPermissionsMessage();
        }

        private void EncoderDisconnected(object sender, EventArgs e)
        {
            // Disconnects from a replaced connection are ignored, so they cannot reset the stream
            // that a newer encoder now feeds.
            if (!ReferenceEquals(sender, mEncoder))
            {
                return;
            }
            Reset(true);
            if (NotifyEncoderConnections)
            {
                SendNotificationEmail(string.Format("{0} - Encoder disconnected", Name), string.Format("Encoder disconnected ({0})", Name));
            }
        }

        /// <summary>
        /// The attached encoder's address, or the last one stored when none is attached.
        /// </summary>
        internal string GetEncoderIPAddress()
        {
            // Read once into a local, so the test and the returned value see the same address.
            string address = _encoderIpAddress;
            return string.IsNullOrEmpty(address) ? LastStoredEncoderIPAddress : address;
        }

        /// <summary>
        /// Tells the encoder whether it holds an LUI licence.
        /// </summary>
        internal void SendEncoderPermissionsMessage()
        {
            SafeSendToEncoder(new Comms_EncoderPermissions(LUI_Licenced));
        }

        /// <summary>
        /// Re-sends the LUI licence to an attached LUI-licenced encoder, and records that it was
        /// sent.
        /// </summary>
        internal void SendLuiLicencingIfRequired()
        {
            // The && chain stops early: nothing is sent unless the stream is LUI-licenced, and the
            // config is updated only when the send succeeded and the licence is not already
            // recorded as sent.
            if (LUI_Licenced && SafeSendToEncoder(new Comms_EncoderPermissions(true)) && !LUI_LicenceHasBeenSentTurnedOn)
            {
                ConfigManager.Instance().UpdateV264LiveStreamEncoderLicenceSent(Guid, true);
            }
        }

        /// <summary>
        /// Socket tunnels run through the encoder: once none is attached, their references are
        /// dropped.
        /// </summary>
        private void _encoderSocketTunnelCheckTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Once no encoder is attached, the tunnel references are cleared under their own lock
            // and the timer is disabled.
            if (mEncoder == null)
            {
                Globals.MyLock(_socketTunnelReferenceLock, "_socketTunnelReferenceLock", () =>
                {
                    _socketTunnelReferencs.Clear();
                });
                _encoderSocketTunnelCheckTimer.Enabled = false;
            }
        }

        #endregion

        #region Encoder VB20

        /// <summary>
        /// Routes a VB20 message from the encoder to its handler. Status messages without one are
        /// cached (in their V2 form where the encoder sent V1) and sent to the players; any other
        /// type goes to the players unchanged.
        /// </summary>
        private void ProcessEncoderVB20Msg(Comms_VB20Msg vb20Msg)
        {
            if (vb20Msg == null) return;

            switch (vb20Msg.VB20Type)
            {
                case VB20Type.AlarmInputStatus:
                    ProcessAlarmInputStatus(vb20Msg);
                    break;
                case VB20Type.AlarmOutputStatus:
                    ProcessAlarmOutputStatus(vb20Msg);
                    break;
                case VB20Type.AudioRecordingStatus:
                    ProcessAudioRecordingStatus(vb20Msg);
                    break;
                case VB20Type.JpgRecordingStatus:
                    ProcessJpgRecordingStatus(vb20Msg);
                    break;
                case VB20Type.CardStatus:
                    ProcessCardStatus(vb20Msg);
                    break;
                case VB20Type.DataFileListing:
                    ProcessDataFileListingResponse(vb20Msg);
                    break;
                case VB20Type.DataFile:
                    ProcessDataFileResponse(vb20Msg);
                    break;
                case VB20Type.GPS:
                    ProcessGPS(vb20Msg);
                    break;
                case VB20Type.GetConfigFile:
                    ProcessGetConfigFileResponse(vb20Msg);
                    break;
                case VB20Type.SetConfigFile:
                    ProcessSetConfigFileResponse(vb20Msg);
                    break;
                case VB20Type.DataFileCount:
                    ProcessDataFileCountResponse(vb20Msg);
                    break;
                case VB20Type.AudioOutFileListing:
                    ProcessAudioOutFileListingResponse(vb20Msg);
                    break;
                case VB20Type.AudioOutputStatus:
                    ProcessAudioOutputStatus(vb20Msg);
                    break;
                case VB20Type.DataFileFullListing:
                    ProcessDataFileFullListingResponse(vb20Msg);
                    break;
                case VB20Type.VideoRecordingStatus:
                    ProcessVideoRecordingStatus(vb20Msg);
                    break;
                case VB20Type.AlarmEventStatus:
                    ProcessEncoderAlarmEventStatus(vb20Msg);
                    break;
                case VB20Type.AlarmEvent:
                    ProcessAlarmEvent(vb20Msg);
                    break;
                case VB20Type.AlarmEventLog:
                    ProcessAlarmEventLogResponse(vb20Msg);
                    break;
                case VB20Type.NetworkStatus:
                    ProcessNetworkStatus(vb20Msg);
                    break;
                case VB20Type.FreezeBuffer:
                    ProcessFreezeBufferResponse(vb20Msg);
                    break;
                case VB20Type.RawImage:
                    ProcessRawImageResponse(vb20Msg);
                    break;
                case VB20Type.SoftwareVersion:
                    // A V1 message is rebuilt as V2 with this stream's Name added, and a V2
                    // message is kept as is. Any other class gives null, which is cached and which
                    // Send then skips. The three cases below work the same way.
                    Comms_SoftwareVersionVB20MsgV1 softwareVersionV1 = vb20Msg as Comms_SoftwareVersionVB20MsgV1;
                    _lastSoftwareVersionMsg = softwareVersionV1 != null ? new Comms_SoftwareVersionVB20MsgV2(Name, softwareVersionV1.SoftwareVersion, softwareVersionV1.ID) : vb20Msg as Comms_SoftwareVersionVB20MsgV2;
                    Send(_lastSoftwareVersionMsg);
                    break;
                case VB20Type.IPAddress:
                    Comms_IPAddressVB20MsgV1 ipAddressV1 = vb20Msg as Comms_IPAddressVB20MsgV1;
                    _lastIPAddressMsg = ipAddressV1 != null ? new Comms_IPAddressVB20MsgV2(Name, ipAddressV1.Address, ipAddressV1.ID) : vb20Msg as Comms_IPAddressVB20MsgV2;
                    Send(_lastIPAddressMsg);
                    break;
                case VB20Type.ChannelStatus:
                    Comms_ChannelStatusVB20MsgV1 channelStatusV1 = vb20Msg as Comms_ChannelStatusVB20MsgV1;
                    _lastChannelStatusMsg = channelStatusV1 != null ? new Comms_ChannelStatusVB20MsgV2(Name, channelStatusV1.ChannelStatusList, channelStatusV1.ID) : vb20Msg as Comms_ChannelStatusVB20MsgV2;
                    Send(_lastChannelStatusMsg);
                    break;
                case VB20Type.PlaybackFile:
                    Comms_PlaybackFileVB20MsgV1 playbackFileV1 = vb20Msg as Comms_PlaybackFileVB20MsgV1;
                    _lastPlaybackFileMsg = playbackFileV1 != null ? new Comms_PlaybackFileVB20MsgV2(Name, playbackFileV1.Filename, playbackFileV1.ID) : vb20Msg as Comms_PlaybackFileVB20MsgV2;
                    Send(_lastPlaybackFileMsg);
                    break;
                case VB20Type.TriggeredEvent:
                    // Only V1 triggered events are forwarded, after being stamped with this
                    // stream's Guid; other versions are dropped.
                    Comms_TriggeredEventVB20MsgV1 triggeredEvent = vb20Msg as Comms_TriggeredEventVB20MsgV1;
                    if (triggeredEvent != null)
                    {
                        triggeredEvent.EncoderId = Guid;
                        PlayerConnectionManager.Instance.SendMessageFromStream(this, triggeredEvent, false, true, false);
                    }
                    break;
                default:
                    // Types with no case of their own are forwarded to the players unchanged and
                    // not cached.
                    PlayerConnectionManager.Instance.SendMessageFromStream(this, vb20Msg);
                    break;
            }
        }

        /// <summary>
        /// V1/V2 input statuses are cached as the last status; V4 ones per input, so a player
        /// joining later gets each input's latest status.
        /// </summary>
        private void ProcessAlarmInputStatus(Comms_VB20Msg vb20Msg)
        {
            // Messages of other versions are not cached but are still forwarded below.
            switch (vb20Msg.Version)
            {
                case Comms_VB20MsgV1.MESSAGE_VERSION:
                case Comms_VB20MsgV2.MESSAGE_VERSION:
                    _lastAlarmInputStatusVB20MsgV2 = vb20Msg;
                    break;
                case Comms_VB20MsgV4.MESSAGE_VERSION:
                    Comms_AlarmInputStatusVB20MsgV4 msgV4 = vb20Msg as Comms_AlarmInputStatusVB20MsgV4;
                    if (msgV4 != null)
                    {
                        Globals.MyLock(_lastAlarmInputStatusMsgList, "_lastAlarmInputStatusMsgList", () =>
                        {
                            // Keyed by input id, so a new status replaces the earlier one for the
                            // same input.
                            _lastAlarmInputStatusMsgList[msgV4.AlarmInputId] = msgV4;
                        });
                    }
                    break;
            }
            PlayerConnectionManager.Instance.SendMessageFromStream(this, vb20Msg);
            // Input statuses also go to Titan, but only when the stream's outputs are enabled and
            // Titan is enabled in the settings.
            if (EnableOutputs && Properties.Settings.Default.TitanEnable)
            {
                TitanManager.Instance.Send(vb20Msg);
            }
        }

        /// <summary>
        /// Sends a message from this stream to its players; null sends nothing.
        /// </summary>
        private void Send(ICommsMessage msg)
        {
            // Anything that is not a Comms_CommsMsg, null included, is dropped here.
            Comms_CommsMsg commsMsg = msg as Comms_CommsMsg;
            if (commsMsg != null)
            {
                PlayerConnectionManager.Instance.SendMessageFromStream(this, commsMsg);
            }
        }

        #endregion
    }
}
