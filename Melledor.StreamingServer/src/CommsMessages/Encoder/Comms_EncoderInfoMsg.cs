/*
 * Wraps a received encoder-info message whose only field is the licence type byte at offset 1,
 * read straight from the buffer.
 */
namespace Melledor.StreamingServer.CommsMessages.Encoder
{
    internal class Comms_EncoderInfoMsg : Comms_CommsMsg
    {
        public Comms_EncoderInfoMsg(byte[] data)
            : base(data)
        {
        }

        public byte EncoderLicenceType
        {
            get
            {
                // Needs a buffer of at least two bytes; a one-byte buffer makes this index throw.
                return RawData[1];
            }
        }

        public override string ToString()
        {
            return string.Format("Comms_EncoderInfoMsg: EncoderLicenceType={0}", EncoderLicenceType);
        }
    }
}
