/*
 * Parses a full listing response whose body is a data file type byte followed by raw listing bytes
 * that run to the end of the message, with no stream name and no checksum.
 */
using System.IO;

// References:
//  - http://www.c-sharpcorner.com/uploadfile/mahesh/binaryreader-binarywriter-stream-reader-and-writer-in-C-Sharp/

namespace Melledor.StreamingServer.CommsMessages.VB20
{
    class Comms_DataFileFullListingResVB20MsgV3 : Comms_VB20Msg
    {
        public Comms_DataFileFullListingResVB20MsgV3(byte[] data) : base(data) { }

        public DataFileType DataFileType { get; private set; }
        public byte[] ListingBytes { get; private set; }

        protected override void ReadData() 
        {
            BinaryReader r = new BinaryReader(new MemoryStream(RawData, 5, (RawData.Length-5)));
            DataFileType = (DataFileType)r.ReadByte();
            // An empty body after the type byte gives an empty array, not null.
            ListingBytes = r.ReadBytes((int)(r.BaseStream.Length - r.BaseStream.Position));    // Read to end of Stream
        }

        public override string ToString()
        {
            return string.Format("Comms_DataFileFullListingResVB20MsgV3: ID={0} DataFileType={1}",
                                    ID, DataFileType);
        }
    }
}
