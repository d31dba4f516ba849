/*
 * Sorts pass-through messages from players: each type is checked against the user's rights. It is
 * then forwarded to the encoder, answered from messages cached on the stream, or merged with
 * requests other players already made. Snapshot and signal strength requests are throttled by tick
 * counts, so one encoder request serves many players. Snapshot and input snapshot requesters are
 * recorded so that replies can reach them. Socket tunnel traffic is readdressed through
 * _socketTunnelReferencs, which maps server-generated handles to a player connection and its local
 * socket, and is re-encoded in the encoder's message version.
 */
using System;
using System.Collections.Generic;
using Melledor.StreamingServer.CommsMessages;
using Melledor.StreamingServer.CommsMessages.PassThrough;
using Melledor.StreamingServer.Communication;
using Melledor.StreamingServer.PTZ;
using Melledor.StreamingServer.V264.SocketTunnel;

namespace Melledor.StreamingServer.V264
{
    internal partial class V264LiveStream : Stream
    {
        /// <summary>
        /// A snapshot or signal strength request is sent to the encoder again only when the last
        /// one is older than this, so many players asking at once cost the encoder one request.
        /// </summary>
        private const int ENCODER_REQUEST_REPEAT_PERIOD_IN_MILLI_SECONDS = 5000;

        /// <summary>
        /// Handles a pass-through message from a player: each control needs the matching right of
        /// the player's user. Requests the server can answer itself are answered to the requester
        /// only; the rest go to the encoder.
        /// </summary>
        private void ProcessPlayerPassThroughMessage(PlayerConnection playerConnection, Comms_PassthroughMsg msg)
        {
            // Rights are read from the user, so a message with a missing connection or user is
            // dropped.
            if (msg == null || playerConnection == null || playerConnection.User == null)
            {
                return;
            }

            User user = playerConnection.User;
            // Stays null unless a case picks something to forward, so a missing right leaves it
            // null.
            Comms_CommsMsg msgToSend = null;

            switch (msg.PassthroughType)
            {
                case PassthroughType.PTZ:
                    if (user.AllowPTZ)
                    {
                        msgToSend = msg;
                        // The translator is read and used under its lock, so the instance checked
                        // for null is the one that translates.
                        Globals.MyLock(_ptzTranslatorLock, "_ptzTranslatorLock", () =>
                        {
                            Comms_PTZReqPtMsgV1 ptzRequestMsg = msg as Comms_PTZReqPtMsgV1;
                            // With a translator the camera's own bytes go instead; a command it
                            // cannot translate sends nothing.
                            if (_ptzTranslator != null && ptzRequestMsg != null)
                            {
                                msgToSend = TranslatePtzMessage(ptzRequestMsg);
                            }
                        });
                    }
                    break;

                case PassthroughType.PTZBytes:
                case PassthroughType.PreSet:
                case PassthroughType.PtzLock:
                case PassthroughType.FramedZoom:
                    // These PTZ forms pass unchanged even when a translator is set; only
                    // Comms_PTZReqPtMsgV1 is translated.
                    if (user.AllowPTZ)
                    {
                        msgToSend = msg;
                    }
                    break;

                case PassthroughType.ProfileChange:
                case PassthroughType.ProfileOptions:
                    if (user.AllowProfile)
                    {
                        msgToSend = msg;
                    }
                    break;

                case PassthroughType.InputChange:
                    if (user.AllowInput)
                    {
                        msgToSend = msg;
                        Comms_InputChangeReqPtMsgV1 inputChangeMsg = msg as Comms_InputChangeReqPtMsgV1;
                        // Same lock as the PTZ case, because InputId is written on the shared
                        // translator; clearing msgToSend means the encoder gets no input change
                        // request.
                        Globals.MyLock(_ptzTranslatorLock, "_ptzTranslatorLock", () =>
                        {
                            // The Apec translator switches the camera input itself.
                            if (_ptzTranslator is ApecTranslator && inputChangeMsg != null)
                            {
                                _ptzTranslator.InputId = inputChangeMsg.InputId;
                                msgToSend = null;
                            }
                        });
                    }
                    break;

                case PassthroughType.CycleInputOptions:
                    if (user.AllowInput)
                    {
                        msgToSend = msg;
                    }
                    break;

                case PassthroughType.Snapshot:
                    Globals.MyLock(_imageRequests, "_imageRequests", () =>
                    {
                        // A player that asks twice is listed once, so it gets one reply.
                        if (!_imageRequests.Contains(playerConnection))
                        {
                            _imageRequests.Add(playerConnection);
                        }
                        // Count == 1 means the list was empty before this player, so a first
                        // request goes out at once. Later requests are folded in unless the last
                        // one is older than five seconds. Example: last sent at tick 10000, a
                        // request at 14000 gives 4000, which is not above 5000, so only the player
                        // is added; at 15001 a new request goes out.
                        if (_imageRequests.Count == 1 || Environment.TickCount - _imageRequestTickCount > ENCODER_REQUEST_REPEAT_PERIOD_IN_MILLI_SECONDS)
                        {
                            _imageRequestTickCount = Environment.TickCount;
                            msgToSend = new Comms_SnapshotReqPtMsgV1();
                        }
                    });
                    break;

                case PassthroughType.InputSnapshot:
                    // Requesters are grouped per InputId, so each reply can reach those who asked
                    // for that input; unlike Snapshot, every such request is forwarded.
                    Comms_InputSnapshotReqPtMsgV1 inputSnapshotMsg = msg as Comms_InputSnapshotReqPtMsgV1;
                    if (user.AllowInput && inputSnapshotMsg != null)
                    {
                        Globals.MyLock(_inputSnapshotRequests, "_inputSnapshotRequests", () =>
                        {
                            List<PlayerConnection> playerConnections;
                            if (!_inputSnapshotRequests.TryGetValue(inputSnapshotMsg.InputId, out playerConnections))
                            {
                                _inputSnapshotRequests[inputSnapshotMsg.InputId] = playerConnections = new List<PlayerConnection>();
                            }
                            if (!playerConnections.Contains(playerConnection))
                            {
                                playerConnections.Add(playerConnection);
                            }
                        });
                        msgToSend = msg;
                    }
                    break;

                case PassthroughType.SignalStrength:
                    // The answer goes to every player of the stream (ProcessEncoderPassThroughMsg).
                    if (!_signalStrengthRequestSent || Environment.TickCount - _signalStrengthRequestTickCount > ENCODER_REQUEST_REPEAT_PERIOD_IN_MILLI_SECONDS)
                    {
                        _signalStrengthRequestSent = true;
                        _signalStrengthRequestTickCount = Environment.TickCount;
                        msgToSend = new Comms_SignalStrengthReqPtMsgV1();
                    }
                    break;

                case PassthroughType.Capabilities:
                    // Without a cached capabilities reply the request goes to the encoder. With
                    // one, the player gets that reply and the other cached status messages
                    // straight from the server, and the encoder is not asked.
                    if (_lastCapabilitiesResponseMsg == null)
                    {
                        msgToSend = msg;
                    }
                    else
                    {
                        SendCapsMessage(playerConnection, _lastCapabilitiesResponseMsg);
                        playerConnection.TrySend(_lastProfileOptionsMsg);
                        playerConnection.TrySend(_lastCycleInputOptionsMsg);
                        playerConnection.TrySend(_lastDataSaverPtMsg);
                        playerConnection.TrySend(_lastStreamTextPtMsg);
                    }
                    break;

                case PassthroughType.EncryptionStatusOrSet:
                    // Needs both the server licence and the user's right. V2 is tried before V1,
                    // and a status other than On turns encryption off. msgToSend stays null, so
                    // the message itself is not forwarded.
                    if (Program.ServerLicence.AllowPGPEncryption && user.AllowEncryptionServices)
                    {
                        Comms_EncryptionStatusOrSetMsgV2 setMsgV2 = msg as Comms_EncryptionStatusOrSetMsgV2;
                        Comms_EncryptionStatusOrSetMsgV1 setMsgV1 = msg as Comms_EncryptionStatusOrSetMsgV1;
                        if (setMsgV2 != null)
                        {
                            SetEncryptionOnOff(setMsgV2.Status == EncryptionStatusEnum.On);
                        }
                        else if (setMsgV1 != null)
                        {
                            SetEncryptionOnOff(setMsgV1.Status == EncryptionStatusEnum.On);
                        }
                    }
                    break;

                case PassthroughType.EncryptionPublicKeyChange:
                    Comms_EncryptionPublicKeyChangeReqPtMsgV1 keyChangeMsg = msg as Comms_EncryptionPublicKeyChangeReqPtMsgV1;
                    // Same two checks as the status case; the key file name and data go to
                    // SetEncryptionPublicKey, and nothing is forwarded.
                    if (Program.ServerLicence.AllowPGPEncryption && user.AllowEncryptionServices && keyChangeMsg != null)
                    {
                        SetEncryptionPublicKey(keyChangeMsg.PublicKeyFileName, keyChangeMsg.PublicKeyFileData);
                    }
                    break;

                case PassthroughType.SocketTunnelServices:
                    if (user.AllowRemoteServices)
                    {
                        // If either version of the services list is cached, the player is served
                        // from the cache and the encoder is not asked.
                        if (_lastSocketTunnelServicesMsgV2 == null && _lastSocketTunnelServicesMsgV1 == null)
                        {
                            msgToSend = msg;
                        }
                        else
                        {
                            playerConnection.TrySend(_lastSocketTunnelServicesMsgV2);
                            playerConnection.TrySend(_lastSocketTunnelServicesMsgV1);
                        }
                    }
                    break;

                case PassthroughType.SocketBytes:
                    if (user.AllowRemoteServices)
                    {
                        // Gives null when the bytes cannot be parsed or a disconnect names a
                        // tunnel with no reference.
                        msgToSend = ProcessPlayerSocketBytes(playerConnection, msg);
                    }
                    break;

                default:
                    // Types not listed above are forwarded with no rights check.
                    msgToSend = msg;
                    break;
            }

            // Every case reaches this call, including those that left msgToSend null.
            SafeSendToEncoder(msgToSend);
        }

        /// <summary>
        /// Opens, feeds or closes a player's tunnelled socket. A player socket the server does not
        /// know yet gets a generated handle, which the encoder sees as the source; the encoder's
        /// answers are mapped back in ProcessEncoderPassThroughMsg.
        /// </summary>
        private Comms_CommsMsg ProcessPlayerSocketBytes(PlayerConnection playerConnection, Comms_PassthroughMsg msg)
        {
            Comms_SocketBytesPtMsgV1 v1msg = msg as Comms_SocketBytesPtMsgV1;
            Comms_SocketBytesPtMsgV2 v2msg = msg as Comms_SocketBytesPtMsgV2;
            SocketTunnelMessage s = new SocketTunnelMessage();

            // V1 is tried first; if the message is neither type, or its bytes do not load, nothing
            // is forwarded.
            if (!(v1msg != null ? s.LoadFromBytesV1(v1msg.SocketBytes) : v2msg != null && s.LoadFromBytesV2(v2msg.SocketBytes)))
            {
                return null;
            }

            // The reference map and the handle counter are changed under this lock, so two players
            // cannot draw the same handle.
            return (Comms_CommsMsg)Globals.MyLockToReturnObject(_socketTunnelReferenceLock, "_socketTunnelReferenceLock", () =>
            {
                int tunnelHandle = s.TargetID;
                SocketTunnelStreamReference str;

                // The player's TargetID counts as a known tunnel only when it was registered for
                // this same player connection; otherwise a new handle is drawn.
                if (!_socketTunnelReferencs.TryGetValue(tunnelHandle, out str) || str.PlayerConnectionID != playerConnection.Id)
                {
                    // A disconnect for a tunnel with no reference has nothing to close, so it is
                    // dropped.
                    if (s.Command == (int)ConnectionMessageTypes.disconnect)
                    {
                        return null;
                    }

                    // Handles run up to MAX_GENERATED_SOCKET_TUNNEL_HANDLE and then wrap to 1,
                    // skipping those still in use. Example: with the counter at MAX the handle is
                    // MAX and the counter becomes 1; if 1 is taken, 2 is tried next.
                    do
                    {
                        tunnelHandle = _socketTunnelGeneratedTargetHandleId;
                        _socketTunnelGeneratedTargetHandleId = tunnelHandle >= MAX_GENERATED_SOCKET_TUNNEL_HANDLE ? 1 : tunnelHandle + 1;
                    }
                    while (_socketTunnelReferencs.ContainsKey(tunnelHandle));

                    str = new SocketTunnelStreamReference();
                    str.PlayerConnectionID = playerConnection.Id;
                    // MyID is the player's own socket handle, kept so that encoder replies can be
                    // readdressed to it.
                    str.LocalSocketHandle = s.MyID;
                    // Records which tunnel format the player sent, V1 or V2, for replies to it.
                    str.SocketTunnelMessageVersionClient = v1msg != null ? 1 : 2;
                    _socketTunnelReferencs[tunnelHandle] = str;
                }
                else if (s.Command == (int)ConnectionMessageTypes.disconnect)
                {
                    // The reference is removed, but str still holds its values, so the disconnect
                    // itself is still forwarded to the encoder socket.
                    _socketTunnelReferencs.Remove(tunnelHandle);
                }

                // Readdresses the message: the target becomes the encoder's socket and the source
                // becomes the server handle. EncoderSocketHandle is not set in this method, so a
                // new reference carries whatever value it starts with.
                s.TargetID = str.EncoderSocketHandle;
                s.MyID = tunnelHandle;

                // The format sent follows the encoder's tunnel version, not the player's.
                if (_socketTunnelMessageVersionFromEncoder == 2)
                {
                    return new Comms_SocketBytesPtMsgV2(new List<byte>(s.GenerateDataForServerV2()));
                }
                return new Comms_SocketBytesPtMsgV1(new List<byte>(s.GenerateDataForServerV1()));
            });
        }
    }
}
