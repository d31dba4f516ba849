using System;
using System.IO;
using System.Net;
using System.Text;

namespace Melledor.StreamingServer.CommsMessages.PassThrough
{
    /// <summary>
    /// EXPLANATION:
    /// ------------
    /// - 'Encryption status' was already being sent for various reasons.
    /// - Previously it was always a READ msg only... no one needed to write to it.
    /// - Now encryption status and key is also being written to... thats why,
    /// - 'Encryption public key change request' was created because the message is kind of different than the 'status' message.
    /// </summary>
    internal class Comms_EncryptionPublicKeyChangeReqPtMsgV1 : Comms_PassthroughMsg
    {
        private const byte MESSAGE_VERSION = 1;

        #region Constructor(s)
        public Comms_EncryptionPublicKeyChangeReqPtMsgV1(System.Byte[] data)
            : base(data)
        {
        }

        /// <summary>
        /// publicKeyFileName must not be null, because its Length is read without a check.
        /// publicKeyFileData may be null.
        /// </summary>
        public Comms_EncryptionPublicKeyChangeReqPtMsgV1(string publicKeyFileName, Byte[] publicKeyFileData)
            : base(null)
        {
            this.PublicKeyFileName = publicKeyFileName;
            this.PublicKeyFileData = publicKeyFileData;

            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);
            w.Write((byte)254);
            w.Write((byte)17);
            w.Write(MESSAGE_VERSION);

            // The name length is always written, even when it is zero, so the reader can always
            // find the data-length field that follows.
            w.Write(IPAddress.HostToNetworkOrder(publicKeyFileName.Length));
            w.Write(Encoding.ASCII.GetBytes(publicKeyFileName));

            if (publicKeyFileData != null)
            {
                w.Write(IPAddress.HostToNetworkOrder(publicKeyFileData.Length));
                w.Write(publicKeyFileData);
            }
            else
            {
                // Zero has the same bytes in either byte order, so writing it without
                // HostToNetworkOrder still gives a valid length of zero.
                w.Write(0); // No data to send
            }

            this.RawData = ms.ToArray();

        }
        #endregion

        #region Public Properties
        public string PublicKeyFileName { get; private set; }
        public Byte[] PublicKeyFileData { get; private set; }
        #endregion

        #region Protected Methods
        /// <summary>
        /// Layout after the header: a big-endian name length, the ASCII name, a big-endian data
        /// length, then the raw key bytes.
        /// </summary>
        protected override void ReadData()
        {
            BinaryReader reader = new BinaryReader(new MemoryStream(this.RawData, RAW_DATA_OFFSET_INTO_PASSTHROUGH_DATA, this.RawData.Length - RAW_DATA_OFFSET_INTO_PASSTHROUGH_DATA));

            // Read name
            int length = IPAddress.NetworkToHostOrder(reader.ReadInt32());
            this.PublicKeyFileName = length > 0 ? Encoding.ASCII.GetString(reader.ReadBytes(length)) : string.Empty;

            // Read data
            length = IPAddress.NetworkToHostOrder(reader.ReadInt32());
            // ReadBytes returns fewer bytes if the buffer ends early, so the data can be shorter
            // than the declared length. A length of zero gives an empty array, not null.
            this.PublicKeyFileData = reader.ReadBytes(length);
        }
        #endregion

        #region ToString override
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder("EncryptionStatusMsgV1");
            sb.AppendFormat(": Version({0})", this.Version);
            sb.AppendFormat(", PublicKeyFileName({0})", this.PublicKeyFileName);
            sb.AppendFormat(", PublicKeyFileData({0} Bytes)", this.PublicKeyFileData == null ? "0" : this.PublicKeyFileData.Length.ToString());

            return sb.ToString();
        }
        #endregion
    }
}
