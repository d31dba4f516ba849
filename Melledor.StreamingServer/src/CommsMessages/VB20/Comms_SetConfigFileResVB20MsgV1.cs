/*
 * Reads the result of a set-config-file request from a raw message. MD5Check is true only when the
 * first payload byte, at offset 5, equals 1.
 */
namespace Melledor.StreamingServer.CommsMessages.VB20
{
    class Comms_SetConfigFileResVB20MsgV1 : Comms_VB20Msg
    {
        public bool MD5Check
        {
            get { return RawData[5] == 1; }
        }

        public Comms_SetConfigFileResVB20MsgV1(byte[] data) : base(data)
        {
        }

        public override string ToString()
        {
            return $"{nameof(Comms_SetConfigFileResVB20MsgV1)}: ID={ID}, {nameof(MD5Check)}={MD5Check}";
        }
    }
}
