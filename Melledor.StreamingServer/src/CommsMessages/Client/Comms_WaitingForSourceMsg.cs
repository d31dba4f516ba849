/*
 * Single-byte waiting-for-source notice. The parameterless constructor sets RawData to just the
 * type byte; there is no payload and no ToString override.
 */
namespace Melledor.StreamingServer.CommsMessages.Client
{
    class Comms_WaitingForSourceMsg : Comms_CommsMsg
    {
        public Comms_WaitingForSourceMsg(byte[] data) : base(data) { }
        public Comms_WaitingForSourceMsg()
            : base(null)
        {
            RawData = new byte[1];
            RawData[0] = (byte)ClientMsgType.WAITING_FOR_SOURCE_MSG;
        }
    }
}
