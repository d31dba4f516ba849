/*
 * Builds and parses the version-1 encryption status/set pass-through message: a status byte
 * followed by a length-prefixed ASCII public key file name. The writing constructor stores both
 * values and serializes them into RawData. ReadData decodes the body from offset 3 in the same
 * order, so the two must change together. Both values sit in private fields behind read-only
 * properties and default to Unknown and empty until one of these paths sets them.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace Melledor.StreamingServer.CommsMessages.PassThrough
{
    /// <summary>
    /// This is the 'V1' of the message, and it isn't really used.
    /// The stream name was never used because originally there was no thought to support multiple streams.
    /// Therefore, the 'V2' message was created to really support the notion of streams.
    /// </summary>
    internal class Comms_EncryptionStatusOrSetMsgV1 : Comms_PassthroughMsg
    {
        private const byte MESSAGE_VERSION = 1;

        #region Private Data
        private EncryptionStatusEnum _status = EncryptionStatusEnum.Unknown;
        private string _publicKeyFileName = string.Empty;
        #endregion

        #region Constructor(s)
        /// <summary>
        /// For reading the data.
        /// </summary>
        public Comms_EncryptionStatusOrSetMsgV1(System.Byte[] data)
            : base(data)
        {
        }

        /// <summary>
        /// publicKeyFilename must be non-null because its Length is read without a check; an empty
        /// name writes a zero length and no text.
        /// </summary>
        public Comms_EncryptionStatusOrSetMsgV1(EncryptionStatusEnum status, string publicKeyFilename)
            : base(null)
        {
            this.Status = status;
            this.PublicKeyFileName = publicKeyFilename;

            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);
            // Header: 254, the pass-through type, then version 1; the body begins at
            // RAW_DATA_OFFSET_INTO_PASSTHROUGH_DATA (3).
            w.Write((byte)254);
            w.Write((byte)16);
            w.Write(MESSAGE_VERSION);

            // The status enum is narrowed to one byte, so it occupies exactly index 3 of RawData,
            // where ReadData expects it.
            w.Write((byte)this.Status);
            // The length goes out big-endian: a 12-character name becomes 00 00 00 0C, which
            // ReadData reverses with NetworkToHostOrder.
            w.Write(IPAddress.HostToNetworkOrder(publicKeyFilename.Length));
            w.Write(Encoding.ASCII.GetBytes(publicKeyFilename));

            this.RawData = ms.ToArray();
        }
        #endregion

        #region Protected Methods
        protected override void ReadData()
        {
            BinaryReader reader = new BinaryReader(new MemoryStream(this.RawData, RAW_DATA_OFFSET_INTO_PASSTHROUGH_DATA, this.RawData.Length - RAW_DATA_OFFSET_INTO_PASSTHROUGH_DATA));

            // Read status
            this.Status = (EncryptionStatusEnum)reader.ReadByte();

            // Read name
            int length = IPAddress.NetworkToHostOrder(reader.ReadInt32());
            // A zero or negative length yields string.Empty without reading any further bytes.
            this.PublicKeyFileName = length > 0 ? Encoding.ASCII.GetString(reader.ReadBytes(length)) : string.Empty;
        }
        #endregion

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder("Comms_EncryptionStatusOrSetMsgV1");
            sb.AppendFormat(": Version({0})", this.Version);
            sb.AppendFormat(", Staus({0})", this.Status);
            sb.AppendFormat(", PublicKeyFileName({0})", string.IsNullOrEmpty(this.PublicKeyFileName) ? string.Empty : this.PublicKeyFileName);

            return sb.ToString();
        }

        public EncryptionStatusEnum Status
        {
            get { return _status; }
            private set { _status = value; }
        }

        public string PublicKeyFileName
        {
            get { return _publicKeyFileName; }
            private set { _publicKeyFileName = value; }
        }
    }
}
