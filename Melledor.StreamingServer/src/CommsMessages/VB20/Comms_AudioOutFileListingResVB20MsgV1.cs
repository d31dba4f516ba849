/*
 * Parses the encoder's audio-out file listing reply: the first 32 payload bytes are the checksum
 * and everything after them is the zipped listing.
 */
namespace Melledor.StreamingServer.CommsMessages.VB20
{
    /// <summary>
    /// Listing reply with a 32-byte checksum and a zipped listing, and no stream name.
    /// </summary>
    internal class Comms_AudioOutFileListingResVB20MsgV1 : Comms_VB20Msg
    {
        public Comms_AudioOutFileListingResVB20MsgV1(byte[] data)
            : base(data)
        {
        }

        public byte[] ChecksumBytes { get; private set; }
        public byte[] ZippedBytes { get; private set; }

        protected override void ReadData()
        {
            var reader = PayloadReader();
            ChecksumBytes = reader.ReadBytes(32);
            // The remainder is counted from the reader's position after the checksum, so 40 bytes
            // in the reader give 8 zipped bytes; 32 bytes or fewer leave ZippedBytes empty.
            ZippedBytes = reader.ReadBytes((int)(reader.BaseStream.Length - reader.BaseStream.Position));
        }

        public override string ToString()
        {
            return string.Format("Comms_AudioOutFileListingResVB20MsgV1: ID={0}", ID);
        }
    }
}
