/*
 * Byte codes for encoder message types, each set explicitly: 1 to 14 run without gaps, then 16 to
 * 19, then the codes shared with the client and comms enums.
 */
namespace Melledor.StreamingServer.CommsMessages.Encoder
{
    public enum EncoderMsgType : byte
    {
        VIDEO_STREAM_INFO_MSG = 1,
        AUDIO_STREAM_INFO_MSG = 2,
        STOPPED_SENDING_MSG = 3,
        RESTART_SENDING_MSG = 4,
        SI_REQUEST_MSG = 5,
        STATUS_REPORT_MSG = 6,
        PACKET_DATA_MSG = 7,
        SI_INIT_MSG = 8,
        START_SENDING_MSG = 9,
        STOP_SENDING_MSG = 10,
        STREAM_ID_MSG = 11,
        PING_MSG = 12,
        XML_MSG = 13,
        ERROR_MSG = 14,
        /// <summary>
        /// 15 is skipped here, so RAW_FRAMEID_MSG keeps 16, the same value as
        /// ClientMsgType.RAW_FRAMEID_MSG.
        /// </summary>
        RAW_FRAMEID_MSG = 16,
        ENCODER_INFO = 17,
		UDP_PROTOCOL_MSG = 18,
		ENCODER_PERMISSION_MSG = 19,

        VB20_MSG = 50,

        ALERT_SERVER_MSG = 65,

        PTT_INIT_MSG = 200,
        PTT_DATA_MSG = 201,
        PTT_REQUEST_MSG = 202,
        PTT_STATUS_MSG = 203,

        // Generic Pass through
        PASS_THROUGH_V2_MSG = 254
    };
}
