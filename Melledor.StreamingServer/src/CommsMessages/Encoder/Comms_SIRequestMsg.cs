/*
 * Builds or wraps the one-byte request for SI init data laid out below.
 */
using System.IO;

namespace Melledor.StreamingServer.CommsMessages.Encoder
{
    /* Request for SI Init
     * 
     * Byte    Data
     *      0   msgId = RequestSIInit
     */

    internal class Comms_SIRequestMsg : Comms_CommsMsg
    {
        public Comms_SIRequestMsg(byte[] data)
            : base(data)
        {
        }

        public Comms_SIRequestMsg()
            : base(null)
        {
            // Only the type byte is written, so a built request's RawData is one byte long and has
            // nothing after the type to parse.
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);

            w.Write((byte)EncoderMsgType.SI_REQUEST_MSG);

            RawData = ms.ToArray();
        }

        public override string ToString()
        {
            return string.Format("Comms_SIRequestMsg");
        }
    }
}
