/*
 * Builds and reads a listing request whose only payload is one data file type byte after the
 * five-byte header. The property reads that byte straight from RawData instead of parsing it into
 * a field.
 */
using System;
using System.Linq;
using System.IO;
using System.Net;
// References:
//  - http://www.c-sharpcorner.com/uploadfile/mahesh/binaryreader-binarywriter-stream-reader-and-writer-in-C-Sharp/

namespace Melledor.StreamingServer.CommsMessages.VB20
{
    class Comms_DataFileListingReqVB20MsgV1 : Comms_VB20Msg
    {
        const Byte MESSAGE_VERSION = 1;

        public Comms_DataFileListingReqVB20MsgV1(byte[] data) : base(data) { }

        /// <summary>
        /// Writes the header with version 1 and then the type byte, so RawData is 6 bytes long.
        /// </summary>
        public Comms_DataFileListingReqVB20MsgV1(DataFileType dataFileType) : base(null)
        {
            // MessageId is always 0xFFFF for requests.
            MemoryStream m = new MemoryStream();
            BinaryWriter w = new BinaryWriter(m);
            w.Write((byte)50);
            w.Write((byte)9);    // comms_DataFileListingReqVB20MsgV1 (melledor)
            w.Write(MESSAGE_VERSION);
            UInt16 messageId = 0xFFFF;
            // 0xFFFF cast to Int16 is -1, and its swapped form is still all ones, so byte order
            // makes no difference here.
            w.Write((UInt16)IPAddress.HostToNetworkOrder((Int16)messageId));
            w.Write((byte)dataFileType);
            RawData = m.ToArray();
        }

        public DataFileType DataFileType
        {
            // Index 5 is the first byte after the header. A message shorter than 6 bytes throws
            // IndexOutOfRangeException.
            get { return (DataFileType)RawData[5]; }
        }


        public override string ToString()
        {
            return string.Format("Comms_DataFileListingReqVB20MsgV1: ID={0} DataFileType={1}",
                                    ID, DataFileType);
        }
    }
}
