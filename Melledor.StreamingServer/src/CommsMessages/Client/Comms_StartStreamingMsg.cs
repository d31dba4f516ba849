/*
 * Start-streaming command made of the single type byte. The parameterless constructor builds it,
 * and there is no payload to parse.
 */
namespace Melledor.StreamingServer.CommsMessages.Client
{
    class Comms_StartStreamingMsg : Comms_CommsMsg
    {
        public Comms_StartStreamingMsg(byte[] data) : base(data) { }
        public Comms_StartStreamingMsg() : base(null)
        {
            RawData = new byte[1];
            RawData[0] = (byte)ClientMsgType.START_STREAMING_MSG;
        }

        public override string ToString()
        {
            return string.Format("Comms_StartStreamingMsg");
        }
    }
}
