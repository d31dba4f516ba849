/*
 * Builds and parses a full listing response with a stream name and raw listing bytes, but no
 * checksum. The constructor writes the five-byte header with version 4 and a big-endian message
 * id. It follows with the length-prefixed ASCII stream name, the type byte and the listing.
 * ReadData reads those fields back from byte 5 onward and takes every byte after the type byte as
 * the listing.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

// References:
//  - http://www.c-sharpcorner.com/uploadfile/mahesh/binaryreader-binarywriter-stream-reader-and-writer-in-C-Sharp/

namespace Melledor.StreamingServer.CommsMessages.VB20
{
    /// <summary>
    /// Supersedes `Comms_DataFileFullListingResVB20MsgV2`.
    /// </summary>
    class Comms_DataFileFullListingResVB20MsgV4 : Comms_VB20Msg, ISupportStreamName
    {
        const byte MESSAGE_VERSION = 4;

        public Comms_DataFileFullListingResVB20MsgV4(byte[] data) : base(data) { }

        /// <summary>
        /// listingBytes must not be null. It is written last with no length, so its size is implied
        /// by the total message length.
        /// </summary>
        public Comms_DataFileFullListingResVB20MsgV4(string streamName, DataFileType dataFileType, byte[] listingBytes, UInt16 messageId)
            : base(null)
        {
            StreamName = streamName;
            DataFileType = dataFileType;
            ListingBytes = listingBytes;
            MemoryStream m = new MemoryStream();
            BinaryWriter w = new BinaryWriter(m);
            w.Write((byte)50);
            w.Write((byte)25);    // comms_DataFileFullListingResVB20MsgV4 (melledor)
            w.Write(MESSAGE_VERSION);
            // The casts to Int16 and back keep all 16 bits; on a little-endian host, id 0x1234
            // goes out as bytes 12 34.
            w.Write((UInt16)IPAddress.HostToNetworkOrder((Int16)messageId));
            if (string.IsNullOrEmpty(streamName))
            {
                w.Write(IPAddress.HostToNetworkOrder((Int32)0));
            }
            else
            {
                w.Write(IPAddress.HostToNetworkOrder((Int32)streamName.Length));
                w.Write(Encoding.ASCII.GetBytes(streamName));
            }
            w.Write((byte)dataFileType);
            w.Write(listingBytes);
            RawData = m.ToArray();
        }

        public string StreamName { get; private set; }
        public DataFileType DataFileType { get; private set; }
        public byte[] ListingBytes { get; private set; }

        protected override void ReadData() 
        {
            // Starts after the five header bytes, which is where the constructor's payload begins.
            BinaryReader r = new BinaryReader(new MemoryStream(RawData, 5, (RawData.Length-5)));
            // A length of zero or less leaves StreamName empty and reads no name bytes.
            Int32 streamNameLen = IPAddress.NetworkToHostOrder(r.ReadInt32());
            StreamName = streamNameLen > 0 ? Encoding.ASCII.GetString(r.ReadBytes(streamNameLen)) : string.Empty;
            DataFileType = (DataFileType)r.ReadByte();
            ListingBytes = r.ReadBytes((int)(r.BaseStream.Length - r.BaseStream.Position));    // Read to end of Stream
        }

        public override string ToString()
        {
            return string.Format("Comms_DataFileFullListingResVB20MsgV4: ID={0} Stream={1} DataFileType={2}",
                                    ID, StreamName, DataFileType);
        }
    }
}
