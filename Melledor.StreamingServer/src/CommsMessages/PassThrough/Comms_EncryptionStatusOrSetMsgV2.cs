using System;
using System.IO;
using System.Net;
using System.Text;

namespace Melledor.StreamingServer.CommsMessages.PassThrough
{
    /// <summary>
    /// Explanation:
    /// - Streams already existed pretty much from beginning of the project and with a stream name config but the support
    /// to get data from the encoder on streamname didn't exist until this message...
    /// ...Therefore, had to fix temporarily:
    ///     1) the server in VDMS to always always always override the value in the config, 'StreamName',
    ///        with the 'stream name' it gets back in an 'encoder type' message. No one had this in mind at this time since
    ///        the 'StreamName' wasn't actually being returned from encoder to server, therefore the value never gets stored for some reason.
    ///     2) on the server side, the stream name is now 'Unknown' until a message is received which populates the value.
    /// </summary>
    internal class Comms_EncryptionStatusOrSetMsgV2 : Comms_PassthroughMsg, ISupportStreamName
    {
        private const byte MESSAGE_VERSION = 2;

        #region Constructor(s)
        public Comms_EncryptionStatusOrSetMsgV2(System.Byte[] data)
            : base(data)
        {
        }

        /// <summary>
        /// Type 16 is shared with V1; the version byte, 2, is what separates the two layouts.
        /// </summary>
        public Comms_EncryptionStatusOrSetMsgV2(string streamName, EncryptionStatusEnum status, string publicKeyFilename)
            : base(null)
        {
            this.StreamName = streamName;
            this.Status = status;
            this.PublicKeyFileName = publicKeyFilename;

            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);
            w.Write((byte)254);
            w.Write((byte)16);
            w.Write(MESSAGE_VERSION);

            // Null and empty stream names are both written as length zero.
            if (string.IsNullOrEmpty(streamName))
            {
                w.Write(IPAddress.HostToNetworkOrder(0));
            }
            else
            {
                w.Write(IPAddress.HostToNetworkOrder(streamName.Length));
                w.Write(Encoding.ASCII.GetBytes(streamName));
            }

            w.Write((byte)status);

            // The key file name may be null here, unlike in V1; it is written as length zero and
            // read back as an empty string.
            if (string.IsNullOrEmpty(publicKeyFilename))
            {
                w.Write(IPAddress.HostToNetworkOrder(0));
            }
            else
            {
                w.Write(IPAddress.HostToNetworkOrder(publicKeyFilename.Length));
                w.Write(Encoding.ASCII.GetBytes(publicKeyFilename));
            }

            this.RawData = ms.ToArray();
        }
        #endregion

        #region Public Properties
        public string StreamName { get; private set; }
        public EncryptionStatusEnum Status { get; private set; }
        public string PublicKeyFileName { get; private set; }
        #endregion

        #region Protected Methods
        /// <summary>
        /// Layout after the header: a length-prefixed stream name, one status byte, then a
        /// length-prefixed key file name. Both lengths are big-endian Int32 values.
        /// </summary>
        protected override void ReadData()
        {
            BinaryReader reader = new BinaryReader(new MemoryStream(this.RawData, RAW_DATA_OFFSET_INTO_PASSTHROUGH_DATA, this.RawData.Length - RAW_DATA_OFFSET_INTO_PASSTHROUGH_DATA));

            // Read name
            int length = IPAddress.NetworkToHostOrder(reader.ReadInt32());
            this.StreamName = length > 0 ? Encoding.ASCII.GetString(reader.ReadBytes(length)) : string.Empty;

            // Read status
            this.Status = (EncryptionStatusEnum)reader.ReadByte();

            // Read name
            length = IPAddress.NetworkToHostOrder(reader.ReadInt32());
            this.PublicKeyFileName = length > 0 ? Encoding.ASCII.GetString(reader.ReadBytes(length)) : string.Empty;
        }
        #endregion

        public override string ToString()
        {
            return string.Format("Comms_EncryptionStatusOrSetMsgV2: Stream={0} Staus={1}, PublicKeyFileName={2}", StreamName, Status, PublicKeyFileName);
        }
    }
}
