/*
 * Parses a full listing response that has no stream name. After the five header bytes it reads a
 * data file type byte, a fixed 32-byte checksum, and compressed listing data that runs to the end
 * of the message.
 */
using System.IO;

// References:
//  - http://www.c-sharpcorner.com/uploadfile/mahesh/binaryreader-binarywriter-stream-reader-and-writer-in-C-Sharp/

namespace Melledor.StreamingServer.CommsMessages.VB20
{
    class Comms_DataFileFullListingResVB20MsgV1 : Comms_VB20Msg
    {
        public Comms_DataFileFullListingResVB20MsgV1(byte[] data) : base(data) { }

        public DataFileType DataFileType { get; private set; }
        public byte[] ZippedBytes { get; private set; }
        public byte[] ChecksumBytes { get; private set; }

        protected override void ReadData() 
        {
            BinaryReader r = new BinaryReader(new MemoryStream(RawData, 5, (RawData.Length-5)));
            DataFileType = (DataFileType)r.ReadByte();
            // If the message is short, ReadBytes returns fewer than 32 bytes and ZippedBytes comes
            // out empty.
            ChecksumBytes = r.ReadBytes(32);
            ZippedBytes = r.ReadBytes((int)(r.BaseStream.Length - r.BaseStream.Position));    // Read to end of Stream
        }

        public override string ToString()
        {
            return string.Format("Comms_DataFileFullListingResVB20MsgV1: ID={0} DataFileType={1}",
                                    ID, DataFileType);
        }
    }
}
