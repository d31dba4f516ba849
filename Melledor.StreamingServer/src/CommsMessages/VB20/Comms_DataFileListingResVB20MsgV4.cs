/*
 * Builds and parses a listing response with a stream name and raw listing bytes. The constructor
 * writes the header with version 4 and a big-endian message id, then the length-prefixed ASCII
 * name, the type byte and the listing bytes, and stores the same values in the properties.
 * ReadData recovers them in that order and treats everything after the type byte as the listing.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
// References:
//  - http://www.c-sharpcorner.com/uploadfile/mahesh/binaryreader-binarywriter-stream-reader-and-writer-in-C-Sharp/

namespace Melledor.StreamingServer.CommsMessages.VB20
{
    class Comms_DataFileListingResVB20MsgV4 : Comms_VB20Msg, ISupportStreamName
    {
        const byte MESSAGE_VERSION = 4;

        public Comms_DataFileListingResVB20MsgV4(byte[] data) : base(data) { }

        /// <summary>
        /// fileListingBytes must be non-null because it is always written. Its length is not sent
        /// and is implied by the message size.
        /// </summary>
        public Comms_DataFileListingResVB20MsgV4(string streamName, DataFileType dataFileType, byte[] fileListingBytes, UInt16 messageId)
            : base(null)
        {
            this.StreamName = streamName;
            this.DataFileType = dataFileType;
            this.ListingBytes = fileListingBytes;
            MemoryStream m = new MemoryStream();
            BinaryWriter w = new BinaryWriter(m);
            w.Write((byte)50);
            w.Write((byte)9);    // comms_DataFileListingResVB20MsgV4 (melledor)
            w.Write(MESSAGE_VERSION);
            w.Write((UInt16)IPAddress.HostToNetworkOrder((Int16)messageId));
            if (string.IsNullOrEmpty(streamName))
            {
                // A null or empty stream name is sent as a zero length, which the reader turns
                // into string.Empty.
                w.Write(IPAddress.HostToNetworkOrder((Int32)0));
            }
            else
            {
                w.Write(IPAddress.HostToNetworkOrder((Int32)streamName.Length));
                w.Write(Encoding.ASCII.GetBytes(streamName));
            }
            w.Write((byte)dataFileType);
            w.Write(fileListingBytes);
            RawData = m.ToArray();
        }
   
        public string StreamName { get; private set; }
        public DataFileType DataFileType { get; private set; }
        public byte[] ListingBytes { get; private set; }

        protected override void ReadData() 
        {
            BinaryReader r = new BinaryReader(new MemoryStream(RawData, 5, (RawData.Length-5)));
            Int32 streamNameLen = IPAddress.NetworkToHostOrder(r.ReadInt32());
            // When the length is not positive, no name bytes are consumed, so the type byte comes
            // straight after the 4-byte length.
            this.StreamName = streamNameLen > 0 ? Encoding.ASCII.GetString(r.ReadBytes(streamNameLen)) : string.Empty;
            this.DataFileType = (DataFileType)r.ReadByte();
            ListingBytes = r.ReadBytes((int)(r.BaseStream.Length - r.BaseStream.Position));    // Read to end of Stream
        }

        public override string ToString()
        {
            return string.Format("Comms_DataFileListingResVB20MsgV4: ID={0} Stream={1} DataFileType={2} ",
                                    ID, StreamName, DataFileType);
        }
    }
}
