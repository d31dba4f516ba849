/*
 * Builds and parses a data file response that names a stream and carries the whole file as
 * compressed data with a checksum. The constructor writes the header with version 3 and a
 * big-endian message id, then the length-prefixed ASCII stream name, a validity byte of 1 or 0,
 * the checksum and the compressed bytes. ReadData reads them back in that order.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace Melledor.StreamingServer.CommsMessages.VB20
{
    class Comms_DataFileResVB20MsgV3 : Comms_VB20Msg, ISupportStreamName
    {
        const byte MESSAGE_VERSION = 3;

        public Comms_DataFileResVB20MsgV3(byte[] data) : base(data) { }

        /// <summary>
        /// Unlike the packet versions, the checksum and data are written whatever filenameValid is.
        /// Both arrays must therefore be non-null even for an invalid name.
        /// </summary>
        public Comms_DataFileResVB20MsgV3(string streamName, bool filenameValid, byte[] checksumBytes, byte[] zippedBytes, UInt16 messageId)
            : base(null)
        {
            this.StreamName = streamName;
            this.FileNameValid = filenameValid;
            this.ZippedBytes = zippedBytes;
            this.ChecksumBytes = checksumBytes;
            MemoryStream m = new MemoryStream();
            BinaryWriter w = new BinaryWriter(m);
            w.Write((byte)50);
            w.Write((byte)10);    // comms_DataFileResVB20MsgV3 (melledor)
            w.Write(MESSAGE_VERSION);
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
            w.Write((byte)(filenameValid ? 1 : 0));
            // The reader takes exactly 32 checksum bytes, so the supplied checksum must be that
            // size for the compressed data to start where ReadData expects it.
            w.Write(checksumBytes);
            w.Write(zippedBytes);
            RawData = m.ToArray();
        }

        public string StreamName { get; private set; }
        public bool FileNameValid { get; private set; }
        public byte[] ZippedBytes { get; private set; }
        public byte[] ChecksumBytes { get; private set; }

        protected override void ReadData() 
        {
            BinaryReader r = new BinaryReader(new MemoryStream(RawData, 5, (RawData.Length-5)));
            Int32 streamNameLen = IPAddress.NetworkToHostOrder(r.ReadInt32());
            StreamName = streamNameLen > 0 ? Encoding.ASCII.GetString(r.ReadBytes(streamNameLen)) : string.Empty;
            // Any byte other than 1 reads as not valid.
            FileNameValid = r.ReadByte() == 1;
            ChecksumBytes = r.ReadBytes(32);
            ZippedBytes = r.ReadBytes((int)(r.BaseStream.Length - r.BaseStream.Position));    // Read to end of Stream
        }

        public override string ToString()
        {
            return string.Format("Comms_DataFileResVB20MsgV3: ID={0} Stream={1} FilenameValid={2}",
                                    ID, StreamName, FileNameValid);
        }
    }
}
