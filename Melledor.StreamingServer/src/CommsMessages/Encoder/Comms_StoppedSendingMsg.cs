/*
 * Represents the stopped-sending message, which encodes to the single STOPPED_SENDING_MSG id byte;
 * the byte-array constructor hands received data to the base class.
 */
using System.IO;

namespace Melledor.StreamingServer.CommsMessages.Encoder
{
    internal class Comms_StoppedSendingMsg : Comms_CommsMsg
    {
        public Comms_StoppedSendingMsg(byte[] data)
            : base(data)
        {
        }

        /// <summary>
        /// Only the id byte is sent.
        /// </summary>
        public Comms_StoppedSendingMsg()
            : base(null)
        {
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);

            w.Write((byte)EncoderMsgType.STOPPED_SENDING_MSG);

            RawData = ms.ToArray();
        }

        /// <summary>
        /// Returns a fixed name, since the message carries no fields to show.
        /// </summary>
        public override string ToString()
        {
            return string.Format("Comms_StoppedSendingMsg");
        }
    }
}
