/*
 * Byte-sized message type codes, each with an explicit value, grouped by their comments into
 * control, playback, new control, PTT and pass-through messages.
 */
namespace Melledor.StreamingServer.CommsMessages.Client
{
    public enum ClientMsgType : byte
    {
        // Player Control Messages
        PLAYER_INFO_MSG = 1,
        STREAM_REQUEST_MSG = 2,
        ERROR_MSG = 3,

        // Playback Messages
        SI_INIT_MSG = 4,
        PLAYER_REPORT_MSG = 5,
        PACKET_DATA_MSG = 6,
        WAITING_FOR_SOURCE_MSG = 7,

        // New Control Messages
        START_STREAMING_MSG = 9,
        STOP_STREAMING_MSG = 10,

        AUTHENTICATE_MSG = 11,
        STREAMS_DESCRIBE_MSG = 12,
        AVAILABLE_STREAMS_MSG = 13,

        STREAM_INFO_MSG = 14,
        INTRA_REQUEST_MSG = 15,
        RAW_FRAMEID_MSG = 16,

        PERMISSIONS_MSG = 17,
        SERVER_INFO_MSG = 18,

        /// <summary>
        /// VB20_MSG, ALERT_SERVER_MSG, the PTT codes and PASS_THROUGH_V2_MSG carry the same numbers
        /// in CommsMsgType and EncoderMsgType, so one byte value names the same message in each.
        /// </summary>
        VB20_MSG = 50,

        ALERT_SERVER_MSG = 65,

		CONNECTION_TYPE_MSG = 100,
		CONFIG_UPDATE_MSG = 101,
		SET_DYNAMIC_STREAM_MSG = 102,

        STREAM_PASS_THROUGH_V2_MSG = 103,

        //Push To Talk (PTT) Messages
        PTT_INIT_MSG = 200,
        PTT_DATA_MSG = 201,
        PTT_REQUEST_MSG = 202,
        PTT_STATUS_MSG = 203,

        // Pass through
        PASS_THROUGH_V2_MSG = 254
    };
}
