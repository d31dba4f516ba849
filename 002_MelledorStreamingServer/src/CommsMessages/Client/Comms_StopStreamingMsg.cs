namespace Melledor.StreamingServer.CommsMessages.Client
{
    class Comms_StopStreamingMsg : Comms_CommsMsg
    {
        public Comms_StopStreamingMsg(byte[] data) : base(data) { }
        public Comms_StopStreamingMsg() : base(null)
        {
            RawData = new byte[1];
            RawData[0] = (byte)Comms_MsgTypes.StopStreaming;
        }

        public override string ToString()
        {
            return string.Format("Comms_StopStreamingMsg");
        }
    }
}
