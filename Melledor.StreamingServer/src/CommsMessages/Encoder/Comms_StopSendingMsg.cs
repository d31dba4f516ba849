/*
 * Represents the stop-sending message, whose encoded form is just the STOP_SENDING_MSG id byte,
 * while received bytes pass unchanged to the base class.
 */
using System.IO;

namespace Melledor.StreamingServer.CommsMessages.Encoder
{
    internal class Comms_StopSendingMsg : Comms_CommsMsg
    {
        public Comms_StopSendingMsg(byte[] data)
            : base(data)
        {
        }

        /// <summary>
        /// Only the id byte is sent.
        /// </summary>
        public Comms_StopSendingMsg()
            : base(null)
        {
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);

            w.Write((byte)EncoderMsgType.STOP_SENDING_MSG);

            // ToArray returns only the written bytes, so RawData is exactly one byte long.
            RawData = ms.ToArray();
        }

        public override string ToString()
        {
            return string.Format("Comms_StopSendingMsg");
        }
    }
}
