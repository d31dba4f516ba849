/*
 * Parses a date-time request whose only payload is a stream name: a big-endian 32-bit length after
 * the five-byte header, then that many ASCII bytes.
 */
using System;
using System.Text;
using System.IO;
using System.Net;
// References:
//  - http://www.c-sharpcorner.com/uploadfile/mahesh/binaryreader-binarywriter-stream-reader-and-writer-in-C-Sharp/

namespace Melledor.StreamingServer.CommsMessages.VB20
{
    class Comms_DateTimeReqVB20MsgV2 : Comms_VB20Msg, ISupportStreamName
    {
        public Comms_DateTimeReqVB20MsgV2(byte[] data) : base(data) { }

        public string StreamName { get; private set; }

        protected override void ReadData() 
        {
            BinaryReader r = new BinaryReader(new MemoryStream(RawData, 5, (RawData.Length-5)));
            Int32 streamNameLen = IPAddress.NetworkToHostOrder(r.ReadInt32());
            // A length of zero or less gives string.Empty without reading any further bytes.
            StreamName = streamNameLen > 0 ? Encoding.ASCII.GetString(r.ReadBytes(streamNameLen)) : string.Empty;
        }

        public override string ToString()
        {
            return string.Format("Comms_DateTimeReqVB20MsgV2: ID={0}, Stream={1}",
                                    ID, StreamName);
        }
    }
}
