/*
 * Parses a listing response that has no stream name. It reads a data file type byte, then a
 * 32-byte checksum kept both raw and as a lowercased ASCII string, then compressed data to the end
 * of the message.
 */
using System;
using System.Text;
using System.IO;
// References:
//  - http://www.c-sharpcorner.com/uploadfile/mahesh/binaryreader-binarywriter-stream-reader-and-writer-in-C-Sharp/

namespace Melledor.StreamingServer.CommsMessages.VB20
{
    class Comms_DataFileListingResVB20MsgV1 : Comms_VB20Msg
    {
        public Comms_DataFileListingResVB20MsgV1(byte[] data) : base(data) { }

        public DataFileType DataFileType { get; private set; }
        public string Checksum { get; private set; }
        public byte[] ZippedBytes { get; private set; }
        public byte[] ChecksumBytes { get; private set; }

        protected override void ReadData() 
        {
            BinaryReader r = new BinaryReader(new MemoryStream(RawData, 5, (RawData.Length-5)));
            DataFileType = (DataFileType)r.ReadByte();
            ChecksumBytes = r.ReadBytes(32);
            // Lowercasing means a hex checksum sent in capitals reads back in small letters. Bytes
            // above 127 decode as '?'.
            Checksum = Encoding.ASCII.GetString(ChecksumBytes).ToLower();
            ZippedBytes = r.ReadBytes((int)(r.BaseStream.Length - r.BaseStream.Position));    // Read to end of Stream
        }

        public override string ToString()
        {
            return string.Format("Comms_DataFileListingResVB20MsgV1: ID={0} DataFileType={1} Checksum={2}",
                                    ID, DataFileType, Checksum);
        }
    }
}
