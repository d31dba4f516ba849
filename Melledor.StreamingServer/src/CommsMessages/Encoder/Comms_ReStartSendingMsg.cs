namespace Melledor.StreamingServer.CommsMessages.Encoder
{
    // used if the server wishes to start sending data but without any session info
    internal class Comms_ReStartSendingMsg : Comms_CommsMsg
    {
        public Comms_ReStartSendingMsg(byte[] data)
            : base(data)
        {
        }

        public Comms_ReStartSendingMsg()
            : base(null)
        {
            // The message is only the id byte, with no session fields.
            RawData = new byte[1];
            RawData[0] = (byte)EncoderMsgType.RESTART_SENDING_MSG;
        }

        public override string ToString()
        {
            return string.Format("Comms_ReStartSendingMsg");
        }
    }
}
