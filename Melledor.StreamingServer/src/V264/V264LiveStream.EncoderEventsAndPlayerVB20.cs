/*
 * Relays VB20 messages in both directions between an encoder stream and connected players. Status
 * messages from the encoder (audio output, video recording, network) are turned into V2 form,
 * cached in per-stream fields and broadcast to players. Listing and alarm-log responses are
 * matched by message ID against pending-request tables, under a lock on each table. Each waiting
 * player gets a copy in the version it asked with, and then the pending entry is removed. Messages
 * from players are dispatched by VB20 type to handlers that pass lower versions through or rebuild
 * higher ones as lower-version messages. Any non-null result is passed to SafeSendToEncoder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;
using Melledor.StreamingServer.CommsMessages;
using Melledor.StreamingServer.CommsMessages.VB20;

namespace Melledor.StreamingServer.V264
{
    internal partial class V264LiveStream : Stream
    {
        #region Incoming Process Methods

        /// <summary>
        /// Normalises the incoming status to V2 so the cached _lastAudioOutputStatusMsg only ever
        /// holds a V2 message or null. For example, a V1 message carrying status S with ID 7 is
        /// cached as V2(Name, S, 7), while a V2 message is cached as the same object.
        /// </summary>
        private void ProcessAudioOutputStatus(Comms_VB20Msg vb20Msg)
        {
            if (vb20Msg != null)
            {
                // The cache is cleared before the switch so that an unknown version, or a message
                // whose runtime type does not match its version, leaves null rather than the
                // previous status, and nothing is broadcast.
                _lastAudioOutputStatusMsg = null;
                switch (vb20Msg.Version)
                {
                    case 1:
                        Comms_AudioOutputStatusVB20MsgV1 msgV1 = vb20Msg as Comms_AudioOutputStatusVB20MsgV1;
                        if (msgV1 != null)
                            _lastAudioOutputStatusMsg = new Comms_AudioOutputStatusVB20MsgV2(Name, msgV1.AudioOutputStatus, msgV1.ID);
                        break;
                    case 2:
                        _lastAudioOutputStatusMsg = vb20Msg as Comms_AudioOutputStatusVB20MsgV2;
                        break;
                    default:
                        break;
                }
                if (_lastAudioOutputStatusMsg != null)
                {
                    // Broadcasts the cached V2 message to players through the connection manager,
                    // using the same flag values as the other status broadcasts in this file.
                    PlayerConnectionManager.Instance.SendMessageFromStream(this, _lastAudioOutputStatusMsg, false, true, false);
                }
            }
        }

        /// <summary>
        /// Takes an encoder full-listing response of any of four versions and extracts its ID,
        /// which keys the pending requests in _dataFileFullListingRequests. Under the table's lock,
        /// every player waiting on that ID receives a reply shaped to its own request version. The
        /// entry is then removed, so a second response with the same ID finds nothing to answer.
        /// </summary>
        private void ProcessDataFileFullListingResponse(Comms_VB20Msg vb20Msg)
        {
            if (vb20Msg != null)
            {
                // All four typed references are kept outside the switch because the per-requester
                // conversion below reads msgV1 and msgV3 and lazily fills msgV2 and msgV4.
                Comms_DataFileFullListingResVB20MsgV1 msgV1 = null;
                Comms_DataFileFullListingResVB20MsgV2 msgV2 = null;
                Comms_DataFileFullListingResVB20MsgV3 msgV3 = null;
                Comms_DataFileFullListingResVB20MsgV4 msgV4 = null;
                UInt16 messageId = 0;
                Boolean messageCaptured = false;
                switch (vb20Msg.Version)
                {
                    case 1:
                        msgV1 = vb20Msg as Comms_DataFileFullListingResVB20MsgV1;
                        if (msgV1 != null)
                        {
                            messageId = msgV1.ID;
                            messageCaptured = true;
                        }
                        break;
                    case 2:
                        msgV2 = vb20Msg as Comms_DataFileFullListingResVB20MsgV2;
                        if (msgV2 != null)
                        {
                            messageId = msgV2.ID;
                            messageCaptured = true;
                        }
                        break;
                    case 3:
                        msgV3 = vb20Msg as Comms_DataFileFullListingResVB20MsgV3;
                        if (msgV3 != null)
                        {
                            messageId = msgV3.ID;
                            messageCaptured = true;
                        }
                        break;
                    case 4:
                        msgV4 = vb20Msg as Comms_DataFileFullListingResVB20MsgV4;
                        if (msgV4 != null)
                        {
                            messageId = msgV4.ID;
                            messageCaptured = true;
                        }
                        break;
                    default:
                        break;
                }
                // Only a successful cast sets messageCaptured; a message whose type does not match
                // its version leaves the pending table untouched.
                if (messageCaptured)
                    Globals.MyLock(_dataFileFullListingRequests, "_dataFileFullListingRequests", () =>
                    {
                        FullFileListingRequests requests;
                        if (_dataFileFullListingRequests.TryGetValue(messageId, out requests))
                        {
                            foreach (KeyValuePair<PlayerConnection, Comms_VB20Msg> keyValuePair in requests.Requests)
                            {
                                Comms_CommsMsg msgToSend = null;
                                // A version 1 requester gets the encoder's message object itself,
                                // with its ID overwritten by that requester's ID. Requesters with
                                // any version other than 1 or 2 match no case, so msgToSend stays
                                // null and they are sent nothing, but they are still cleared when
                                // the entry is removed.
                                switch (keyValuePair.Value.Version)
                                {
                                    case 1:
                                        vb20Msg.ID = keyValuePair.Value.ID;
                                        msgToSend = vb20Msg;
                                        break;
                                    case 2:
                                        // For a version 2 requester, V1 and V3 responses are
                                        // upgraded to V2 and V4 (adding Name), and V2 or V4
                                        // responses are passed on with the ID rewritten. Example:
                                        // encoder sends V3, requester asked with ID 12, so a V4 is
                                        // built from the listing bytes and sent with ID 12.
                                        switch (vb20Msg.Version)
                                        {
                                            case 1:
                                                // The upgraded V2 is built only for the first
                                                // version 2 requester. Later requesters reuse that
                                                // same object and only its ID is changed before each
                                                // send.
                                                if (msgV2 == null) msgV2 = new Comms_DataFileFullListingResVB20MsgV2(Name, msgV1.DataFileType, msgV1.ChecksumBytes, msgV1.ZippedBytes, msgV1.ID);
                                                msgV2.ID = keyValuePair.Value.ID;
                                                msgToSend = msgV2;
                                                break;
                                            case 2:
                                                vb20Msg.ID = keyValuePair.Value.ID;
                                                msgToSend = vb20Msg;
                                                break;
                                            case 3:
                                                // As with V2 above, the V4 copy is created once and
                                                // then shared across requesters, which differ only
                                                // in the ID written into it.
                                                if (msgV4 == null) msgV4 = new Comms_DataFileFullListingResVB20MsgV4(Name, msgV3.DataFileType, msgV3.ListingBytes, msgV3.ID);
                                                msgV4.ID = keyValuePair.Value.ID;
                                                msgToSend = msgV4;
                                                break;
                                            case 4:
                                                vb20Msg.ID = keyValuePair.Value.ID;
                                                msgToSend = vb20Msg;
                                                break;
                                        }
                                        break;
                                }
                                if (msgToSend != null)
                                {
                                    try
                                    {
                                        // Send failures are swallowed so that one broken player
                                        // connection neither stops the loop over other requesters
                                        // nor skips the removal of the pending entry.
                                        keyValuePair.Key.SendToClient(msgToSend);
                                    }
                                    catch { }
                                }
                            }
                            // Removal happens after the loop, inside the same lock, so a new
                            // request for this ID cannot join between sending and clearing.
                            _dataFileFullListingRequests.Remove(messageId);
                        }
                    });
            }
        }

        /// <summary>
        /// Same pattern as the audio output status: V1 is rebuilt as V2 with Name, V2 is cached as
        /// is, and any other version leaves the cache null and nothing is broadcast.
        /// </summary>
        private void ProcessVideoRecordingStatus(Comms_VB20Msg vb20Msg)
        {
            if (vb20Msg != null)
            {
                _lastVideoRecordingStatusMsg = null;
                switch (vb20Msg.Version)
                {
                    case 1:
                        Comms_VideoRecordingStatusVB20MsgV1 msgV1 = vb20Msg as Comms_VideoRecordingStatusVB20MsgV1;
                        if (msgV1 != null)
                            _lastVideoRecordingStatusMsg = new Comms_VideoRecordingStatusVB20MsgV2(Name, msgV1.VideoRecordingStatus, msgV1.ID);
                        break;
                    case 2:
                        _lastVideoRecordingStatusMsg = vb20Msg as Comms_VideoRecordingStatusVB20MsgV2;
                        break;
                    default:
                        break;
                }
                if (_lastVideoRecordingStatusMsg != null)
                {
                    PlayerConnectionManager.Instance.SendMessageFromStream(this, _lastVideoRecordingStatusMsg, false, true, false);
                }
            }
        }

        /// <summary>
        /// A V1 alarm is rebuilt as V2 with Name, while a V2 alarm is forwarded as received. The
        /// result is broadcast only to players that pass UserAllowEventAccess, and may also go to
        /// the sentinel manager and out as an email.
        /// </summary>
        private void ProcessAlarmEvent(Comms_VB20Msg vb20Msg)
        {
            if (vb20Msg != null)
            {
                Comms_CommsMsg msg = null;
                // Notification needs both the per-stream flag and a non-empty address list. The
                // alarm text is only read when notification will happen.
                Boolean notify = (NotifyEncoderAlarms && !String.IsNullOrEmpty(NotificationEmails));
                String alarmDescription = null;
                switch (vb20Msg.Version)
                {
                    case 1:
                        Comms_AlarmEventVB20MsgV1 vb20AlarmV1 = vb20Msg as Comms_AlarmEventVB20MsgV1;
                        if (vb20AlarmV1 != null)
                        {
                            if (notify) alarmDescription = vb20AlarmV1.EventString;
                            msg = new Comms_AlarmEventVB20MsgV2(Name, vb20AlarmV1.EventString, vb20AlarmV1.ID);
                        }
                        break;
                    case 2:
                        // For V2, msg is set even if the cast fails; in that case the alarm is
                        // still broadcast but the email, if enabled, carries a null description.
                        if (notify)
                        {
                            Comms_AlarmEventVB20MsgV2 vb20AlarmV2 = vb20Msg as Comms_AlarmEventVB20MsgV2;
                            if (vb20AlarmV2 != null)
                                alarmDescription = vb20AlarmV2.EventString;
                        }
                        msg = vb20Msg;
                        break;
                }
                // Versions other than 1 and 2 leave msg null, so no broadcast, sentinel message or
                // email occurs.
                if (msg != null)
                {
                    User.PermissionCheck permissionCheck = User.UserAllowEventAccess;
                    PlayerConnectionManager.Instance.SendMessageFromStream(this, msg, false, true, false, permissionCheck);

                    // The sentinel manager is fed only when both this stream's EnableOutputs and
                    // the application-wide SentinelEnable setting are true.
                    if (EnableOutputs && Melledor.StreamingServer.Properties.Settings.Default.SentinelEnable)
                    {
                        SentinelManager.Instance.AddMessage(msg);
                    }

                    if (notify)
                    {
                        // The body uses HTML line breaks. A Device-type triggered event stamped
                        // with the current time and this encoder's Guid is built here; in this
                        // method it only feeds the player link appended to the body and the event
                        // type shown in the subject.
                        StringBuilder alarmContent = new StringBuilder(string.Format("Alarm event ({0})</br></br>{1}", Name, alarmDescription));
                        Melledor.StreamingServer.CommsMessages.VB20.Comms_TriggeredEventVB20MsgV1 alarmEvent = new Melledor.StreamingServer.CommsMessages.VB20.Comms_TriggeredEventVB20MsgV1(DateTime.Now, Melledor.StreamingServer.CommsMessages.VB20.TriggeredEventTypes.Device, "1", alarmDescription, "", Name, 0);
                        alarmEvent.EncoderId = Guid;

                        alarmContent.Append(HelperFunctions.GeneratePlayerURLLink(alarmEvent, Name).ToString());
                        // The subject has the form "Name - EventType", with the event type taken
                        // from the event object built above.
                        SendNotificationEmail(string.Format("{0} - {1}", Name, alarmEvent.EventType.ToString()), alarmContent.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Extracts the log bytes and ID from any of four response versions, then answers the
        /// single player waiting on that ID in _alarmEventLogRequests. The reply version follows
        /// both sides. A version 1 requester gets V1 for an encoder V1 and V3 for an encoder V3. A
        /// version 2 requester gets V2 or V4 with Name added.
        /// </summary>
        private void ProcessAlarmEventLogResponse(Comms_VB20Msg vb20Msg)
        {
            if (vb20Msg != null)
            {
                UInt16 messageId = 0;
                Byte[] alarmEventLogList = null;
                Boolean messageCaptured = false;
                switch (vb20Msg.Version)
                {
                    case 1:
                        Comms_AlarmEventLogResVB20MsgV1 msgV1 = vb20Msg as Comms_AlarmEventLogResVB20MsgV1;
                        if (msgV1 != null)
                        {
                            alarmEventLogList = msgV1.AlarmEventLogList;
                            messageId = msgV1.ID;
                            messageCaptured = true;
                        }
                        break;
                    case 2:
                        Comms_AlarmEventLogResVB20MsgV2 msgV2 = vb20Msg as Comms_AlarmEventLogResVB20MsgV2;
                        if (msgV2 != null)
                        {
                            alarmEventLogList = msgV2.AlarmEventLogList;
                            messageId = msgV2.ID;
                            messageCaptured = true;
                        }
                        break;
                    case 3:
                        Comms_AlarmEventLogResVB20MsgV3 msgV3 = vb20Msg as Comms_AlarmEventLogResVB20MsgV3;
                        if (msgV3 != null)
                        {
                            alarmEventLogList = msgV3.AlarmEventLogList;
                            messageId = msgV3.ID;
                            messageCaptured = true;
                        }
                        break;
                    case 4:
                        Comms_AlarmEventLogResVB20MsgV4 msgV4 = vb20Msg as Comms_AlarmEventLogResVB20MsgV4;
                        if (msgV4 != null)
                        {
                            alarmEventLogList = msgV4.AlarmEventLogList;
                            messageId = msgV4.ID;
                            messageCaptured = true;
                        }
                        break;
                    default:
                        break;
                }
                if (messageCaptured)
                    Globals.MyLock(_alarmEventLogRequests, "_alarmEventLogRequests", () =>
                    {
                        ClientVB20Request request;
                        // Unlike the full-listing table, each ID here maps to exactly one
                        // requesting player and its request message.
                        if (_alarmEventLogRequests.TryGetValue(messageId, out request))
                        {
                            Comms_CommsMsg msgToSend = null;
                            // Encoder responses of version 2 or 4, or requesters of any version
                            // other than 1 or 2, produce no reply, yet the entry below is still
                            // removed.
                            switch (request.RequestMsg.Version)
                            {
                                case 1:
                                    // The reply is always newly built with the requester's own ID
                                    // rather than reusing the encoder's object, so the encoder's
                                    // ID never reaches the player.
                                    if (vb20Msg.Version == 1) msgToSend = new Comms_AlarmEventLogResVB20MsgV1(alarmEventLogList, request.RequestMsg.ID);
                                    else if (vb20Msg.Version == 3) msgToSend = new Comms_AlarmEventLogResVB20MsgV3(alarmEventLogList, request.RequestMsg.ID);
                                    break;
                                case 2:
                                    if (vb20Msg.Version == 1) msgToSend = new Comms_AlarmEventLogResVB20MsgV2(Name, alarmEventLogList, request.RequestMsg.ID);
                                    else if (vb20Msg.Version == 3) msgToSend = new Comms_AlarmEventLogResVB20MsgV4(Name, alarmEventLogList, request.RequestMsg.ID);
                                    break;
                            }
                            if (msgToSend != null)
                            {
                                try
                                {
                                    request.PlayerConnection.SendToClient(msgToSend);
                                }
                                catch { }
                            }
                            _alarmEventLogRequests.Remove(messageId);
                        }
                    });
            }
        }

        /// <summary>
        /// Same pattern as the other status handlers: V1 is rebuilt as V2 with Name, V2 is cached
        /// unchanged, and an unreadable message clears the cache and is not broadcast.
        /// </summary>
        private void ProcessNetworkStatus(Comms_VB20Msg vb20Msg)
        {
            if (vb20Msg != null)
            {
                _lastNetworkStatusMsg = null;
                switch (vb20Msg.Version)
                {
                    case 1:
                        Comms_NetworkStatusVB20MsgV1 msgV1 = vb20Msg as Comms_NetworkStatusVB20MsgV1;
                        if (msgV1 != null)
                            _lastNetworkStatusMsg = new Comms_NetworkStatusVB20MsgV2(Name, msgV1.Status, msgV1.ID);
                        break;
                    case 2:
                        _lastNetworkStatusMsg = vb20Msg as Comms_NetworkStatusVB20MsgV2;
                        break;
                    default:
                        break;
                }
                if (_lastNetworkStatusMsg != null)
                {
                    PlayerConnectionManager.Instance.SendMessageFromStream(this, _lastNetworkStatusMsg, false, true, false);
                }
            }
        }

        #endregion

        #region Player Responses

        /// <summary>
        /// Routes a player's VB20 message to the handler for its type. Each handler returns the
        /// message to send to the encoder, or null when the request is dropped, rejected or
        /// coalesced with an earlier one.
        /// </summary>
        private void ProcessPlayerVB20Message(PlayerConnection playerConnection, Comms_VB20Msg vb20Msg)
        {
            if (vb20Msg == null) return;

            #region Process message
            Comms_CommsMsg msgToSend = null;
            switch (vb20Msg.VB20Type)
            {
                #region Set Alarm Output Message
                case VB20Type.SetAlarmOutput:
                    msgToSend = ProcessSetAlarmOutputRequest(playerConnection, vb20Msg);
                    break;
                #endregion
                #region Set Audio Recording Message
                case VB20Type.SetAudioRecording:
                    msgToSend = ProcessSetAudioRecordingRequest(playerConnection, vb20Msg);
                    break;
                #endregion
                #region Set Jpg Capture Message
                case VB20Type.SetJpgRecording:
                    msgToSend = ProcessSetJpgRecordingRequest(playerConnection, vb20Msg);
                    break;
                #endregion
                #region Eject Card Message
                case VB20Type.EjectCard:
                    msgToSend = ProcessEjectCardRequest(playerConnection, vb20Msg);
                    break;
                #endregion
                #region Data File Listing Request Message
                case VB20Type.DataFileListing:
                    msgToSend = ProcessDataFileListingRequest(playerConnection, vb20Msg);
                    break;
                #endregion
                #region Data File Request Message
                case VB20Type.DataFile:
                    msgToSend = ProcessDataFileRequest(playerConnection, vb20Msg);
                    break;
                #endregion
                #region Set Config As Default Message
                case VB20Type.SetConfigAsDefault:
                    msgToSend = ProcessSetConfigAsDefaultRequest(playerConnection, vb20Msg);
                    break;
                #endregion
                #region Remote Reset Message
                case VB20Type.RemoteReset:
                    msgToSend = ProcessRemoteResetRequest(playerConnection, vb20Msg);
                    break;
                #endregion
                #region Restore Default Config Message
                case VB20Type.RestoreDefaultConfig:
                    msgToSend = ProcessRestoreDefaultConfigRequest(playerConnection, vb20Msg);
                    break;
                #endregion
                #region Get Config File Message
                case VB20Type.GetConfigFile:
                    msgToSend = ProcessGetConfigFileRequest(playerConnection, vb20Msg);
                    break;
                #endregion
                #region Set Config File Message
                case VB20Type.SetConfigFile:
                    msgToSend = ProcessSetConfigFileRequest(playerConnection, vb20Msg);
                    break;
                #endregion
                #region Data File Count Message
                case VB20Type.DataFileCount:
                    msgToSend = ProcessDataFileCountRequest(playerConnection, vb20Msg);
                    break;
                #endregion

                #region Audio Out File Listing Request Message
                // Shares the data-file listing handler, which tells the two kinds apart by
                // VB20Type and queues audio-out requests under DataFileType.AudioOut.
                case VB20Type.AudioOutFileListing:
                    msgToSend = ProcessDataFileListingRequest(playerConnection, vb20Msg);
                    break;
                #endregion
                #region Start Audio Out Playback  Message
                case VB20Type.StartAudioOutPlayback:
                    msgToSend = ProcessStartAudioOutPlaybackRequest(playerConnection, vb20Msg);
                    break;
                #endregion
                #region Stop Audio Out Playback Message
                case VB20Type.StopAudioOutPlayback:
                    msgToSend = ProcessStopAudioOutPlaybackRequest(playerConnection, vb20Msg);
                    break;
                #endregion
                #region DataFileDelete Request Message
                case VB20Type.DataFileDelete:
                    msgToSend = ProcessDataFileDeleteRequest(playerConnection, vb20Msg);
                    break;
                #endregion
                #region Data File Full Listing Request Message
                case VB20Type.DataFileFullListing:
                    msgToSend = ProcessDataFileFullListingRequest(playerConnection, vb20Msg);
                    break;
                #endregion
                #region Set Playback Message
                case VB20Type.SetPlayback:
                    msgToSend = ProcessSetPlaybackRequest(playerConnection, vb20Msg);
                    break;
                #endregion
                #region Set Video Recording Message
                case VB20Type.SetVideoRecording:
                    msgToSend = ProcessSetVideoRecordingRequest(playerConnection, vb20Msg);
                    break;
                #endregion
                #region Client Alarm Event Status Message
                case VB20Type.AlarmEventStatus:
                    msgToSend = ProcessClientAlarmEventStatus(playerConnection, vb20Msg);
                    break;
                #endregion

                #region Alarm Event Log Request Message
                case VB20Type.AlarmEventLog:
                    msgToSend = ProcessAlarmEventLogRequest(playerConnection, vb20Msg);
                    break;
                #endregion

                #region Set VMD Playback Message
                case VB20Type.SetVMDPlayback:
                    msgToSend = ProcessSetVMDPlaybackRequest(playerConnection, vb20Msg);
                    break;
                #endregion
                #region Freeze Buffer Message
                case VB20Type.FreezeBuffer:
                    msgToSend = ProcessFreezeBufferRequest(playerConnection, vb20Msg);
                    break;
                #endregion
                #region Raw Image Message
                case VB20Type.RawImage:
                    msgToSend = ProcessRawImageRequest(playerConnection, vb20Msg);
                    break;
                #endregion
                #region Add Bookmark or GPS
                case VB20Type.AddBookmark:
                    msgToSend = ProcessAddBookmark(playerConnection, vb20Msg);
                    break;
                #endregion
                #region Get Historic Events
                case VB20Type.GetHistoricEvents:
                    msgToSend = ProcessGetHistoricEvents(playerConnection, vb20Msg);
                    break;
                #endregion
                #region Delete Trigger Events
                case VB20Type.DeleteTriggedEvents:
                    msgToSend = ProcessDeleteTriggeredEvents(playerConnection, vb20Msg);
                    break;
                #endregion
                #region Advanced Playback
                case VB20Type.AdvancedPlayback:
                    msgToSend = ProcessAdvancedPlayback(playerConnection, vb20Msg);
                    break;
                #endregion
                #region Cancel Download
                case VB20Type.CancelDownload:
                    msgToSend = ProcessCancelDownload(playerConnection, vb20Msg);
                    break;
                #endregion

                #region default
                // Types without a handler are forwarded to the encoder unchanged, whatever their
                // version.
                default:
                    msgToSend = vb20Msg;
                    break;
                    #endregion
            }
            #endregion

            // A null result means nothing goes to the encoder; any reply then arrives later
            // through the response handlers above.
            if (msgToSend != null)
            {
                SafeSendToEncoder(msgToSend);
            }
        }

        /// <summary>
        /// V1 and V3 pass through. V2 is rebuilt as V1 and V4 as V3, keeping every field. Example:
        /// a V4 for output 2, on, 5 seconds, ID 9 becomes V3(2, on, 5, 9). Other versions, or a
        /// failed cast, return null and the request is dropped.
        /// </summary>
        private Comms_CommsMsg ProcessSetAlarmOutputRequest(PlayerConnection playerConnection, Comms_VB20Msg vb20Msg)
        { //Set Alarm Output
            Comms_CommsMsg msgToSend = null;
            if (vb20Msg != null)
                switch (vb20Msg.Version)
                {
                    case 1:
                        msgToSend = vb20Msg;
                        break;
                    case 2:
                        Comms_SetAlarmOutputVB20MsgV2 msgV2 = vb20Msg as Comms_SetAlarmOutputVB20MsgV2;
                        if (msgV2 != null)
                            msgToSend = new Comms_SetAlarmOutputVB20MsgV1(msgV2.On, msgV2.Seconds, msgV2.ID);
                        break;
                    case 3:
                        msgToSend = vb20Msg;
                        break;
                    case 4:
                        Comms_SetAlarmOutputVB20MsgV4 msgV4 = vb20Msg as Comms_SetAlarmOutputVB20MsgV4;
                        if (msgV4 != null)
                            msgToSend = new Comms_SetAlarmOutputVB20MsgV3(msgV4.OutputId, msgV4.On, msgV4.Seconds, msgV4.ID);
                        break;
                }
            return msgToSend;
        }

        /// <summary>
        /// V1 passes through and V2 is rebuilt as V1 with the same status and ID. Any other version
        /// returns null, so nothing reaches the encoder.
        /// </summary>
        private Comms_CommsMsg ProcessClientAlarmEventStatus(PlayerConnection playerConnection, Comms_VB20Msg vb20Msg)
        {
            Comms_CommsMsg msgToSend = null;
            if (vb20Msg != null)
            {
                switch (vb20Msg.Version)
                {
                    case 1:
                        msgToSend = vb20Msg;
                        break;
                    case 2:
                        Comms_AlarmEventStatusVB20MsgV2 msgV2 = vb20Msg as Comms_AlarmEventStatusVB20MsgV2;
                        if (msgV2 != null)
                            msgToSend = new Comms_AlarmEventStatusVB20MsgV1(msgV2.AlarmEventStatus, msgV2.ID);
                        break;
                }
            }
            return msgToSend;
        }


        /// <summary>
        /// V1 passes through and V2 is rebuilt as V1 carrying On and ID. Other versions are
        /// dropped.
        /// </summary>
        private Comms_CommsMsg ProcessSetAudioRecordingRequest(PlayerConnection playerConnection, Comms_VB20Msg vb20Msg)
        { //Set Audio Recording
            Comms_CommsMsg msgToSend = null;
            if (vb20Msg != null)
                switch (vb20Msg.Version)
                {
                    case 1:
                        msgToSend = vb20Msg;
                        break;
                    case 2:
                        Comms_SetAudioRecordingVB20MsgV2 msgV2 = vb20Msg as Comms_SetAudioRecordingVB20MsgV2;
                        if (msgV2 != null)
                            msgToSend = new Comms_SetAudioRecordingVB20MsgV1(msgV2.On, msgV2.ID);
                        break;
                }
            return msgToSend;
        }

        /// <summary>
        /// Same conversion as audio recording: V2 becomes V1 with On and ID, V1 is passed on, and
        /// anything else returns null.
        /// </summary>
        private Comms_CommsMsg ProcessSetJpgRecordingRequest(PlayerConnection playerConnection, Comms_VB20Msg vb20Msg)
        { //Set JPG Capture
            Comms_CommsMsg msgToSend = null;
            if (vb20Msg != null)
                switch (vb20Msg.Version)
                {
                    case 1:
                        msgToSend = vb20Msg;
                        break;
                    case 2:
                        Comms_SetJpgRecordingVB20MsgV2 msgV2 = vb20Msg as Comms_SetJpgRecordingVB20MsgV2;
                        if (msgV2 != null)
                            msgToSend = new Comms_SetJpgRecordingVB20MsgV1(msgV2.On, msgV2.ID);
                        break;
                }
            return msgToSend;
        }

        /// <summary>
        /// V2 is rebuilt as a V1 that carries only the ID. Other versions besides V1 are dropped.
        /// </summary>
        private Comms_CommsMsg ProcessEjectCardRequest(PlayerConnection playerConnection, Comms_VB20Msg vb20Msg)
        { //Eject Card
            Comms_CommsMsg msgToSend = null;
            if (vb20Msg != null)
                switch (vb20Msg.Version)
                {
                    case 1:
                        msgToSend = vb20Msg;
                        break;
                    case 2:
                        Comms_EjectCardVB20MsgV2 msgV2 = vb20Msg as Comms_EjectCardVB20MsgV2;
                        if (msgV2 != null)
                            msgToSend = new Comms_EjectCardVB20MsgV1(msgV2.ID);
                        break;
                }
            return msgToSend;
        }

        /// <summary>
        /// Works out which data file type is being listed, queues the player under that type, and
        /// decides whether the encoder must be asked again or an outstanding request already covers
        /// it. Only versions 1 and 2 of DataFileListing and AudioOutFileListing are accepted. A
        /// null player connection also yields null.
        /// </summary>
        private Comms_CommsMsg ProcessDataFileListingRequest(PlayerConnection playerConnection, Comms_VB20Msg vb20Msg)
        { //Data File Listing
            DataFileType dataFileType;
            Comms_CommsMsg retval = null;

            if (vb20Msg != null && playerConnection != null)
            {
                Boolean validMsg = true;
                // A value is assigned up front because the lambda below captures dataFileType, and
                // C# requires it to be definitely assigned. Video is never used for an invalid
                // message, since validMsg gates the lambda.
                dataFileType = DataFileType.Video;
                if (vb20Msg.VB20Type == VB20Type.AudioOutFileListing)
                {
                    if (vb20Msg.Version == 1 || vb20Msg.Version == 2)
                        dataFileType = DataFileType.AudioOut;
                    else
                        validMsg = false;
                }
                else if (vb20Msg.VB20Type == VB20Type.DataFileListing)
                {
                    if (vb20Msg.Version == 1)
                        dataFileType = ((Comms_DataFileListingReqVB20MsgV1)vb20Msg).DataFileType;
                    else if (vb20Msg.Version == 2)
                        dataFileType = ((Comms_DataFileListingReqVB20MsgV2)vb20Msg).DataFileType;
                    else
                        validMsg = false;
                }
                else
                    validMsg = false;
                if (validMsg)
                {
                    Globals.MyLock(_dataFileListingRequests, "_dataFileListingRequests", () =>
                    {
                        // One request list exists per data file type. Its Requests dictionary is
                        // keyed by player connection, so a player is queued at most once per type,
                        // and a repeat request keeps the first message stored.
                        ClientVB20Requests listingList;
                        if (!_dataFileListingRequests.TryGetValue(dataFileType, out listingList))
                        {
                            listingList = new ClientVB20Requests();
                            _dataFileListingRequests.Add(dataFileType, listingList);
                        }
                        // Coalesces requests within 10 seconds of the last one forwarded. Example:
                        // a first request at tick T finds the list empty, is queued, stamps T and
                        // is forwarded. A second player at T+4000 is only queued and null is
                        // returned. A request at T+12000 is forwarded again and restamps. The
                        // subtraction is unchecked int arithmetic, so it stays correct across
                        // TickCount wraparound.
                        if (listingList.Requests.Count > 0 && Environment.TickCount - listingList.LastTickCount < 10000)
                        {
                            if (!listingList.Requests.ContainsKey(playerConnection))
                                listingList.Requests.Add(playerConnection, vb20Msg);
                        }
                        else
                        {
                            if (!listingList.Requests.ContainsKey(playerConnection))
                                listingList.Requests.Add(playerConnection, vb20Msg);
                            listingList.LastTickCount = Environment.TickCount;
                            // Any version other than 1 is rebuilt as a parameterless-style V1
                            // request. An AudioOut listing becomes an audio-out V1 request and any
                            // other type becomes a DataFileListing V1 for that type. Version 1
                            // messages of either kind are forwarded unchanged.
                            if (vb20Msg.Version != 1)
                                retval = dataFileType != DataFileType.AudioOut ? (Comms_CommsMsg)new Comms_DataFileListingReqVB20MsgV1(dataFileType) : new Comms_AudioOutFileListingReqVB20MsgV1();
                            else
                                retval = vb20Msg;
                        }
                    });
                }
            }
            return retval;
        }
        #endregion
    }
}
