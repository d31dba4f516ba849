/*
 * Turns a received byte buffer into a typed message object, choosing the concrete class from the
 * leading bytes. Byte 0 picks the message family; for the nested VB20 and pass-through families,
 * byte 1 picks the subtype and byte 2 the version, and for the UDP family byte 1 picks the
 * subtype. ClientCreate and EncoderCreate both go through Create, which hands VB20 and
 * pass-through buffers straight to their nested factories and sends every other type to
 * CreateClientMsg or CreateEncoderMsg, depending on which side sent the bytes. The factories that
 * build messages catch construction failures, write a trace error and return null. Callers
 * therefore get null, not an exception, for empty, malformed or unrecognised input. No state is
 * kept between calls, and every method is static, so calls can come in any order.
 */
using System;
using System.Linq;
using System.Text;
using Melledor.StreamingServer.CommsMessages;
using Melledor.StreamingServer.CommsMessages.Client;
using Melledor.StreamingServer.CommsMessages.Encoder;
using Melledor.StreamingServer.CommsMessages.PTT;
using Melledor.StreamingServer.CommsMessages.VB20;
using Melledor.StreamingServer.CommsMessages.AlertServer;
using Melledor.StreamingServer.CommsMessages.Encoder.UDP;
using Melledor.StreamingServer.CommsMessages.PassThrough;

namespace Melledor.StreamingServer
{
    /// <summary>
    /// A static-only factory. The private constructor below stops it being instantiated, and the
    /// class itself holds no fields, so calls into it share no state here.
    /// </summary>
    class ServerMsg
    {
        #region private constructor - must use Create()

        /// <summary>
        /// Private so the class cannot be instantiated; callers use the static entry points or the
        /// public per-family factories.
        /// </summary>
        private ServerMsg() { }

        #endregion
        
        #region public methods

        /// <summary>
        /// Entry point for buffers received from a client connection; it passes fromClient true to
        /// Create. It returns null for a null or empty buffer and for any buffer that the chosen
        /// factory cannot build a message from.
        /// </summary>
        public static Comms_CommsMsg ClientCreate(byte[] bytes)
        {
            // messages FROM the client
            return Create(true, bytes);
        }

        /// <summary>
        /// Entry point for buffers received from an encoder connection. The only difference from
        /// ClientCreate is fromClient false. That flips the direction flag given to the VB20 and
        /// pass-through factories, and it sends all other types to CreateEncoderMsg instead of
        /// CreateClientMsg.
        /// </summary>
        public static Comms_CommsMsg EncoderCreate(byte[] bytes)
        {
            // messages FROM the encoder
            return Create(false, bytes);
        }

        #endregion

        #region private methods

        /// <summary>
        /// Dispatches on byte 0. Three family bytes are handled here before the side-specific
        /// tables see them. For VB20 and pass-through, the direction flag handed on is the inverse
        /// of fromClient. Alert-server buffers always go through the client table. Any other type
        /// byte is parsed by the factory for the side that sent it.
        /// </summary>
        private static Comms_CommsMsg Create(bool fromClient, byte[] bytes)
        {
            // Stays null for a null or zero-length buffer, so both entry points return null
            // without logging anything in that case.
            Comms_CommsMsg msg = null;

            // Null and zero-length buffers skip dispatch entirely. A buffer with at least one byte
            // always reaches one of the factories below.
            if ( bytes != null && bytes.Length > 0 )
            {
                // Reading index 0 cannot go out of range because of the length guard above. Bytes
                // past index 0 are read only inside the factories, which catch the index error
                // when a buffer is too short.
                Byte type = bytes[0];
                // The case labels mix EncoderMsgType and ClientMsgType values cast to Byte. C#
                // rejects duplicate case values, so these three type bytes must differ from one
                // another.
                switch (type)
                {
                    //if VB20 message type - additional checking for right enpoint
                    // ** REMEMBER TO UPDATE CreateVB20() **
                    case (Byte)EncoderMsgType.VB20_MSG:
                        // The direction flag is inverted here. A buffer from a client is parsed
                        // with isClient false, which in CreateVB20 selects the request and Set
                        // classes. A buffer from an encoder is parsed with isClient true, which
                        // selects the response and status classes. Example: a SetAlarmOutput
                        // buffer arriving through EncoderCreate yields null, because CreateVB20
                        // builds that subtype only when isClient is false.
                        if (fromClient)
                            msg = CreateVB20(false, bytes);  // client of an VB20 encoder is ALWAYS a client
                        else
                            msg = CreateVB20(true, bytes);  // an encoder can be an 'encoder' OR a 'client' here
                        break;

                    // Is this message an Alert Server Message?
                    case (Byte)ClientMsgType.ALERT_SERVER_MSG:
                        // Alert-server messages are built the same way whichever side sent them,
                        // so this case ignores fromClient. CreateClientMsg builds it inside its
                        // try/catch, so a malformed message gives null.
                        msg = CreateClientMsg(bytes);
                        break;

                    // Is this message a Pass Through message?
                    case ((Byte)EncoderMsgType.PASS_THROUGH_V2_MSG):
                        // Same inversion as the VB20 case. From a client, CreatePassThrough gets
                        // isClient false and builds the Req form of paired subtypes; from an
                        // encoder it gets true and builds the Res form. Subtypes limited to one
                        // direction come back null when they arrive from the other side. Examples
                        // are ProfileChange, accepted only with false, and EncoderType, accepted
                        // only with true.
                        if (fromClient)
                            msg = CreatePassThrough(false, bytes);  //client of an v2 protocal encoder is ALWAYS a client
                        else
                            msg = CreatePassThrough(true, bytes);  // an encoder can be an 'encoder' OR a 'client' here
                        break;
                    // Types not intercepted above use the table for the sending side. A type byte
                    // unknown to that table still produces a generic Comms_CommsMsg rather than
                    // null.
                    default:

                        // The per-side factories catch every exception and return null.
                        if (fromClient)
                            msg = ServerMsg.CreateClientMsg(bytes);
                        else
                            msg = ServerMsg.CreateEncoderMsg(bytes);
                        break;
                }
            }
            // Null when the buffer was null or empty, or when the selected factory failed or had
            // no class for that subtype, version and direction.
            return msg;
        }

        /// <summary>
        /// Encoder-side table keyed on byte 0 read as EncoderMsgType. It is public and can be
        /// called directly. When it is, VB20 and pass-through buffers are parsed with isClient
        /// false, whereas Create gives encoder buffers isClient true for those two families.
        /// </summary>
        public static Comms_CommsMsg CreateEncoderMsg(byte[] b)
        {
            Comms_CommsMsg msg = null;
            // A null buffer throws on the b[0] read below and ends in the catch, which logs
            // "(null)" and returns null. Any exception thrown by a message constructor ends the
            // same way.
            try
            {
                //the first byte of every comms message is the type of message
                switch ((EncoderMsgType)b[0])
                {
                    case (EncoderMsgType.VIDEO_STREAM_INFO_MSG):
                        // Constructors receive the complete buffer, type byte included; nothing is
                        // sliced off before parsing, here or in the nested factories.
                        msg = new Comms_VideoStreamInfoMsg(b);
                        break;
                    case (EncoderMsgType.AUDIO_STREAM_INFO_MSG):
                        msg = new Comms_AudioStreamInfoMsg(b);
                        break;
                    case (EncoderMsgType.STOPPED_SENDING_MSG):
                        msg = new Comms_StoppedSendingMsg(b);
                        break;
                    // Both the Encoder and Client namespaces imported above define classes named
                    // Comms_PacketDataMsg, Comms_SIInitMsg, Comms_ErrorMsg and
                    // Comms_RawFrameIdMsg. Those names are therefore qualified to pick the Encoder
                    // one.
                    case (EncoderMsgType.PACKET_DATA_MSG):
                        msg = new CommsMessages.Encoder.Comms_PacketDataMsg(b);
                        break;
                    case (EncoderMsgType.SI_INIT_MSG):
                        msg = new CommsMessages.Encoder.Comms_SIInitMsg(b);
                        break;
                    case (EncoderMsgType.START_SENDING_MSG):
                        msg = new Comms_StartSendingMsg(b);
                        break;
                    case (EncoderMsgType.STOP_SENDING_MSG):
                        msg = new Comms_StopSendingMsg(b);
                        break;
                    case (EncoderMsgType.RESTART_SENDING_MSG):
                        msg = new Comms_ReStartSendingMsg(b);
                        break;
                    case (EncoderMsgType.SI_REQUEST_MSG):
                        msg = new Comms_SIRequestMsg(b);
                        break;
                    case (EncoderMsgType.STATUS_REPORT_MSG):
                        msg = new Comms_StatusReportMsg(b);
                        break;
                    // CreatePassThrough catches and logs its own exceptions. A bad pass-through
                    // buffer therefore returns null here without reaching this method's catch or
                    // its log line.
                    case (EncoderMsgType.PASS_THROUGH_V2_MSG):
                        msg = CreatePassThrough(false, b);
                        break;
                    case (EncoderMsgType.STREAM_ID_MSG):
                        msg = new Comms_StreamIdMsg(b);
                        break;
                    case (EncoderMsgType.PING_MSG):
                        msg = new Comms_PingMsg(b);
                        break;
                    case (EncoderMsgType.XML_MSG):
                        msg = new Comms_XmlMsg(b);
                        break;
                    case (EncoderMsgType.ERROR_MSG):
                        msg = new CommsMessages.Encoder.Comms_ErrorMsg(b);
                        break;
                    case (EncoderMsgType.RAW_FRAMEID_MSG):
                        msg = new CommsMessages.Encoder.Comms_RawFrameIdMsg(b);
                        break;
                    // UDP protocol messages carry a second-level subtype in byte 1.
                    // CreateUdpProtocolMsg returns null both for an unrecognised subtype and after
                    // catching an error.
                    case (EncoderMsgType.UDP_PROTOCOL_MSG):
                        msg = CreateUdpProtocolMsg(b);
                        break;
                    case (EncoderMsgType.ENCODER_INFO):
                        msg = new Comms_EncoderInfoMsg(b);
                        break;
                    // The PTT classes are the same ones used by the client table, so the same
                    // class is built whichever side sent the buffer. Only the enum used to read
                    // byte 0 differs.
                    case (EncoderMsgType.PTT_INIT_MSG):
                        msg = new Comms_PTTInitMsg(b);
                        break;
                    case (EncoderMsgType.PTT_DATA_MSG):
                        msg = new Comms_PTTDataMsg(b);
                        break;
                    case (EncoderMsgType.PTT_REQUEST_MSG):
                        msg = new Comms_PTTRequestMsg(b);
                        break;
                    case (EncoderMsgType.PTT_STATUS_MSG):
                        msg = new Comms_PTTStatusMsg(b);
                        break;
                    // CreateVB20 swallows its own exceptions. A malformed VB20 buffer gives null
                    // here, and its trace entry carries the VB20 prefix rather than this method's.
                    case (EncoderMsgType.VB20_MSG):
                        msg = CreateVB20(false, b);  // call with isClient == false to parse as encoder rather than client
                        break;
                    // Unknown type bytes are not rejected here. They are wrapped in the generic
                    // base message, so the caller gets an object unless that constructor throws.
                    default:
                        msg = new Comms_CommsMsg(b);
                        break;
                }
            }
            catch (Exception e)
            {
                // HResult is printed in hex via {0:X}. The whole buffer is printed as
                // hyphen-separated hex pairs from BitConverter.ToString; for example, bytes 0x05
                // 0x1F become "05-1F". Large buffers are logged in full here, unlike the 20-byte
                // cap in CreateUdpProtocolMsg.
                System.Diagnostics.Trace.TraceError("EncoderMsg.Create failed: 0x{0:X}{1}{2}", e.HResult, Environment.NewLine, (null == b) ? "(null)" : BitConverter.ToString(b));
                msg = null;
            }
            return msg;
        }

        /// <summary>
        /// Parses the UDP protocol family. Byte 0 is not examined here, and byte 1 selects one of
        /// three message classes. Any other byte 1 value leaves msg null and writes no log entry.
        /// </summary>
        public static Comms_CommsMsg CreateUdpProtocolMsg(byte[] bytes)
        {
            Comms_CommsMsg msg = null;
            try
            {
                // A null buffer returns null without an exception. A one-byte buffer throws on
                // bytes[1] and is caught below.
                if (bytes != null)
                {
                    // There is no default branch, so subtypes other than Supported, StatusOK and
                    // MissingPackets drop out of the switch and return null.
                    switch ((UdpProtocolType)bytes[1] )
                    {
                        case UdpProtocolType.Supported:
                            msg = new Comms_UdpSupportedMsg( bytes );
                            break;

                        case UdpProtocolType.StatusOK:
                            msg = new Comms_UdpStatusReportMsg( bytes );
                            break;

                        case UdpProtocolType.MissingPackets:
                            msg = new Comms_UdpMissingPacketsMsg( bytes );
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                // Logs at most the first 20 bytes, with Math.Min keeping the count within the
                // array. A 1,500-byte packet logs 20 pairs, and a 3-byte one logs all three. msg
                // is still null whenever this runs, because it is assigned only after a
                // constructor returns, so every caught failure is logged.
                if (null == msg) System.Diagnostics.Trace.TraceError(String.Format("UdpProtocolMsg.Create() : 0x{0:X}{1}{2}", e.HResult, Environment.NewLine, (null == bytes) ? "(null)" : BitConverter.ToString(bytes, 0, Math.Min(20,bytes.Length))));
                msg = null;
            }
            return msg;
        }

        /// <summary>
        /// Client-side table keyed on byte 0 read as ClientMsgType, with the same failure behaviour
        /// as CreateEncoderMsg. When called directly, it parses VB20 and pass-through buffers with
        /// isClient true, whereas Create routes client buffers to those factories with isClient
        /// false.
        /// </summary>
        public static Comms_CommsMsg CreateClientMsg(byte[] b)
        {
            Comms_CommsMsg msg = null;

            try
            {

                // A null buffer throws on b[0] and is caught below, returning null. A type byte
                // that matches no case builds a plain Comms_CommsMsg.
                switch ((ClientMsgType) b[0]) //the first byte of every comms message is the type of message
                {
                    case (ClientMsgType.PLAYER_INFO_MSG):
                        msg = new Comms_PlayerInfoMsg( b );
                        break;
                    case (ClientMsgType.STREAM_REQUEST_MSG):
                        msg = new Comms_StreamRequestMsg( b );
                        break;
                    // Qualified because the Encoder namespace has a class with the same short
                    // name. The SI init, packet data and raw frame id cases here are qualified for
                    // the same reason.
                    case (ClientMsgType.ERROR_MSG):
                        msg = new CommsMessages.Client.Comms_ErrorMsg(b);
                        break;
                    case (ClientMsgType.SI_INIT_MSG):
                        msg = new CommsMessages.Client.Comms_SIInitMsg( b );
                        break;
                    case (ClientMsgType.PLAYER_REPORT_MSG):
                        msg = new Comms_PlayerReportMsg( b );
                        break;
                    case (ClientMsgType.PACKET_DATA_MSG):
                        msg = new CommsMessages.Client.Comms_PacketDataMsg( b );
                        break;
                    case (ClientMsgType.WAITING_FOR_SOURCE_MSG):
                        msg = new Comms_WaitingForSourceMsg( b );
                        break;
                    case (ClientMsgType.STREAM_INFO_MSG):
                        msg = new Comms_StreamInfoMsg( b );
                        break;
                    case (ClientMsgType.START_STREAMING_MSG):
                        msg = new Comms_StartStreamingMsg(b);
                        break;
                    case (ClientMsgType.STOP_STREAMING_MSG):
                        msg = new Comms_StopStreamingMsg(b);
                        break;
                    case (ClientMsgType.AUTHENTICATE_MSG):
                        msg = new Comms_AuthenticateMsg(b);
                        break;
                    case (ClientMsgType.STREAMS_DESCRIBE_MSG):
                        msg = new Comms_StreamsDescribeMsg(b);
                        break;
                    case (ClientMsgType.AVAILABLE_STREAMS_MSG):
                        msg = new Comms_AvailableStreamsMsg(b);
                        break;
                    case (ClientMsgType.INTRA_REQUEST_MSG):
                        msg = new Comms_IntraRequestMsg(b);
                        break;
                    case (ClientMsgType.RAW_FRAMEID_MSG):
                        msg = new CommsMessages.Client.Comms_RawFrameIdMsg(b);
                        break;
                    case (ClientMsgType.PERMISSIONS_MSG):
                        msg = new Comms_PermissionsMsg(b);
                        break;
                    case (ClientMsgType.CONNECTION_TYPE_MSG):
                        msg = new Comms_ConnectionTypeMsg(b);
                        break;
                    case (ClientMsgType.CONFIG_UPDATE_MSG):
                        msg = new Comms_ConfigUpdateMsg(b);
                        break;
                    case (ClientMsgType.SET_DYNAMIC_STREAM_MSG):
                        msg = new Comms_SetDynamicStreamMsg(b);
                        break;
                    case (ClientMsgType.PTT_INIT_MSG):
                        msg = new Comms_PTTInitMsg(b);
                        break;
                    case (ClientMsgType.PTT_DATA_MSG):
                        msg = new Comms_PTTDataMsg(b);
                        break;
                    case (ClientMsgType.PTT_REQUEST_MSG):
                        msg = new Comms_PTTRequestMsg(b);
                        break;
                    case (ClientMsgType.PTT_STATUS_MSG):
                        msg = new Comms_PTTStatusMsg(b);
                        break;
                    // This type builds one class directly and does not go through
                    // CreatePassThrough's subtype and version dispatch.
                    case (ClientMsgType.STREAM_PASS_THROUGH_V2_MSG):
                        msg = new Comms_StreamPassthroughMsg(b);
                        break;
                    // CreatePassThrough catches its own exceptions, so failures return null here
                    // without this method's log line.
                    case (ClientMsgType.PASS_THROUGH_V2_MSG):
                        msg = CreatePassThrough(true, b);  // call with isClient == true to parse as client rather than encoder
                        break;

                    // ** REMEMBER TO UPDATE CreateVB20() **
                    case (ClientMsgType.VB20_MSG):
                        msg = CreateVB20(true, b);  // call with isClient == true to parse as client rather than encoder
                        break;

                    // Create also uses this path for alert-server buffers from either side, since
                    // it calls CreateClientMsg for that type whatever fromClient is.
                    case (ClientMsgType.ALERT_SERVER_MSG):
                        msg = new Comms_AlertServerMsg(b);
                        break;

                    case (ClientMsgType.SERVER_INFO_MSG):
                        msg = new Comms_ServerInformationMsg(b);
                        break;
                    // As in the encoder table, unmatched type bytes become the generic base
                    // message rather than null.
                    default:
                        msg = new Comms_CommsMsg(b);
                        break;
                }
            }
            catch (Exception e)
            {
                // Same format as the encoder-side log, with the full buffer as hex pairs. Only the
                // prefix shows which table failed.
                System.Diagnostics.Trace.TraceError("ClientMsg.Create failed: 0x{0:X}{1}{2}", e.HResult, Environment.NewLine, (null == b) ? "(null)" : BitConverter.ToString(b));
                msg = null;
            }

            return msg;
        }

        /// <summary>
        /// Creates an VB20 message.  
        /// IMPORTANT: Should only be used for client / encoder messages 
        /// because an encoder can also act as a client i.e. the isClient parameter is required to accurately determine direction
        /// </summary>
        /// <param name="isClient">is the message coming FROM the client</param>
        /// <param name="bytes">bytes for VB20 message</param>
        /// <returns></returns>
        private static Comms_VB20Msg CreateVB20(bool isClient, byte[] bytes)
        {
            // Within this method, isClient true selects Res and status classes, and false selects
            // Req and Set classes. msg stays null when a known subtype has an unlisted version
            // byte, or when that version exists only for the other direction. Only an unknown
            // subtype falls back to the generic Comms_VB20Msg.
            Comms_VB20Msg msg = null;

            try
            {
                // A null buffer returns null with no log entry. A buffer shorter than 2 bytes
                // always throws below. One of exactly 2 bytes throws only for a listed subtype,
                // because every listed case reads bytes[2].
                if (bytes != null)
                {
                    // Byte 1 is the VB20 subtype. Byte 2, read inside each case, is the message
                    // version.
                    VB20Type type = (VB20Type)bytes[1];

                    switch (type)
                    {
                        case VB20Type.AlarmInputStatus:
                            // Each version byte maps to its own class, and versions outside 1 to 4
                            // leave msg null. This subtype is built only when isClient is true, so
                            // the same buffer parsed with isClient false gives null.
                            switch (bytes[2])
                            {
#pragma warning disable CS0618 // Type or member is obsolete
                                case 1: if (isClient) msg = new Comms_AlarmInputStatusVB20MsgV1(bytes); break;
#pragma warning restore CS0618 // Type or member is obsolete
                                case 2: if (isClient) msg = new Comms_AlarmInputStatusVB20MsgV2(bytes); break;
                                case 3: if (isClient) msg = new Comms_AlarmInputStatusVB20MsgV3(bytes); break;
                                case 4: if (isClient) msg = new Comms_AlarmInputStatusVB20MsgV4(bytes); break;
                            }
                            break;

                        case VB20Type.AlarmOutputStatus:
                            switch (bytes[2])
                            {
#pragma warning disable CS0618 // Type or member is obsolete
                                case 1: if (isClient) msg = new Comms_AlarmOutputStatusVB20MsgV1(bytes); break;
#pragma warning restore CS0618 // Type or member is obsolete
                                case 2: if (isClient) msg = new Comms_AlarmOutputStatusVB20MsgV2(bytes); break;
                                case 3: if (isClient) msg = new Comms_AlarmOutputStatusVB20MsgV3(bytes); break;
                                case 4: if (isClient) msg = new Comms_AlarmOutputStatusVB20MsgV4(bytes); break;
                            }
                            break;

                        // Set commands are the reverse of the status subtypes above: they are
                        // built only when isClient is false, and give null when isClient is true.
                        case VB20Type.SetAlarmOutput:
                            switch (bytes[2])
                            {
#pragma warning disable CS0618 // Type or member is obsolete
                                case 1: if (!isClient) msg = new Comms_SetAlarmOutputVB20MsgV1(bytes); break;
#pragma warning restore CS0618 // Type or member is obsolete
                                case 2: if (!isClient) msg = new Comms_SetAlarmOutputVB20MsgV2(bytes); break;
                                case 3: if (!isClient) msg = new Comms_SetAlarmOutputVB20MsgV3(bytes); break;
                                case 4: if (!isClient) msg = new Comms_SetAlarmOutputVB20MsgV4(bytes); break;
                            }
                            break;

                        case VB20Type.SetAudioRecording:
                            switch (bytes[2])
                            {
#pragma warning disable CS0618 // Type or member is obsolete
                                case 1: if (!isClient) msg = new Comms_SetAudioRecordingVB20MsgV1(bytes); break;
#pragma warning restore CS0618 // Type or member is obsolete
                                case 2: if (!isClient) msg = new Comms_SetAudioRecordingVB20MsgV2(bytes); break;
                            }
                            break;

                        // Versions 1 and 2 only, built only when isClient is true.
                        case VB20Type.AudioRecordingStatus:
                            switch (bytes[2])
                            {
#pragma warning disable CS0618 // Type or member is obsolete
                                case 1: if (isClient) msg = new Comms_AudioRecordingStatusVB20MsgV1(bytes); break;
#pragma warning restore CS0618 // Type or member is obsolete
                                case 2: if (isClient) msg = new Comms_AudioRecordingStatusVB20MsgV2(bytes); break;
                            }
                            break;

                        case VB20Type.SetJpgRecording:
                            switch (bytes[2])
                            {
#pragma warning disable CS0618 // Type or member is obsolete
                                case 1: if (!isClient) msg = new Comms_SetJpgRecordingVB20MsgV1(bytes); break;
#pragma warning restore CS0618 // Type or member is obsolete
                                case 2: if (!isClient) msg = new Comms_SetJpgRecordingVB20MsgV2(bytes); break;
                            }
                            break;

                        case VB20Type.JpgRecordingStatus:
                            switch (bytes[2])
                            {
#pragma warning disable CS0618 // Type or member is obsolete
                                case 1: if (isClient) msg = new Comms_JpgRecordingStatusVB20MsgV1(bytes); break;
#pragma warning restore CS0618 // Type or member is obsolete
                                case 2: if (isClient) msg = new Comms_JpgRecordingStatusVB20MsgV2(bytes); break;
                            }
                            break;

                        case VB20Type.EjectCard:
                            switch (bytes[2])
                            {
#pragma warning disable CS0618 // Type or member is obsolete
                                case 1: if (!isClient) msg = new Comms_EjectCardVB20MsgV1(bytes); break;
#pragma warning restore CS0618 // Type or member is obsolete
                                case 2: if (!isClient) msg = new Comms_EjectCardVB20MsgV2(bytes); break;
                            }
                            break;

                        case VB20Type.CardStatus:
                            switch (bytes[2])
                            {
#pragma warning disable CS0618 // Type or member is obsolete
                                case 1: if (isClient) msg = new Comms_CardStatusVB20MsgV1(bytes); break;
#pragma warning restore CS0618 // Type or member is obsolete
                                case 2: if (isClient) msg = new Comms_CardStatusVB20MsgV2(bytes); break;
                            }
                            break;

                        // For versions 1 and 2 there is a request class for isClient false and a
                        // response class for true. Versions 3 and 4 exist only as responses.
                        // Example: subtype DataFileListing, version 3, with isClient false returns
                        // null.
                        case VB20Type.DataFileListing:
                            switch (bytes[2])
                            {
#pragma warning disable CS0618 // Type or member is obsolete
                                case 1: if (isClient) msg = new Comms_DataFileListingResVB20MsgV1(bytes); else msg = new Comms_DataFileListingReqVB20MsgV1(bytes); break;
#pragma warning restore CS0618 // Type or member is obsolete
                                case 2: if (isClient) msg = new Comms_DataFileListingResVB20MsgV2(bytes); else msg = new Comms_DataFileListingReqVB20MsgV2(bytes); break;
                                case 3: if (isClient) msg = new Comms_DataFileListingResVB20MsgV3(bytes); break;
                                case 4: if (isClient) msg = new Comms_DataFileListingResVB20MsgV4(bytes); break;
                            }
                            break;

                        // DataFile has the same shape as DataFileListing: paired classes for
                        // versions 1 and 2, and response-only classes for 3 and 4.
                        case VB20Type.DataFile:
                            switch (bytes[2])
                            {
#pragma warning disable CS0618 // Type or member is obsolete
                                case 1: if (isClient) msg = new Comms_DataFileResVB20MsgV1(bytes); else msg = new Comms_DataFileReqVB20MsgV1(bytes); break;
#pragma warning restore CS0618 // Type or member is obsolete
                                case 2: if (isClient) msg = new Comms_DataFileResVB20MsgV2(bytes); else msg = new Comms_DataFileReqVB20MsgV2(bytes); break;
                                case 3: if (isClient) msg = new Comms_DataFileResVB20MsgV3(bytes); break;
                                case 4: if (isClient) msg = new Comms_DataFileResVB20MsgV4(bytes); break;
                            }
                            break;

                        case VB20Type.GPS:
                            switch (bytes[2])
                            {
#pragma warning disable CS0618 // Type or member is obsolete
                                case 1: if (isClient) msg = new Comms_GPSStatusVB20MsgV1(bytes); break;
#pragma warning restore CS0618 // Type or member is obsolete
                                case 2: if (isClient) msg = new Comms_GPSStatusVB20MsgV2(bytes); break;
                            }
                            break;

                        // SetConfigAsDefault, and RestoreDefaultConfig further down, are built
                        // only when isClient is false, for versions 1 and 2.
                        case VB20Type.SetConfigAsDefault:
                            switch (bytes[2])
                            {
#pragma warning disable CS0618 // Type or member is obsolete
                                case 1: if (!isClient) msg = new Comms_SetConfigAsDefaultVB20MsgV1(bytes); break;
#pragma warning restore CS0618 // Type or member is obsolete
                                case 2: if (!isClient) msg = new Comms_SetConfigAsDefaultVB20MsgV2(bytes); break;
                            }
                            break;

                        // Both branches build the same class, so RemoteReset is accepted in either
                        // direction for versions 1 and 2.
                        case VB20Type.RemoteReset:
                            switch (bytes[2])
                            {
#pragma warning disable CS0618 // Type or member is obsolete
                                case 1: if (!isClient) msg = new Comms_RemoteResetVB20MsgV1(bytes); else msg = new Comms_RemoteResetVB20MsgV1(bytes); break;
#pragma warning restore CS0618 // Type or member is obsolete
                                case 2: if (!isClient) msg = new Comms_RemoteResetVB20MsgV2(bytes); else msg = new Comms_RemoteResetVB20MsgV2(bytes); break;
                            }
                            break;

                        case VB20Type.RestoreDefaultConfig:
                            switch (bytes[2])
                            {
#pragma warning disable CS0618 // Type or member is obsolete
                                case 1: if (!isClient) msg = new Comms_RestoreDefaultConfigVB20MsgV1(bytes); break;
#pragma warning restore CS0618 // Type or member is obsolete
                                case 2: if (!isClient) msg = new Comms_RestoreDefaultConfigVB20MsgV2(bytes); break;
                            }
                            break;

                        // GetConfigFile, SetConfigFile, GetDateTime and DataFileCount below all
                        // use the paired pattern: versions 1 and 2, a Res class for isClient true
                        // and a Req class for false.
                        case VB20Type.GetConfigFile:
                            switch (bytes[2])
                            {
#pragma warning disable CS0618 // Type or member is obsolete
                                case 1: if (isClient) msg = new Comms_GetConfigFileResVB20MsgV1(bytes); else msg = new Comms_GetConfigFileReqVB20MsgV1(bytes); break;
#pragma warning restore CS0618 // Type or member is obsolete
                                case 2: if (isClient) msg = new Comms_GetConfigFileResVB20MsgV2(bytes); else msg = new Comms_GetConfigFileReqVB20MsgV2(bytes); break;
                            }
                            break;

                        case VB20Type.SetConfigFile:
                            switch (bytes[2])
                            {
#pragma warning disable CS0618 // Type or member is obsolete
                                case 1: if (isClient) msg = new Comms_SetConfigFileResVB20MsgV1(bytes); else msg = new Comms_SetConfigFileReqVB20MsgV1(bytes); break;
#pragma warning restore CS0618 // Type or member is obsolete
                                case 2: if (isClient) msg = new Comms_SetConfigFileResVB20MsgV2(bytes); else msg = new Comms_SetConfigFileReqVB20MsgV2(bytes); break;
                            }
                            break;

                        // SetDateTime has only version 1 and only the isClient false form; every
                        // other combination returns null.
                        case VB20Type.SetDateTime:
                            if (bytes[2] == 1) if (!isClient) msg = new Comms_SetDateTimeVB20MsgV1(bytes);
                            break;

                        case VB20Type.GetDateTime:
                            switch (bytes[2])
                            {
#pragma warning disable CS0618 // Type or member is obsolete
                                case 1: if (isClient) msg = new Comms_DateTimeResVB20MsgV1(bytes); else msg = new Comms_DateTimeReqVB20MsgV1(bytes); break;
#pragma warning restore CS0618 // Type or member is obsolete
                                case 2: if (isClient) msg = new Comms_DateTimeResVB20MsgV2(bytes); else msg = new Comms_DateTimeReqVB20MsgV2(bytes); break;
                            }
                            break;

                        case VB20Type.DataFileCount:
                            switch (bytes[2])
                            {
#pragma warning disable CS0618 // Type or member is obsolete
                                case 1: if (isClient) msg = new Comms_DataFileCountResVB20MsgV1(bytes); else msg = new Comms_DataFileCountReqVB20MsgV1(bytes); break;
#pragma warning restore CS0618 // Type or member is obsolete
                                case 2: if (isClient) msg = new Comms_DataFileCountResVB20MsgV2(bytes); else msg = new Comms_DataFileCountReqVB20MsgV2(bytes); break;
                            }
                            break;

                        // AudioOutFileListing has the DataFileListing shape: paired classes for
                        // versions 1 and 2, and response-only classes for 3 and 4.
                        case VB20Type.AudioOutFileListing:
                            switch (bytes[2])
                            {
#pragma warning disable CS0618 // Type or member is obsolete
                                case 1: if (isClient) msg = new Comms_AudioOutFileListingResVB20MsgV1(bytes); else msg = new Comms_AudioOutFileListingReqVB20MsgV1(bytes); break;
#pragma warning restore CS0618 // Type or member is obsolete
                                case 2: if (isClient) msg = new Comms_AudioOutFileListingResVB20MsgV2(bytes); else msg = new Comms_AudioOutFileListingReqVB20MsgV2(bytes); break;
                                case 3: if (isClient) msg = new Comms_AudioOutFileListingResVB20MsgV3(bytes); break;
                                case 4: if (isClient) msg = new Comms_AudioOutFileListingResVB20MsgV4(bytes); break;
                            }
                            break;

                        // StartAudioOutPlayback and StopAudioOutPlayback need isClient false.
                        // AudioOutputStatus, between them, needs isClient true. All three have
                        // versions 1 and 2.
                        case VB20Type.StartAudioOutPlayback:
                            switch (bytes[2])
                            {
#pragma warning disable CS0618 // Type or member is obsolete
                                case 1: if (!isClient) msg = new Comms_StartAudioOutPlaybackVB20MsgV1(bytes); break;
#pragma warning restore CS0618 // Type or member is obsolete
                                case 2: if (!isClient) msg = new Comms_StartAudioOutPlaybackVB20MsgV2(bytes); break;
                            }
                            break;

                        case VB20Type.AudioOutputStatus:
                            switch (bytes[2])
                            {
#pragma warning disable CS0618 // Type or member is obsolete
                                case 1: if (isClient) msg = new Comms_AudioOutputStatusVB20MsgV1(bytes); break;
#pragma warning restore CS0618 // Type or member is obsolete
                                case 2: if (isClient) msg = new Comms_AudioOutputStatusVB20MsgV2(bytes); break;
                            }
                            break;

                        case VB20Type.StopAudioOutPlayback:
                            switch (bytes[2])
                            {
#pragma warning disable CS0618 // Type or member is obsolete
                                case 1: if (!isClient) msg = new Comms_StopAudioOutPlaybackVB20MsgV1(bytes); break;
#pragma warning restore CS0618 // Type or member is obsolete
                                case 2: if (!isClient) msg = new Comms_StopAudioOutPlaybackVB20MsgV2(bytes); break;
                            }
                            break;

                        // DataFileDelete, like SetPlayback and SetVMDPlayback further down, is
                        // built only when isClient is false, for versions 1 and 2.
                        case VB20Type.DataFileDelete:
                            switch (bytes[2])
                            {
#pragma warning disable CS0618 // Type or member is obsolete
                                case 1: if (!isClient) msg = new Comms_DataFileDeleteReqVB20MsgV1(bytes); break;
#pragma warning restore CS0618 // Type or member is obsolete
                                case 2: if (!isClient) msg = new Comms_DataFileDeleteReqVB20MsgV2(bytes); break;
                            }
                            break;

                        // The version byte is cast to int here, which matches the same way as the
                        // byte switches elsewhere. The subtype again has paired versions 1 and 2
                        // and response-only versions 3 and 4.
                        case VB20Type.DataFileFullListing:
                            switch ((int)bytes[2])
                            {
#pragma warning disable CS0618 // Type or member is obsolete
                                case 1: if (isClient) msg = new Comms_DataFileFullListingResVB20MsgV1(bytes); else msg = new Comms_DataFileFullListingReqVB20MsgV1(bytes); break;
#pragma warning restore CS0618 // Type or member is obsolete
                                case 2: if (isClient) msg = new Comms_DataFileFullListingResVB20MsgV2(bytes); else msg = new Comms_DataFileFullListingReqVB20MsgV2(bytes); break;
                                case 3: if (isClient) msg = new Comms_DataFileFullListingResVB20MsgV3(bytes); break;
                                case 4: if (isClient) msg = new Comms_DataFileFullListingResVB20MsgV4(bytes); break;
                            }
                            break;


                        case VB20Type.SetPlayback:
                            switch (bytes[2])
                            {
#pragma warning disable CS0618 // Type or member is obsolete
                                case 1: if (!isClient) msg = new Comms_SetPlaybackReqVB20MsgV1(bytes); break;
#pragma warning restore CS0618 // Type or member is obsolete
                                case 2: if (!isClient) msg = new Comms_SetPlaybackReqVB20MsgV2(bytes); break;
                            }
                            break;

                        // SetVideoRecording has three versions, all built only when isClient is
                        // false.
                        case VB20Type.SetVideoRecording:
                            switch (bytes[2])
                            {
#pragma warning disable CS0618 // Type or member is obsolete
                                case 1: if (!isClient) msg = new Comms_SetVideoRecordingVB20MsgV1(bytes); break;
#pragma warning restore CS0618 // Type or member is obsolete
                                case 2: if (!isClient) msg = new Comms_SetVideoRecordingVB20MsgV2(bytes); break;
                                case 3: if (!isClient) msg = new Comms_SetVideoRecordingVB20MsgV3(bytes); break;
                            }
                            break;

                        case VB20Type.VideoRecordingStatus:
                            switch (bytes[2])
                            {
#pragma warning disable CS0618 // Type or member is obsolete
                                case 1: if (isClient) msg = new Comms_VideoRecordingStatusVB20MsgV1(bytes); break;
#pragma warning restore CS0618 // Type or member is obsolete
                                case 2: if (isClient) msg = new Comms_VideoRecordingStatusVB20MsgV2(bytes); break;
                            }
                            break;

                        // AlarmEventStatus ignores isClient and builds the same class in both
                        // directions.
                        case VB20Type.AlarmEventStatus:
                            switch (bytes[2])
                            {
#pragma warning disable CS0618 // Type or member is obsolete
                                case 1: msg = new Comms_AlarmEventStatusVB20MsgV1(bytes); break;
#pragma warning restore CS0618 // Type or member is obsolete
                                case 2: msg = new Comms_AlarmEventStatusVB20MsgV2(bytes); break;
                            }
                            break;

                        case VB20Type.AlarmEvent:
                            switch (bytes[2])
                            {
#pragma warning disable CS0618 // Type or member is obsolete
                                case 1: if (isClient) msg = new Comms_AlarmEventVB20MsgV1(bytes); break;
#pragma warning restore CS0618 // Type or member is obsolete
                                case 2: if (isClient) msg = new Comms_AlarmEventVB20MsgV2(bytes); break;
                            }
                            break;

                        // AlarmEventLog pairs Req and Res classes for versions 1 and 2, and has
                        // response-only classes for 3 and 4.
                        case VB20Type.AlarmEventLog:
                            switch (bytes[2])
                            {
#pragma warning disable CS0618 // Type or member is obsolete
                                case 1: if (isClient) msg = new Comms_AlarmEventLogResVB20MsgV1(bytes); else msg = new Comms_AlarmEventLogReqVB20MsgV1(bytes); break;
#pragma warning restore CS0618 // Type or member is obsolete
                                case 2: if (isClient) msg = new Comms_AlarmEventLogResVB20MsgV2(bytes); else msg = new Comms_AlarmEventLogReqVB20MsgV2(bytes); break;
                                case 3: if (isClient) msg = new Comms_AlarmEventLogResVB20MsgV3(bytes); break;
                                case 4: if (isClient) msg = new Comms_AlarmEventLogResVB20MsgV4(bytes); break;
                            }
                            break;

                        case VB20Type.SetVMDPlayback:
                            switch (bytes[2])
                            {
#pragma warning disable CS0618 // Type or member is obsolete
                                case 1: if (!isClient) msg = new Comms_SetVMDPlaybackReqVB20MsgV1(bytes); break;
#pragma warning restore CS0618 // Type or member is obsolete
                                case 2: if (!isClient) msg = new Comms_SetVMDPlaybackReqVB20MsgV2(bytes); break;
                            }
                            break;

                        case VB20Type.NetworkStatus:
                            switch (bytes[2])
                            {
#pragma warning disable CS0618 // Type or member is obsolete
                                case 1: if (isClient) msg = new Comms_NetworkStatusVB20MsgV1(bytes); break;
#pragma warning restore CS0618 // Type or member is obsolete
                                case 2: if (isClient) msg = new Comms_NetworkStatusVB20MsgV2(bytes); break;
                            }
                            break;

                        // FreezeBuffer, and RawImage below it, are paired Req and Res types with
                        // versions 1 and 2.
                        case VB20Type.FreezeBuffer:
                            switch (bytes[2])
                            {
#pragma warning disable CS0618 // Type or member is obsolete
                                case 1: if (isClient) msg = new Comms_FreezeBufferResVB20MsgV1(bytes); else msg = new Comms_FreezeBufferReqVB20MsgV1(bytes); break;
#pragma warning restore CS0618 // Type or member is obsolete
                                case 2: if (isClient) msg = new Comms_FreezeBufferResVB20MsgV2(bytes); else msg = new Comms_FreezeBufferReqVB20MsgV2(bytes); break;
                            }
                            break;

                        case VB20Type.RawImage:
                            switch (bytes[2])
                            {
#pragma warning disable CS0618 // Type or member is obsolete
                                case 1: if (isClient) msg = new Comms_RawImageResVB20MsgV1(bytes); else msg = new Comms_RawImageReqVB20MsgV1(bytes); break;
#pragma warning restore CS0618 // Type or member is obsolete
                                case 2: if (isClient) msg = new Comms_RawImageResVB20MsgV2(bytes); else msg = new Comms_RawImageReqVB20MsgV2(bytes); break;
                            }
                            break;

                        // SoftwareVersion, IPAddress, ChannelStatus and PlaybackFile below are
                        // built only when isClient is true, for versions 1 and 2.
                        case VB20Type.SoftwareVersion:
                            switch (bytes[2])
                            {
#pragma warning disable CS0618 // Type or member is obsolete
                                case 1: if (isClient) msg = new Comms_SoftwareVersionVB20MsgV1(bytes); break;
#pragma warning restore CS0618 // Type or member is obsolete
                                case 2: if (isClient) msg = new Comms_SoftwareVersionVB20MsgV2(bytes); break;
                            }
                            break;

                        case VB20Type.IPAddress:
                            switch (bytes[2])
                            {
#pragma warning disable CS0618 // Type or member is obsolete
                                case 1: if (isClient) msg = new Comms_IPAddressVB20MsgV1(bytes); break;
#pragma warning restore CS0618 // Type or member is obsolete
                                case 2: if (isClient) msg = new Comms_IPAddressVB20MsgV2(bytes); break;
                            }
                            break;

                        case VB20Type.ChannelStatus:
                            switch (bytes[2])
                            {
#pragma warning disable CS0618 // Type or member is obsolete
                                case 1: if (isClient) msg = new Comms_ChannelStatusVB20MsgV1(bytes); break;
#pragma warning restore CS0618 // Type or member is obsolete
                                case 2: if (isClient) msg = new Comms_ChannelStatusVB20MsgV2(bytes); break;
                            }
                            break;

                        case VB20Type.PlaybackFile:
                            switch (bytes[2])
                            {
#pragma warning disable CS0618 // Type or member is obsolete
                                case 1: if (isClient) msg = new Comms_PlaybackFileVB20MsgV1(bytes); break;
#pragma warning restore CS0618 // Type or member is obsolete
                                case 2: if (isClient) msg = new Comms_PlaybackFileVB20MsgV2(bytes); break;
                            }
                            break;

                        // The subtypes from here to AdvancedPlayback accept only version 1 and
                        // ignore isClient, so each builds one class whichever way the buffer
                        // travelled.
                        case VB20Type.DeleteTriggedEvents:
                            if (bytes[2] == 1)  //V1
                            {
                                msg = new Comms_DeleteTriggeredEventsVB20MsgV1(bytes);
                            }
                            break;
                        case VB20Type.GetHistoricEvents:
                            if (bytes[2] == 1)  //V1
                            {
                                msg = new Comms_HistoricEventsReqVB20MsgV1(bytes);
                            }
                            break;
                        case VB20Type.HistoricEvents:
                            if (bytes[2] == 1)  //V1
                            {
                                msg = new Comms_HistoricEventsResVB20MsgV1(bytes);
                            }
                            break;
                        case VB20Type.AddBookmark:
                            if (bytes[2] == 1)  //V1
                            {
                                msg = new Comms_AddBookmarkVB20MsgV1(bytes);
                            }
                            break;

                        case VB20Type.TriggeredEvent:
                            if (bytes[2] == 1)  //V1
                            {
                                msg = new Comms_TriggeredEventVB20MsgV1(bytes);
                            }
                            break;

                        case VB20Type.AdvancedPlayback:
                            if (bytes[2] == 1)  //V1
                            {
                                msg = new Comms_AdvancedPlaybackVB20MsgV1(bytes);
                            }
                            break;

                        // CancelDownload accepts versions 1 and 2 in either direction.
                        case VB20Type.CancelDownload:
                            switch (bytes[2])
                            {
#pragma warning disable CS0618 // Type or member is obsolete
                                case 1: msg = new Comms_CancelDownloadVB20MsgV1(bytes); break;
#pragma warning restore CS0618 // Type or member is obsolete
                                case 2: msg = new Comms_CancelDownloadVB20MsgV2(bytes); break;
                            }
                            break;

                        // MobileApplicationConfigMsg also accepts version 1 in either direction.
                        case VB20Type.MobileApplicationConfigMsg:
                            if (bytes[2] == 1)  //V1
                            {
                                msg = new Comms_MobileApplicationConfigMsgV1(bytes);
                            }
                            break;

                        // An unlisted subtype still yields a message: the generic Comms_VB20Msg.
                        // No byte 2 is read on this path, so a two-byte buffer with an unknown
                        // subtype gets here without an index error in this method.
                        default:
                            msg = new Comms_VB20Msg(bytes);
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                // msg is still null whenever this catch runs, since it is assigned only after a
                // constructor returns. Every caught failure is therefore logged, with the full
                // buffer as hex pairs.
                if (null == msg) System.Diagnostics.Trace.TraceError(String.Format("VB20Msg.Create() : 0x{0:X}{1}{2}", e.HResult, Environment.NewLine, (null == bytes) ? "(null)" : BitConverter.ToString(bytes)));
                msg = null;
            }
            return msg;
        }


        /// <summary>
        /// Parses the pass-through family with the same layout as CreateVB20: byte 1 is the
        /// PassthroughType and byte 2 the version. isClient true selects Res classes and false
        /// selects Req classes. Known subtypes with an unlisted version or the wrong direction
        /// return null. Unknown subtypes become a generic Comms_PassthroughMsg. Exceptions are
        /// logged and return null.
        /// </summary>
        private static Comms_PassthroughMsg CreatePassThrough(bool isClient, byte[] bytes)
        {
            Comms_PassthroughMsg msg = null;
            try
            {
                if (bytes != null)
                {
                    // Casting a byte to the enum does not fail even for values the enum does not
                    // name; such values go to the default branch.
                    PassthroughType type = (PassthroughType)bytes[1];

                    switch (type)
                    {
                        // Only version 1 exists. It is a response class when isClient is true and
                        // a request class otherwise.
                        case PassthroughType.PTZBytes:
                            if (bytes[2] == 1)
                            {
                                if (isClient) msg = new Comms_PTZBytesResPtMsgV1(bytes);
                                else msg = new Comms_PTZBytesReqPtMsgV1(bytes);
                            }
                            break;

                        case PassthroughType.Snapshot:
                            // Snapshot, and SignalStrength below it, pair a Res class for isClient
                            // true with a Req class for false, for each of versions 1 and 2.
                            switch (bytes[2])
                            {
                                case 1:
                                    if (isClient) msg = new Comms_SnapshotResPtMsgV1(bytes);
                                    else msg = new Comms_SnapshotReqPtMsgV1(bytes);
                                    break;
                                case 2:
                                    if (isClient) msg = new Comms_SnapshotResPtMsgV2(bytes);
                                    else msg = new Comms_SnapshotReqPtMsgV2(bytes);
                                    break;
                            }
                            break;

                        case PassthroughType.SignalStrength:
                            switch (bytes[2])
                            {
                                case 1:
                                    if (isClient) msg = new Comms_SignalStrengthResPtMsgV1(bytes);
                                    else msg = new Comms_SignalStrengthReqPtMsgV1(bytes);
                                    break;
                                case 2:
                                    if (isClient) msg = new Comms_SignalStrengthResPtMsgV2(bytes);
                                    else msg = new Comms_SignalStrengthReqPtMsgV2(bytes);
                                    break;
                            }
                            break;

                        case PassthroughType.Capabilities:
                            if (bytes[2] == 1)
                            {
                                if (isClient) msg = new Comms_CapabilitiesResPtMsgV1(bytes);
                                else msg = new Comms_CapabilitiesReqPtMsgV1(bytes);
                            }
                            break;

                        // PTZ builds the request class for both directions, unlike PTZBytes above,
                        // which splits by isClient.
                        case PassthroughType.PTZ:
                            if (bytes[2] == 1)
                            {
                                msg = new Comms_PTZReqPtMsgV1(bytes);
                            }
                            break;

                        // ProfileChange and InputChange below are accepted only with isClient
                        // false; with true they return null.
                        case PassthroughType.ProfileChange:
                            if (bytes[2] == 1 && isClient == false)
                            {
                                msg = new Comms_ProfileChangeReqPtMsgV1(bytes);
                            }
                            break;

                        case PassthroughType.InputChange:
                            if (bytes[2] == 1 && isClient == false)
                            {
                                msg = new Comms_InputChangeReqPtMsgV1(bytes);
                            }
                            break;

                        // XmlMessage, ProfileOptions, CycleInputOptions, StreamText and DataSaver
                        // each accept only version 1 and ignore isClient.
                        case PassthroughType.XmlMessage:
                            if (bytes[2] == 1)
                            {
                                msg = new Comms_XmlPtMsgV1(bytes);
                            }
                            break;

                        case PassthroughType.ProfileOptions:
                            if (bytes[2] == 1)
                            {
                                msg = new Comms_ProfileOptionsPtMsgV1(bytes);
                            }
                            break;

                        // EncoderType is the opposite of ProfileChange: it is accepted only with
                        // isClient true.
                        case PassthroughType.EncoderType:
                            if (bytes[2] == 1 && isClient == true)
                            {
                                msg = new Comms_EncoderTypePtMsgV1(bytes);
                            }
                            break;

                        case PassthroughType.CycleInputOptions:
                            if (bytes[2] == 1)
                            {
                                msg = new Comms_CycleInputOptionsPtMsgV1(bytes);
                            }
                            break;

                        // InputSnapshot is version 1 only, split into Res and Req classes by
                        // isClient.
                        case PassthroughType.InputSnapshot:
                            if (bytes[2] == 1)
                            {
                                if (isClient) msg = new Comms_InputSnapshotResPtMsgV1(bytes);
                                else msg = new Comms_InputSnapshotReqPtMsgV1(bytes);
                            }
                            break;

                        case PassthroughType.StreamText:
                            if (bytes[2] == 1)
                            {
                                msg = new Comms_StreamTextPtMsgV1(bytes);
                            }
                            break;

                        // SocketBytes accepts versions 1 and 2 in either direction; other versions
                        // give null.
                        case PassthroughType.SocketBytes:
                            switch (bytes[2])
                            {
                                case 1: msg = new Comms_SocketBytesPtMsgV1(bytes); break;
                                case 2: msg = new Comms_SocketBytesPtMsgV2(bytes); break;
                            }
                            break;

                        case PassthroughType.DataSaver:
                            if (bytes[2] == 1)
                            {
                                msg = new Comms_DataSaverPtMsgV1(bytes);
                            }
                            break;
                        # region ENCRYPTION_SUPPORT
                        // EncryptionStatusOrSet uses one class per version for both directions.
                        case PassthroughType.EncryptionStatusOrSet:
                            switch (bytes[2])
                            {
                                case 1: msg = new Comms_EncryptionStatusOrSetMsgV1(bytes); break;
                                case 2: msg = new Comms_EncryptionStatusOrSetMsgV2(bytes); break;
                            }
                            break;

                        // The only pass-through subtype built without checking byte 2, so any
                        // version value in either direction produces this class. A two-byte buffer
                        // does not fail in this method's dispatch for this subtype.
                        case PassthroughType.EncryptionPublicKeyChange:
                            msg = new Comms_EncryptionPublicKeyChangeReqPtMsgV1(bytes);
                            break;
                        #endregion

                         // SocketTunnelServices has the same shape as SocketBytes: versions 1 and
                         // 2, the same class in either direction.
                         case PassthroughType.SocketTunnelServices:
                            switch (bytes[2])
                            {
                                case 1: msg = new Comms_SocketTunnelServicesPtMsgV1(bytes); break;
                                case 2: msg = new Comms_SocketTunnelServicesPtMsgV2(bytes); break;
                            }
                            break;

                        // FramedZoom needs isClient false, and CCUID below needs isClient true;
                        // both accept version 1 only.
                        case PassthroughType.FramedZoom:
                            if (bytes[2] == 1 && (isClient == false))
                                  msg = new Comms_FramedZoomPtMsgV1(bytes);
                            break;

                        case PassthroughType.CCUID:
                            if (bytes[2] == 1 && (isClient == true))
                                  msg = new Comms_CCUIDPtMsgV1(bytes);
                            break;

                        //** ADD NEW NESTED STRUCTURES HERE FIRST
                        case PassthroughType.PtzLock:
                            // PtzLock splits by direction: a status class for isClient true and a
                            // request class for false.
                            if (bytes[2] == 1)
                            {
                                if (isClient) msg = new Comms_PtzLockStatusPtMsgV1(bytes);
                                else msg = new Comms_PtzLockReqPtMsgV1(bytes);
                            }
                            break;
                        /// Added for Presets
                        case PassthroughType.PreSet:
                            // Both branches build Comms_PresetsPtMsgV1, so PreSet version 1 is
                            // accepted in either direction.
                            if(bytes[2] == 1)
                            {
                                if (isClient)
                                    msg = new Comms_PresetsPtMsgV1(bytes);
                                else
                                    msg = new Comms_PresetsPtMsgV1(bytes);
                             }
                            break;
                        //** OR HERE
                        //**      END 

                        default:
                            // Unknown subtypes are wrapped in the generic pass-through class
                            // rather than returning null.
                            msg = new Comms_PassthroughMsg(bytes);
                            break;

                    }
                }
            }
            catch (Exception e)
            {
                // Same log pattern as CreateVB20 with a PassthroughMsg prefix, writing the full
                // buffer as hyphen-separated hex.
                if (null == msg) System.Diagnostics.Trace.TraceError(String.Format("PassthroughMsg.Create() : 0x{0:X}{1}{2}", e.HResult, Environment.NewLine, (null == bytes) ? "(null)" : BitConverter.ToString(bytes)));
                msg = null;
            }
            return msg;
        }
        #endregion
    }
}
