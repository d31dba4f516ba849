/*
 * Builds and parses a listing response that carries a stream name. The constructor lays out the
 * five-byte header with version 2, the big-endian name length and ASCII name, the data file type,
 * the checksum and the compressed listing, and keeps the arguments in the matching properties.
 * ReadData reads the same order back, assumes a 32-byte checksum and takes all remaining bytes as
 * compressed data.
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
    /// Supersedes `Comms_DataFileListingResVB20MsgV1`.
    /// </summary>
    class Comms_DataFileListingResVB20MsgV2 : Comms_VB20Msg, ISupportStreamName
    {
        const byte MESSAGE_VERSION = 2;

        public Comms_DataFileListingResVB20MsgV2(byte[] data) : base(data) { }

        /// <summary>
        /// Sets RawData directly instead of passing it to the base. checksumBytes and zippedBytes
        /// must be non-null, or BinaryWriter throws.
        /// </summary>
        public Comms_DataFileListingResVB20MsgV2(string streamName, DataFileType datafileType, byte[] checksumBytes, byte[] zippedBytes, UInt16 messageId)
            : base(null)
        {
            StreamName = streamName;
            DataFileType = datafileType;
            ZippedBytes = zippedBytes;
            ChecksumBytes = checksumBytes;
            MemoryStream m = new MemoryStream();
            BinaryWriter w = new BinaryWriter(m);
            w.Write((byte)50);
            w.Write((byte)9);    // comms_DataFileListingResVB20MsgV2 (melledor)
            w.Write((byte)MESSAGE_VERSION);
            // The id is written in network byte order, through HostToNetworkOrder as the other
            // builders do.
            w.Write((UInt16)IPAddress.HostToNetworkOrder((Int16)messageId));
            // A null or empty name becomes a zero length with no bytes, and ReadData maps zero
            // back to string.Empty, so a null name comes back as an empty string.
            if (string.IsNullOrEmpty(streamName))
            {
                w.Write(IPAddress.HostToNetworkOrder((Int32)0));
            }
            else
            {
                // For a name such as "North" this writes 00 00 00 05 and then five ASCII bytes.
                w.Write(IPAddress.HostToNetworkOrder((Int32)streamName.Length));
                w.Write(Encoding.ASCII.GetBytes(streamName));
            }
            w.Write((byte)datafileType);
            // The checksum is written as given, with no length. The reader takes exactly 32 bytes,
            // so any other size moves where the compressed data begins.
            w.Write(checksumBytes);
            w.Write(zippedBytes);
            RawData = m.ToArray();
        }
   
        public string StreamName { get; private set; }
        public DataFileType DataFileType { get; private set; }
        public string Checksum { get; private set; }
        public byte[] ZippedBytes { get; private set; }
        public byte[] ChecksumBytes { get; private set; }

        protected override void ReadData() 
        {
            BinaryReader r = new BinaryReader(new MemoryStream(RawData, 5, (RawData.Length-5)));
            Int32 streamNameLen = IPAddress.NetworkToHostOrder(r.ReadInt32());
            StreamName = streamNameLen > 0 ? Encoding.ASCII.GetString(r.ReadBytes(streamNameLen)) : string.Empty;
            DataFileType = (DataFileType)r.ReadByte();
            ChecksumBytes = r.ReadBytes(32);
            // Everything after the checksum is compressed data. An empty remainder gives an empty
            // array.
            ZippedBytes = r.ReadBytes((int)(r.BaseStream.Length - r.BaseStream.Position));    // Read to end of Stream
        }

        public override string ToString()
        {
            return string.Format("Comms_DataFileListingResVB20MsgV2: ID={0} Stream={1} DataFileType={2} Checksum={3}",
                                    ID, StreamName, DataFileType, Checksum);
        }
    }
}
