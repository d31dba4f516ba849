/*
 * Parses a data file request that names a stream. It reads a big-endian length-prefixed ASCII
 * stream name, a data file type byte, and a filename made of all the remaining bytes.
 */
using System;
using System.Text;
using System.IO;
using System.Net;
// References:
//  - http://www.c-sharpcorner.com/uploadfile/mahesh/binaryreader-binarywriter-stream-reader-and-writer-in-C-Sharp/

namespace Melledor.StreamingServer.CommsMessages.VB20
{
    class Comms_DataFileReqVB20MsgV2 : Comms_VB20Msg, ISupportStreamName
    {
        public Comms_DataFileReqVB20MsgV2(byte[] data) : base(data) { }

        public string StreamName { get; private set; }
        public DataFileType DataFileType { get; private set; }
        public string DataFileName { get; private set; }

        protected override void ReadData() 
        {
            BinaryReader r = new BinaryReader(new MemoryStream(RawData, 5, (RawData.Length-5)));
            Int32 streamNameLen = IPAddress.NetworkToHostOrder(r.ReadInt32());
            StreamName = streamNameLen > 0 ? Encoding.ASCII.GetString(r.ReadBytes(streamNameLen)) : string.Empty;
            DataFileType = (DataFileType)r.ReadByte();
            // The filename has no length prefix and ends only at the end of the message. For a
            // body of 00 00 00 00, a type byte and "x.bin", the name is "x.bin" and StreamName is
            // empty.
            DataFileName = Encoding.ASCII.GetString( r.ReadBytes((int)(r.BaseStream.Length - r.BaseStream.Position)) );    // Read to end of Stream
        }

        public override string ToString()
        {
            return string.Format("Comms_DataFileReqVB20MsgV2: ID={0} Stream={1} DataFileType={2} DataFileName={3}",
                                    ID, StreamName, DataFileType, DataFileName);
        }
    }
}
