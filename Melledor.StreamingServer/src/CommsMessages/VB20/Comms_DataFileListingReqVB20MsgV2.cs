/*
 * Parses a listing request that names a stream. After the five header bytes it reads a big-endian
 * 32-bit length, that many ASCII name bytes and then a data file type byte.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
// References:
//  - http://www.c-sharpcorner.com/uploadfile/mahesh/binaryreader-binarywriter-stream-reader-and-writer-in-C-Sharp/

namespace Melledor.StreamingServer.CommsMessages.VB20
{
    class Comms_DataFileListingReqVB20MsgV2 : Comms_VB20Msg, ISupportStreamName
    {
        public Comms_DataFileListingReqVB20MsgV2(byte[] data) : base(data) { }

        public string StreamName { get; private set; }
        public DataFileType DataFileType { get; private set; }

        protected override void ReadData() 
        {
            BinaryReader r = new BinaryReader(new MemoryStream(RawData, 5, (RawData.Length-5)));
            Int32 streamNameLen = IPAddress.NetworkToHostOrder(r.ReadInt32());
            // A length of 0 or less gives string.Empty. A length that runs past the end yields a
            // shorter name, and the type byte read after it then throws EndOfStreamException.
            StreamName = streamNameLen > 0 ? Encoding.ASCII.GetString(r.ReadBytes(streamNameLen)) : string.Empty;
            DataFileType = (DataFileType)r.ReadByte();
        }

        public override string ToString()
        {
            return string.Format("Comms_DataFileListingReqVB20MsgV2: ID={0} Stream={1} DataFileType={2}",
                                    ID, StreamName, DataFileType);
        }
    }
}
