using System.IO;

namespace Melledor.StreamingServer.CommsMessages.Encoder
{
    // used to invert request and response so the client can request to start the stream
    internal class Comms_StartSendingMsg : Comms_CommsMsg
    {
        public Comms_StartSendingMsg(byte[] data)
            : base(data)
        {
        }

        /// <summary>
        /// Only the id byte is sent.
        /// </summary>
        public Comms_StartSendingMsg()
            : base(null)
        {
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);

            w.Write((byte)EncoderMsgType.START_SENDING_MSG);

            RawData = ms.ToArray();
        }

        public override string ToString()
        {
            return string.Format("Comms_StartSendingMsg");
        }
    }
}
