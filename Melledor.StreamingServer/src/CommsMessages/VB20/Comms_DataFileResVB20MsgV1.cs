/*
 * Parses a data file response: a validity byte, a 32-byte checksum and compressed file data to the
 * end of the message.
 */
using System.IO;
// References:
//  - http://www.c-sharpcorner.com/uploadfile/mahesh/binaryreader-binarywriter-stream-reader-and-writer-in-C-Sharp/

namespace Melledor.StreamingServer.CommsMessages.VB20
{
    class Comms_DataFileResVB20MsgV1 : Comms_VB20Msg
    {
        public Comms_DataFileResVB20MsgV1(byte[] data) : base(data) { }

        public bool FilenameValid { get; private set; }
        internal byte[] ZippedBytes { get; private set; }
        internal byte[] ChecksumBytes { get; private set; }

        protected override void ReadData() 
        {
            BinaryReader r = new BinaryReader(new MemoryStream(RawData, 5, (RawData.Length-5)));
            // Only the value 1 counts as valid; 0, 2 or any other byte gives false.
            FilenameValid = r.ReadByte() == 1;
            ChecksumBytes = r.ReadBytes(32);
            ZippedBytes = r.ReadBytes((int)(r.BaseStream.Length - r.BaseStream.Position));    // Read to end of Stream
        }

        public override string ToString()
        {
            return string.Format("Comms_DataFileResVB20MsgV1: ID={0} FilenameValid={1} ",
                                    ID, FilenameValid);
        }
    }
}
