/*
 * Single-byte request for stream descriptions. The parameterless constructor sets RawData to just
 * the type byte, and there is nothing to parse.
 */
namespace Melledor.StreamingServer.CommsMessages.Client
{
    class Comms_StreamsDescribeMsg : Comms_CommsMsg
    {
        public Comms_StreamsDescribeMsg(byte[] data) : base(data) { }
        public Comms_StreamsDescribeMsg() : base(null)
        {
            RawData = new byte[1];
            RawData[0] = (byte)ClientMsgType.STREAMS_DESCRIBE_MSG;
        }

        public override string ToString()
        {
            return string.Format("Comms_StreamsDescribeMsg");
        }
    }
}
