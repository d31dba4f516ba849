/*
 * Builds and parses the full listing response that carries a stream name. The building constructor
 * writes the five-byte header: the marker, the type byte, version 2 and a big-endian message id.
 * It then writes a big-endian 32-bit name length with the ASCII name, the data file type, the
 * checksum and the compressed data. ReadData walks the same layout back into the properties, so
 * both sides must keep this field order in step.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

// References:
//  - http://www.c-sharpcorner.com/uploadfile/mahesh/binaryreader-binarywriter-stream-reader-and-writer-in-C-Sharp/

namespace Melledor.StreamingServer.CommsMessages.VB20
{
    class Comms_DataFileFullListingResVB20MsgV2 : Comms_VB20Msg, ISupportStreamName
    {
        const byte MESSAGE_VERSION = 2;

        public Comms_DataFileFullListingResVB20MsgV2(byte[] data) : base(data) { }

        /// <summary>
        /// Passes null to the base and sets RawData itself. checksumBytes and zippedBytes must be
        /// non-null, because BinaryWriter.Write throws ArgumentNullException on a null array.
        /// </summary>
        public Comms_DataFileFullListingResVB20MsgV2(string streamName, DataFileType dataFileType, byte[] checksumBytes, byte[] zippedBytes, UInt16 messageId)
            : base(null)
        {
            StreamName = streamName;
            DataFileType = dataFileType;
            ZippedBytes = zippedBytes;
            ChecksumBytes = checksumBytes;
            MemoryStream m = new MemoryStream();
            BinaryWriter w = new BinaryWriter(m);
            w.Write((byte)50);
            w.Write((byte)25);    // comms_DataFileFullListingResVB20MsgV2 (melledor)
            w.Write(MESSAGE_VERSION);
            w.Write((UInt16)IPAddress.HostToNetworkOrder((Int16)messageId));
            // A null or empty name is sent as length 0 with no name bytes, and ReadData turns that
            // back into string.Empty.
            if (string.IsNullOrEmpty(streamName))
            {
                w.Write(IPAddress.HostToNetworkOrder((Int32)0));
            }
            else
            {
                // The length is the character count. For a plain ASCII name such as "CAM1" it
                // equals the 4 bytes written next and goes out as 00 00 00 04.
                w.Write(IPAddress.HostToNetworkOrder((Int32)streamName.Length));
                w.Write(Encoding.ASCII.GetBytes(streamName));
            }
            w.Write((byte)dataFileType);
            w.Write(checksumBytes);
            w.Write(zippedBytes);
            RawData = m.ToArray();
        }

        public string StreamName { get; private set; }
        public DataFileType DataFileType { get; private set; }
        public byte[] ZippedBytes { get; private set; }
        public byte[] ChecksumBytes { get; private set; }

        protected override void ReadData() 
        {
            BinaryReader r = new BinaryReader(new MemoryStream(RawData, 5, (RawData.Length-5)));
            Int32 streamNameLen = IPAddress.NetworkToHostOrder(r.ReadInt32());
            StreamName = streamNameLen > 0 ? Encoding.ASCII.GetString(r.ReadBytes(streamNameLen)) : string.Empty;
            DataFileType = (DataFileType)r.ReadByte();
            // The checksum has no length field, so exactly 32 bytes are assumed. A checksum of
            // another size given to the constructor would shift where the compressed data starts.
            ChecksumBytes = r.ReadBytes(32);
            ZippedBytes = r.ReadBytes((int)(r.BaseStream.Length - r.BaseStream.Position));    // Read to end of Stream
        }

        public override string ToString()
        {
            return string.Format("Comms_DataFileFullListingResVB20MsgV2: ID={0} Stream={1} DataFileType={2}",
                                    ID, StreamName, DataFileType);
        }
    }
}
