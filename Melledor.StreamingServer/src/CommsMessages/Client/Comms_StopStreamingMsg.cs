/*
 * Stop-streaming command made of the single type byte. The parameterless constructor builds it,
 * and there is no payload to parse.
 */
namespace Melledor.StreamingServer.CommsMessages.Client
{
    class Comms_StopStreamingMsg : Comms_CommsMsg
    {
        public Comms_StopStreamingMsg(byte[] data) : base(data) { }
        public Comms_StopStreamingMsg() : base(null)
        {
            RawData = new byte[1];
            RawData[0] = (byte)ClientMsgType.STOP_STREAMING_MSG;
        }

        public override string ToString()
        {
            return string.Format("Comms_StopStreamingMsg");
        }
    }
}
