/*
 * Byte message codes in which NO_DATA takes 0, the default, a value that neither the client nor
 * the encoder message enum defines.
 */
namespace Melledor.StreamingServer.CommsMessages
{
    public enum CommsMsgType : byte
    {
		NO_DATA = 0,

        VB20_MSG = 50,

        ALERT_SERVER_MSG = 65,

        PTT_INIT_MSG = 200,
        PTT_DATA_MSG = 201,
        PTT_REQUEST_MSG = 202,
        PTT_STATUS_MSG = 203,

        PASS_THROUGH_V2_MSG = 254
    };
}
