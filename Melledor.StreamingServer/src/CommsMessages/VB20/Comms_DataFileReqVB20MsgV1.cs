/*
 * Builds and parses a request for one data file by name, without a stream name. The constructor
 * writes the five-byte header with version 1 and a big-endian message id, then the data file type
 * byte and the ASCII filename. ReadData reads the type and takes every remaining byte as the
 * filename, so the name needs no length or terminator but must stay the last field.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Net;
// References:
//  - http://www.c-sharpcorner.com/uploadfile/mahesh/binaryreader-binarywriter-stream-reader-and-writer-in-C-Sharp/

namespace Melledor.StreamingServer.CommsMessages.VB20
{
    class Comms_DataFileReqVB20MsgV1 : Comms_VB20Msg
    {
        const Byte MESSAGE_VERSION = 1;

        public Comms_DataFileReqVB20MsgV1(byte[] data) : base(data) { }

        public Comms_DataFileReqVB20MsgV1(DataFileType dataFileType, string dataFilename, UInt16 messageId)
            : base(null)
        {
            this.DataFileType = dataFileType;
            this.DataFileName = dataFilename;
            MemoryStream m = new MemoryStream();
            BinaryWriter w = new BinaryWriter(m);
            w.Write((byte)50);
            w.Write((byte)10);    // comms_DataFileReqVB20MsgV1 (melledor)
            w.Write(MESSAGE_VERSION);
            w.Write((UInt16)IPAddress.HostToNetworkOrder((Int16)messageId));
            w.Write((byte)dataFileType);
            // dataFilename must not be null, since Encoding.GetBytes throws on null. Characters
            // outside ASCII are encoded as '?'.
            w.Write(Encoding.ASCII.GetBytes(dataFilename));
            RawData = m.ToArray();
        }

        public DataFileType DataFileType { get; private set; }
        public string DataFileName { get; private set; }

        protected override void ReadData() 
        {
            BinaryReader r = new BinaryReader(new MemoryStream(RawData, 5, (RawData.Length-5)));
            DataFileType = (DataFileType)r.ReadByte();
            // A message that ends right after the type byte gives an empty filename.
            DataFileName = Encoding.ASCII.GetString( r.ReadBytes((int)(r.BaseStream.Length - r.BaseStream.Position)) );    // Read to end of Stream
        }

        public override string ToString()
        {
            return string.Format("Comms_DataFileReqVB20MsgV1: ID={0} DataFileType={1} DataFileName={2}",
                                    ID, DataFileType, DataFileName);
        }
    }
}
