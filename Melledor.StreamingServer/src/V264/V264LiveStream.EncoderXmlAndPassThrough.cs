/*
 * Handles messages that a live stream receives from its encoder, plus a few version-1 VB20
 * requests from player connections. The VB20 handlers return the message to pass on, or null.
 * ProcessEncoderXmlMsg reads the encoder's XML variable list to set the encoder type, platform and
 * machine ID. It then announces the type through ProcessEncoderPassThroughMsg and sends an
 * INVALID_LICENSE error unless the licence is accepted. ProcessEncoderPassThroughMsg branches on
 * PassthroughType: it caches the latest message of several kinds, answers pending snapshot
 * requests, rebuilds capabilities through a PTZ translator, and relays socket-tunnel frames to a
 * single player connection. Branches that do not return fall through to
 * SentToStreamingConnections; the shared request collections and the tunnel map are only touched
 * inside Globals.MyLock sections.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using Melledor.StreamingServer.CommsMessages.PassThrough;
using Melledor.StreamingServer.CommsMessages.Encoder;
using Melledor.StreamingServer.CommsMessages;
using CommsMessages = Melledor.StreamingServer.CommsMessages;
using System.ServiceProcess;
using System.Diagnostics;
using System.Net.Sockets;
using System.IO;
using Melledor.StreamingServer.Communication;
using Melledor.StreamingServer.V264.SocketTunnel;
using System.Drawing.Imaging;
using Melledor.StreamingServer.CommsMessages.VB20;

namespace Melledor.StreamingServer.V264
{
    internal partial class V264LiveStream : Stream
    {
        /// <summary>
        /// Returns the received message unchanged only when both arguments are non-null, Version is
        /// 1 and the message really is a Comms_AddBookmarkVB20MsgV1; in every other case it returns
        /// null.
        /// </summary>
        private CommsMessages.Comms_CommsMsg ProcessAddBookmark(PlayerConnection playerConnection, CommsMessages.VB20.Comms_VB20Msg vb20Msg)
        {
            CommsMessages.Comms_CommsMsg retval = null;

            if (vb20Msg != null && playerConnection != null)
            {
                if (vb20Msg.Version == 1)      // operation sent by client...  lets just pass it on..
                {
                    // The as cast yields null for a version-1 message of a different type, so such
                    // a message also ends in a null result.
                    CommsMessages.VB20.Comms_AddBookmarkVB20MsgV1 msg = vb20Msg as CommsMessages.VB20.Comms_AddBookmarkVB20MsgV1;

                    if (msg != null)
                    {
                        retval = msg;
                    }
                }
            }

            return retval;
        }

        /// <summary>
        /// Registers the request in _eventsLogRequests under a ushort ID, keeping the requesting
        /// connection with it. It then writes that ID into the message itself and returns the same
        /// object. The result is null unless both arguments are non-null, Version is 1 and the type
        /// matches.
        /// </summary>
        private CommsMessages.Comms_CommsMsg ProcessGetHistoricEvents(PlayerConnection playerConnection, CommsMessages.VB20.Comms_VB20Msg vb20Msg)
        {
            CommsMessages.Comms_CommsMsg retval = null;

            if (vb20Msg != null && playerConnection != null)
            {
                if (vb20Msg.Version == 1)      // operation sent by client...  lets just pass it on..
                {
                    CommsMessages.VB20.Comms_HistoricEventsReqVB20MsgV1 historicEvents = vb20Msg as CommsMessages.VB20.Comms_HistoricEventsReqVB20MsgV1;

                    if (historicEvents != null)
                    {
                        // Choosing a free ID and adding it happen inside one lock on the
                        // dictionary, so two concurrent requests cannot both pick the same key.
                        Globals.MyLock(this._eventsLogRequests, "_eventsLogRequests", () =>
                        {
                            // With an empty dictionary the ID is 0. Otherwise it is the lowest key
                            // from 0 upward not in use; for example, keys {0, 1, 3} give 2.
                            ushort id = 0;

                            if (_eventsLogRequests.Count > 0)
                            {
                                for (ushort i = 0; i < ushort.MaxValue; i++)
                                {
                                    if (!_eventsLogRequests.ContainsKey(i))
                                    {
                                        id = i;
                                        break;
                                    }
                                }
                            }

                            _eventsLogRequests.Add(id, new ClientVB20Request(playerConnection, vb20Msg));
                            // The ID is stamped onto the outgoing message, and the same ID keys
                            // the stored ClientVB20Request.
                            historicEvents.ID = id;
                            retval = historicEvents;
                        });
                    }
                }
            }

            return retval;
        }

        /// <summary>
        /// Same pattern as ProcessAddBookmark: the message is returned unchanged only for non-null
        /// arguments, Version 1 and the Comms_DeleteTriggeredEventsVB20MsgV1 type; otherwise the
        /// result is null.
        /// </summary>
        private CommsMessages.Comms_CommsMsg ProcessDeleteTriggeredEvents(PlayerConnection playerConnection, CommsMessages.VB20.Comms_VB20Msg vb20Msg)
        {
            CommsMessages.Comms_CommsMsg retval = null;

            if (vb20Msg != null && playerConnection != null)
            {
                if (vb20Msg.Version == 1)      // operation sent by client...  lets just pass it on..
                {
                    CommsMessages.VB20.Comms_DeleteTriggeredEventsVB20MsgV1 msg = vb20Msg as CommsMessages.VB20.Comms_DeleteTriggeredEventsVB20MsgV1;

                    if (msg != null)
                    {
                        retval = msg;
                    }
                }
            }

            return retval;
        }

        /// <summary>
        /// Any exception inside the try is swallowed, but the finally block still runs. So a parse
        /// failure, a missing message or a rejected licence all end with INVALID_LICENSE being sent
        /// to the encoder.
        /// </summary>
        private void ProcessEncoderXmlMsg(CommsMessages.Encoder.Comms_XmlMsg msg)
        {
            bool licenceAccepted = false;

            try
            {
                // The return happens inside the try, so licenceAccepted is still false and the
                // finally block sends the error even for a null message.
                if (msg == null)
                {
                    return;
                }

                XmlDocument doc = new XmlDocument();

                try
                {
                    doc.LoadXml(msg.XmlString);
                }
                catch
                {
                    // Second attempt after collapsing doubled quotes, for example value=""x""
                    // becomes value="x". If this parse also fails, the exception reaches the outer
                    // catch and the error is sent.
                    doc.LoadXml(msg.XmlString.Replace("\"\"", "\""));
                }

                // em is reused for every lookup. The type checks run in the order ANDROID_LICENCE,
                // LICENCE, IMEI, and the first one found decides; if none is present, mEncoderType
                // keeps its earlier value.
                XmlNode em;

                //* try a android licence first...
                if ((em = doc.SelectSingleNode("vars/var[@name = 'ANDROID_LICENCE']/@value")) != null)
                {
                    this.mEncoderType = EncoderType.Android;

                    if ((em = doc.SelectSingleNode("vars/var[@name='make']/@value")) != null)
                    {
                        string encoderMake = em.InnerText;
                    }

                    if ((em = doc.SelectSingleNode("vars/var[@name='model']/@value")) != null)
                    {
                        string encoderModel = em.InnerText;
                    }

                    // The licence read from the encoder is set to Android only when it is None or
                    // already Android; any other licence type is kept.
                    if (mLicenceTypeFromEncoder == LicenceType.None || mLicenceTypeFromEncoder == LicenceType.Android)
                    {       // upgrade to android if no licence
                        mLicenceTypeFromEncoder = LicenceType.Android;
                    }
                }
                else if ((em = doc.SelectSingleNode("vars/var[@name = 'LICENCE']/@value")) != null)
                {
                    this.mEncoderType = EncoderType.Melledor;
                }
                else if ((em = doc.SelectSingleNode("vars/var[@name = 'IMEI']/@value")) != null)
                {
                    // An IMEI variable marks the encoder as VB20, and each such config resets
                    // these two flags.
                    this.mEncoderType = EncoderType.VB20;

                    _vb20BlankIntraStreamOneHack = true;
                    _receivedPacketDataMessage = false;
                }

                if ((em = doc.SelectSingleNode("vars/var[@name = 'PLATFORM']/@value")) != null)
                {       // get the platform on the encoder..
                    // Value on the selected attribute node gives the attribute's text.
                    _encoderMachinePlatform = em.Value;
                }

                // Cleared before the lookup, so a config without an ID variable leaves an empty
                // string rather than an ID from an earlier config.
                _lastencoderMachineIDFromConfig = string.Empty;
                if ((em = doc.SelectSingleNode("vars/var[@name = 'ID']/@value")) != null)
                {       // keep the machine ID sent by the encoder in the config..
                    _lastencoderMachineIDFromConfig = em.Value;
                }

                // The type is fed through this stream's own pass-through handler. The EncoderType
                // branch there broadcasts it to players and then falls through to the streaming
                // connections.
                this.ProcessEncoderPassThroughMsg(new CommsMessages.PassThrough.Comms_EncoderTypePtMsgV1(this.Name, this.mEncoderType));


                // The licence counts as accepted only when EncoderLicenceType is not AutoAdd and
                // CheckLicence returns true; in any other case the finally block sends the error.
                if (this.EncoderLicenceType != EncoderLicenceType.AutoAdd && (this.CheckLicence(mLicenceTypeFromEncoder) == true))
                {
                    licenceAccepted = true;
                }
            }
            catch
            {
            }
            finally
            {
                if (licenceAccepted == false)
                {       // send err msg to encoder
                    this.SafeSendToEncoder(new Comms_ErrorMsg(ErrorCode.INVALID_LICENSE));
                }
            }            
        }

        /// <summary>
        /// Builds a tunnel disconnect frame with an empty payload, addressed to the encoder's
        /// socket with myID as the source. It is wrapped as a V1 or V2 socket-bytes message to
        /// match socketTunnelMessageVersion; any other version sends nothing.
        /// </summary>
        private void SendSafeDisconnectToEncoder(int encoderId, int myID, int serviceID, int socketTunnelMessageVersion)
        {
            SocketTunnelMessage s = new SocketTunnelMessage();
            s.TargetID = encoderId;
            s.MyID = myID;
            s.Command = (int)ConnectionMessageTypes.disconnect;
            s.ServiceNumber = serviceID;
            s.DataPayLoad = new byte[0];

            CommsMessages.Comms_CommsMsg tosend = null;

            if (socketTunnelMessageVersion == 1)
            {
                tosend = new CommsMessages.PassThrough.Comms_SocketBytesPtMsgV1(new List<byte>(s.GenerateDataForServerV1()));
            }

            if (socketTunnelMessageVersion == 2)
            {
                tosend = new CommsMessages.PassThrough.Comms_SocketBytesPtMsgV2(new List<byte>(s.GenerateDataForServerV2()));
            }

            if (tosend != null)
            {
                this.SafeSendToEncoder(tosend);
            }
        }


        /// <summary>
        /// Branches that return consume the message. The others fall through to
        /// SentToStreamingConnections at the end: ProfileOptions, EncoderType, CycleInputOptions,
        /// StreamText, DataSaver, CCUID, PreSet, Capabilities with a version other than 1,
        /// unmatched types, and SocketBytes when the tunnel lambda returns false.
        /// </summary>
        private void ProcessEncoderPassThroughMsg(CommsMessages.PassThrough.Comms_PassthroughMsg msg)
        {
            if (msg == null)
            {
                return;
            }

            if (msg.PassthroughType == PassthroughType.Capabilities)
            {
                if (msg.Version == 1)
                {       // PTZ capabilities
                    Comms_CapabilitiesResPtMsgV1 capsMessage = msg as Comms_CapabilitiesResPtMsgV1;

                    if (capsMessage != null)
                    {
                        // The translator is replaced on every version-1 capabilities message. The
                        // old one is unsubscribed before Uninit so its events no longer reach
                        // PtzTranslator_MessageEvent.
                        Globals.MyLock(_ptzTranslatorLock, "_ptzTranslatorLock", () =>
                        {
                            if (_ptzTranslator != null)
                            {
                                _ptzTranslator.MessageEvent -= new EventHandler<Melledor.StreamingServer.PTZ.ByteEventArgs>(PtzTranslator_MessageEvent);
                                _ptzTranslator.Uninit();
                                _ptzTranslator = null;
                            }

                            // Create can return null, and the code below handles both outcomes.
                            _ptzTranslator = Melledor.StreamingServer.PTZ.PTZTranslator.Create(capsMessage.PtzTranslation, capsMessage.PtzTranslationAddress, capsMessage.PtzTranslationMode);

                            if (_ptzTranslator != null)
                            {
                                _ptzTranslator.MessageEvent += new EventHandler<Melledor.StreamingServer.PTZ.ByteEventArgs>(PtzTranslator_MessageEvent);
                                _ptzTranslator.Init();
                            }

                            // For an ApecTranslator, the input list is replaced by six fixed
                            // camera entries, and the PTZ capabilities and selected input come
                            // from the translator rather than the encoder.
                            if (_ptzTranslator is Melledor.StreamingServer.PTZ.ApecTranslator)
                            {
                                CommsMessages.PassThrough.Comms_CapabilitiesResPtMsgV1.Input[] inputs = new Comms_CapabilitiesResPtMsgV1.Input[] 
                            {
                                new Comms_CapabilitiesResPtMsgV1.Input(1, "Camera 1"),
                                new Comms_CapabilitiesResPtMsgV1.Input(2, "Camera 2"),
                                new Comms_CapabilitiesResPtMsgV1.Input(3, "Camera 3"),
                                new Comms_CapabilitiesResPtMsgV1.Input(4, "Camera 4"),
                                new Comms_CapabilitiesResPtMsgV1.Input(5, "Camera 5"),
                                new Comms_CapabilitiesResPtMsgV1.Input(6, "Camera 6")
                            };

                                capsMessage = new Comms_CapabilitiesResPtMsgV1(capsMessage.Snapshot, capsMessage.SignalStrength, this._ptzTranslator.Capabilities, capsMessage.ProfileNames,
                                    capsMessage.SelectedProfileIndex, inputs, this._ptzTranslator.InputId, capsMessage.PtzTranslation, capsMessage.PtzTranslationAddress, capsMessage.PtzTranslationMode);
                            }
                            else
                            {
                                // PTZ capabilities come from the translator when one exists.
                                // Without one they come from the encoder's PTZ value, except for
                                // VB20 encoders, which get 0.
                                int ptz = 0;

                                if (_ptzTranslator != null)
                                {
                                    ptz = _ptzTranslator.Capabilities;
                                }
                                else if (mEncoderType != EncoderType.VB20)
                                {       // be VERY careful if this applies to what VB20 sends in!!!!
                                    ptz = capsMessage.PTZ;
                                }

                                capsMessage = new Comms_CapabilitiesResPtMsgV1(capsMessage.Snapshot, capsMessage.SignalStrength, ptz, capsMessage.ProfileNames,
                                      capsMessage.SelectedProfileIndex, capsMessage.Inputs, _ptzTranslator == null ? capsMessage.SelectedInputId : _ptzTranslator.InputId,
                                      capsMessage.PtzTranslation, capsMessage.PtzTranslationAddress, capsMessage.PtzTranslationMode, capsMessage.Auxiliaries);
                            }

                            // Base properties are updated and ConnectionManager is notified only
                            // when snapshot or signal-strength support actually changes, so
                            // repeated identical capabilities cause no notification.
                            if (SupportsSnapshot != capsMessage.Snapshot || SuportsSignalStrength != capsMessage.SignalStrength)
                            {
                                base.SupportsSnapshot = capsMessage.Snapshot;
                                base.SuportsSignalStrength = capsMessage.SignalStrength;

                                ConnectionManager.Instance.StreamCapabilitiesChanged(this);
                            }

                            // Cached so the rebuilt capabilities can be sent again later.
                            _lastCapabilitiesResponseMsg = capsMessage;
                        });
                    }

                    // Sent outside the lock. If the cast above failed, whatever was cached earlier
                    // is sent again.
                    this.SendCapsMessage(_lastCapabilitiesResponseMsg);
                    return;
                }
            }
            else if (msg.PassthroughType == PassthroughType.Snapshot)
            {
                // The V1 reply is rewrapped as V2 carrying this stream's name and sent to every
                // connection waiting in _imageRequests. A failing send is ignored so the rest
                // still get the image, and the waiting list is then emptied.
                Comms_SnapshotResPtMsgV1 snapshotResponseMsgV1 = msg as Comms_SnapshotResPtMsgV1;

                if (snapshotResponseMsgV1 != null)
                {
                    Comms_SnapshotResPtMsgV2 response = new Comms_SnapshotResPtMsgV2(this.Name, snapshotResponseMsgV1.ImageBytes);

                    Globals.MyLock(_imageRequests, "_imageRequests", () =>
                    {
                        foreach (PlayerConnection pc in _imageRequests)
                        {
                            try
                            {
                                pc.SendToClient(response);
                            }
                            catch
                            {
                            }
                        }

                        _imageRequests.Clear();
                    });
                }

                return;
            }
            else if (msg.PassthroughType == PassthroughType.SignalStrength)
            {
                Comms_SignalStrengthResPtMsgV1 signalStrengthResponseMsgV1 = msg as Comms_SignalStrengthResPtMsgV1;

                if (signalStrengthResponseMsgV1 != null)
                {
                    // The reply is rebuilt as V2 with the stream name, cached and broadcast. The
                    // request-sent flag is cleared only once a reply of the right type has
                    // arrived.
                    msg = _lastSignalStrengthResponseMsg = new Comms_SignalStrengthResPtMsgV2(this.Name, signalStrengthResponseMsgV1.Val1,
                        signalStrengthResponseMsgV1.Val2, signalStrengthResponseMsgV1.Val3, signalStrengthResponseMsgV1.SignalStrength);

                    PlayerConnectionManager.Instance.SendMessageFromStream(this, msg, false, true, false);
                    _signalStrengthRequestSent = false;
                }

                return;
            }
            else if (msg.PassthroughType == PassthroughType.ProfileOptions)
            {       // send current profiler options   (so we don't have to keep asking the encoder)...
                // The as cast gives null for a different type, which clears the cache.
                _lastProfileOptionsMsg = msg as Comms_ProfileOptionsPtMsgV1;
            }
            else if (msg.PassthroughType == PassthroughType.EncoderType)
            {
                // Broadcast here, and then also passed to the streaming connections at the end.
                PlayerConnectionManager.Instance.SendMessageFromStream(this, msg, false, true, false);
            }
            else if (msg.PassthroughType == PassthroughType.CycleInputOptions)
            {
                _lastCycleInputOptionsMsg = msg as Comms_CycleInputOptionsPtMsgV1;
            }
            else if (msg.PassthroughType == PassthroughType.InputSnapshot)
            {
                // Pending requests are keyed by input ID. The list is taken and removed under the
                // lock but sent outside it, so the lock is not held during sends. Connections
                // waiting on other inputs are left untouched.
                Comms_InputSnapshotResPtMsgV1 snapshotResponseMsg = msg as Comms_InputSnapshotResPtMsgV1;

                if (snapshotResponseMsg != null)
                {
                    List<PlayerConnection> playerConnections = null;

                    Globals.MyLock(this._inputSnapshotRequests, "_inputSnapshotRequests", () =>
                    {
                        if (_inputSnapshotRequests.TryGetValue(snapshotResponseMsg.InputId, out playerConnections))
                        {
                            _inputSnapshotRequests.Remove(snapshotResponseMsg.InputId);
                        }
                    });

                    if (playerConnections != null)
                    {
                        foreach (PlayerConnection pc in playerConnections)
                        {
                            try
                            {
                                pc.SendToClient(snapshotResponseMsg);
                            }
                            catch
                            {
                            }
                        }
                    }
                }

                return;
            }
            else if (msg.PassthroughType == 0)
            {
                // A type value of 0 is broadcast with its own flag combination and not passed to
                // the streaming connections.
                PlayerConnectionManager.Instance.SendMessageFromStream(this, msg, false, false, true);
                return;
            }
            else if (msg.PassthroughType == PassthroughType.StreamText)
            {
                Comms_StreamTextPtMsgV1 streamTextPtMsg = msg as Comms_StreamTextPtMsgV1;

                if (streamTextPtMsg != null)
                {
                    // Cached, and then it falls through to the streaming connections.
                    msg = _lastStreamTextPtMsg = streamTextPtMsg;
                }
            }
            else if (msg.PassthroughType == PassthroughType.SocketBytes)
            {
                // The lambda returns true when the frame was handled, including frames
                // deliberately dropped. It returns false only after an exception, in which case
                // the message falls through to the streaming connections.
                if (Globals.MyLockToReturn<bool>(_socketTunnelReferenceLock, "_socketTunnelReferenceLock", () =>
                    {
                        try
                        {
                            Comms_SocketBytesPtMsgV1 v1msg = msg as Comms_SocketBytesPtMsgV1;
                            Comms_SocketBytesPtMsgV2 v2msg = msg as Comms_SocketBytesPtMsgV2;

                            SocketTunnelMessage s = new SocketTunnelMessage();

                            // Whichever version the encoder used is remembered in
                            // _socketTunnelMessageVersionFromEncoder for later disconnects.
                            if (v1msg != null)
                            {
                                _socketTunnelMessageVersionFromEncoder = 1;
                                s.LoadFromBytesV1(v1msg.SocketBytes);
                            }

                            if (v2msg != null)
                            {
                                _socketTunnelMessageVersionFromEncoder = 2;
                                s.LoadFromBytesV2(v2msg.SocketBytes);
                            }

                            // In a frame from the encoder, TargetID is the server-side index that
                            // keys _socketTunnelReferencs, and MyID is the encoder's own socket
                            // handle.
                            int socketlocalIndex = s.TargetID;
                            int socketEncoderIndex = s.MyID;


                            SocketTunnelStreamReference str = new SocketTunnelStreamReference();

                            string playerIDForlog = "unknown";

                            // An unknown index means the encoder is talking to a tunnel the server
                            // no longer has, so a disconnect is sent back to the encoder.
                            if (_socketTunnelReferencs.TryGetValue(socketlocalIndex, out str) == false)
                            {
                                // prevent loop...
                                if (s.Command != (int)ConnectionMessageTypes.disconnect)
                                {
                                    this.SendSafeDisconnectToEncoder(socketEncoderIndex, socketlocalIndex, s.ServiceNumber, _socketTunnelMessageVersionFromEncoder);
                                }
                                return true;        // no reference (stay g2g).. possibly closed on client side before server received con response..
                            }

                            // A short player tag for log lines: the first eight characters of the
                            // connection ID formatted with "N", in upper case.
                            playerIDForlog = str.PlayerConnectionID.ToString("N").Substring(0, 8).ToUpper();
                            // The frame's source must match the stored encoder handle. The one
                            // exception is a connected frame while the stored handle is still -1.
                            // For example, stored -1 with a connected frame from 7 is accepted;
                            // stored 7 with a message frame from 9 is rejected, and a disconnect
                            // is sent to 9.
                            if (s.MyID != str.EncoderSocketHandle && (s.Command != (int)ConnectionMessageTypes.connected || str.EncoderSocketHandle != -1))
                            {
                                Program.Trace(TraceLevel.Error, "C#({0}) Tunnel{1}({2}-{3}) E->C **** data length {4} Source not valid  Id:{5}",
                                    playerIDForlog, s.ServiceNumber, socketlocalIndex, str.EncoderSocketHandle, (ConnectionMessageTypes)s.Command, str.LocalSocketHandle);

                                if (s.Command != (int)ConnectionMessageTypes.disconnect)
                                {
                                    this.SendSafeDisconnectToEncoder(socketEncoderIndex, socketlocalIndex, s.ServiceNumber, _socketTunnelMessageVersionFromEncoder);
                                }

                                return true;        // something wrong..  possibly closed on client side before server received con response...
                            }

                            // Readdressed for the player: the target becomes the player's local
                            // socket handle and the source becomes the server index.
                            s.TargetID = str.LocalSocketHandle;
                            s.MyID = socketlocalIndex;

                            SocketTunnelServiceType tunnelTypeForLog = SocketTunnelServiceType.GenericSocket;
                            string tunnelDecriptionForLog = "";

                            // This lookup only feeds the log. The V2 service list is used in
                            // preference to V1, and an unmatched service keeps GenericSocket with
                            // an empty description.
                            if (this._lastSocketTunnelServicesMsgV2 != null)
                            {
                                foreach (SocketTunnelService2 sts in _lastSocketTunnelServicesMsgV2.Services)
                                {
                                    if (sts.ServiceID == s.ServiceNumber)
                                    {
                                        tunnelTypeForLog = (SocketTunnelServiceType)sts.ServiceType;
                                        tunnelDecriptionForLog = sts.ServiceDescription;
                                        break;
                                    }
                                }
                            }
                            else if (this._lastSocketTunnelServicesMsgV1 != null)
                            {
                                foreach (SocketTunnelService sts in _lastSocketTunnelServicesMsgV1.Services)
                                {
                                    if (sts.ServiceID == s.ServiceNumber)
                                    {
                                        tunnelTypeForLog = (SocketTunnelServiceType)sts.ServiceType;
                                        tunnelDecriptionForLog = sts.ServiceDescription;
                                        break;
                                    }
                                }
                            }


                            switch ((ConnectionMessageTypes)s.Command)
                            {
                                // The recorded encoder handle is what the source check above
                                // requires for every later frame on this tunnel.
                                case ConnectionMessageTypes.connected:
                                    // wait for service ids..  establish connection..
                                    str.EncoderSocketHandle = socketEncoderIndex;
                                    _socketTunnelReferencs[socketlocalIndex] = str;

                                    string tunnelTypeForLog2 = SocketTunnelHelper.GetServiceTypeDescription(tunnelTypeForLog);

                                    Program.Trace(TraceLevel.Info, "C#({0}) Tunnel{1}({2}-{3}) ^ CONNECTED Type:{4} Description:{5}  Id:{6}",
                                        playerIDForlog, s.ServiceNumber, socketlocalIndex, str.EncoderSocketHandle, tunnelTypeForLog2, tunnelDecriptionForLog, str.LocalSocketHandle);

                                    break;

                                case ConnectionMessageTypes.disconnect:
                                    {
                                        // The entry is removed first, and the remaining entries
                                        // are then scanned. A match with the same local handle and
                                        // an encoder handle of -1 ends processing here, so this
                                        // disconnect is not passed to the player.
                                        _socketTunnelReferencs.Remove(socketlocalIndex);
                                        Program.Trace(TraceLevel.Info, "C#({0}) Tunnel{1}({2}-{3}) ^ DISCONNECTED Id:{4}",
                                            playerIDForlog, s.ServiceNumber, socketlocalIndex, str.EncoderSocketHandle, str.LocalSocketHandle);

                                        foreach (int sid in _socketTunnelReferencs.Keys)
                                        {
                                            SocketTunnelStreamReference stsr = _socketTunnelReferencs[sid];

                                            if (stsr.LocalSocketHandle == s.TargetID && stsr.EncoderSocketHandle == -1)
                                            {       // it has the snapshot connection is open after a snapshot is requested..
                                                // it is sent when a second connection is requested over the snapshot..  we are still waiting for the response..
                                                return true;
                                            }
                                        }

                                        break;
                                    }
                                case ConnectionMessageTypes.message:
                                    // The payload length is logged only when LogEncoderTraffic is
                                    // enabled.
                                    if (Properties.Settings.Default.LogEncoderTraffic == true)
                                    {
                                        Program.Trace(TraceLevel.Verbose, "C#({0}) Tunnel{1}({2}-{3}) E->C SS sending message data: {4}  Id:{5}",
                                            playerIDForlog, s.ServiceNumber, socketlocalIndex, str.EncoderSocketHandle, s.DataPayLoad.Length, str.LocalSocketHandle);
                                    }
                                    break;
                                default:
                                    break;
                            }

                            // The frame is re-encoded in the player's tunnel version, not the
                            // encoder's. If that version is neither 1 nor 2, msg stays as the
                            // encoder's original message and is forwarded unchanged.
                            byte[] dataForEncoder = null;
                            if (str.SocketTunnelMessageVersionClient == 1)
                            {
                                dataForEncoder = s.GenerateDataForServerV1();
                                msg = new Comms_SocketBytesPtMsgV1(new List<byte>(dataForEncoder));

                            }

                            if (str.SocketTunnelMessageVersionClient == 2)
                            {
                                dataForEncoder = s.GenerateDataForServerV2();
                                msg = new Comms_SocketBytesPtMsgV2(new List<byte>(dataForEncoder));
                            }

                            // Tunnel data goes only to the player connection that owns this
                            // tunnel, never as a broadcast.
                            PlayerConnectionManager.Instance.SendMessageFromStreamToSpecificPlayerConnection(this, msg, str.PlayerConnectionID);

                            return true;
                        }
                        catch (Exception)
                        {
                        }

                        // Reached only after an exception inside the lock.
                        return false;
                    }))
                {
                    return;
                }
            }
            else if (msg.PassthroughType == PassthroughType.DataSaver)
            {
                // Cached as the latest data-saver setting; the as cast gives null for another
                // type.
                _lastDataSaverPtMsg = msg as Comms_DataSaverPtMsgV1;
            }
            else if (msg.PassthroughType == PassthroughType.EncryptionStatusOrSet)
            {
                // Without PGP permission in the server licence, the message is dropped without any
                // forwarding.
                if (Program.ServerLicence.AllowPGPEncryption == true)
                {
                    Comms_EncryptionStatusOrSetMsgV1 m1 = msg as Comms_EncryptionStatusOrSetMsgV1;

                    if (m1 == null)
                    {
                        return;
                    }

                    // The field holds a file name, a key ID and a key identity separated by
                    // commas. Only letters, digits, '.' and '_' are kept in the name, and with
                    // no comma the key fields are cleared. For example, "a,b" gives file "a", ID
                    // "b" and an empty identity.
                    string[] keyIDsplit = m1.PublicKeyFileName.Split(new char[] { ',' });

                    if (keyIDsplit.Length == 1)
                    {        // old encoder
                        this.PublicKeyFileName = System.Text.RegularExpressions.Regex.Replace(keyIDsplit[0], "[^0-9a-zA-Z\\._]", string.Empty);
                        this.EncryptionKeyID = string.Empty;
                        this.EncryptionKeyIdentity = string.Empty;
                    }
                    else
                    {
                        this.PublicKeyFileName = System.Text.RegularExpressions.Regex.Replace(keyIDsplit[0], "[^0-9a-zA-Z\\._]", string.Empty);
                        this.EncryptionKeyID = keyIDsplit.Length > 1 ? keyIDsplit[1] : string.Empty;
                        this.EncryptionKeyIdentity = keyIDsplit.Length > 2 ? keyIDsplit[2] : string.Empty;
                    }

                    // The status is stored and the change event raised before the V2 message is
                    // built.
                    this.EncryptionStatus = m1.Status;

                    if (this.EncryptionStatusChanged != null)
                    {
                        this.EncryptionStatusChanged(this);
                    }

                    // The V2 message carries the raw field from the encoder, commas and all, not
                    // the filtered file name, and is cached and broadcast.
                    _lastEncryptionStatusOrSetMsgV2 = new Comms_EncryptionStatusOrSetMsgV2(this.Name, m1.Status, m1.PublicKeyFileName);
                    PlayerConnectionManager.Instance.SendMessageFromStream(this, _lastEncryptionStatusOrSetMsgV2, false, true, false);
                }
                return;
            }
            else if (msg.PassthroughType == PassthroughType.SocketTunnelServices)
            {
                // A services message of neither type clears both caches.
                Comms_SocketTunnelServicesPtMsgV1 msg1 = msg as Comms_SocketTunnelServicesPtMsgV1;
                Comms_SocketTunnelServicesPtMsgV2 msg2 = msg as Comms_SocketTunnelServicesPtMsgV2;

                if (msg1 == null && msg2 == null)
                {
                    _lastSocketTunnelServicesMsgV1 = null;
                    _lastSocketTunnelServicesMsgV2 = null;
                    return;
                }

                // For V1 the V2 cache is cleared, so later frame logging falls back to the V1
                // list.
                if (msg1 != null)
                {
                    _socketTunnelMessageVersionFromEncoder = 1;
                    _lastSocketTunnelServicesMsgV2 = null;
                    _lastSocketTunnelServicesMsgV1 = new Comms_SocketTunnelServicesPtMsgV1(msg1.Services, this.Name);
                    PlayerConnectionManager.Instance.SendMessageFromStream(this, _lastSocketTunnelServicesMsgV1, false, true, false);
                }

                if (msg2 != null)
                {
                    _socketTunnelMessageVersionFromEncoder = 2;

                    List<SocketTunnelService> serviceV1List = new List<SocketTunnelService>();

                    // V2 services are copied into a V1 list. The (byte) cast keeps only the low 8
                    // bits in an unchecked context, so an ID of 300 becomes 44.
                    for (int i = 0; i < msg2.Services.Count; i++)
                    {
                        SocketTunnelService2 s2 = msg2.Services[i];
                        SocketTunnelService s1 = new SocketTunnelService();

                        s1.ServiceDescription = s2.ServiceDescription;
                        s1.ServiceID = (byte)s2.ServiceID;
                        s1.ServiceType = s2.ServiceType;

                        serviceV1List.Add(s1);
                    }
                    _lastSocketTunnelServicesMsgV2 = new Comms_SocketTunnelServicesPtMsgV2(msg2.Services, this.Name);
                    _lastSocketTunnelServicesMsgV1 = new Comms_SocketTunnelServicesPtMsgV1(serviceV1List, this.Name);
                    // Both versions are cached and broadcast, V2 first, so players on either
                    // version receive a list.
                    PlayerConnectionManager.Instance.SendMessageFromStream(this, _lastSocketTunnelServicesMsgV2, false, true, false);
                    PlayerConnectionManager.Instance.SendMessageFromStream(this, _lastSocketTunnelServicesMsgV1, false, true, false);
                }
                return;
            }
            else if (msg.PassthroughType == PassthroughType.CCUID)
            {
                Comms_CCUIDPtMsgV1 ccidmsg = msg as Comms_CCUIDPtMsgV1;
                if (ccidmsg != null)
                {
                    // The original message is cached; a copy carrying this stream's name is
                    // broadcast, and the original then also goes to the streaming connections.
                    _lastCCUIDPtMsgV1 = ccidmsg;
                    PlayerConnectionManager.Instance.SendMessageFromStream(this, new CommsMessages.PassThrough.Comms_CCUIDPtMsgV1(ccidmsg.CCUId, Name), false, true, false);
                }
            }
            else if (msg.PassthroughType == PassthroughType.PreSet)
            {
                Comms_PresetsPtMsgV1 presetsmsg = msg as Comms_PresetsPtMsgV1;
                if (presetsmsg != null)
                {
                    // Presets are broadcast and then also passed to the streaming connections.
                    PlayerConnectionManager.Instance.SendMessageFromStream(this, presetsmsg, false, false, false);
                }
            }

            this.SentToStreamingConnections(msg);
        }

        /// <summary>
        /// Forwards to SentToStreamingConnectionsIf with null as its second argument.
        /// </summary>
        private void SentToStreamingConnections(CommsMessages.Comms_CommsMsg msg)
        {
            this.SentToStreamingConnectionsIf(msg, null);
        }
    }
}
