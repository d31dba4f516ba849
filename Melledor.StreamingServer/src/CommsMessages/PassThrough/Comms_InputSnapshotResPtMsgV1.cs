using System;
using System.IO;
using System.Net;

namespace Melledor.StreamingServer.CommsMessages.PassThrough
{
    /// <summary>
    /// Framegrab response specific pass through message. Sends the framegrab from the encoder to the server.
    /// </summary>
    internal class Comms_InputSnapshotResPtMsgV1 : Comms_PassthroughMsg
    {
        /// <summary>
        /// Type 12 is written with this version, 1, in the header.
        /// </summary>
        private const byte MESSAGE_VERSION = 1;

        #region Constructors
        /// <summary>
        /// Constructor used when reading the raw data.
        /// </summary>
        /// <param name="data"></param>
        public Comms_InputSnapshotResPtMsgV1(System.Byte[] data)
            : base(data)
        {
        }

        /// <summary>
        /// Constructor used when creating the message.
        /// </summary>
        /// <param name="inputId">The input from which this framegrab was taken</param>
        /// <param name="imageBytes">The binary framegrab data</param>
        public Comms_InputSnapshotResPtMsgV1(byte inputId, byte[] imageBytes)
            : base(null)
        {
            this.InputId = inputId;
            this.ImageBytes = imageBytes;

            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);
            w.Write((byte)254);
            w.Write((byte)12);
            w.Write(MESSAGE_VERSION);

            w.Write(this.InputId);

            // A null image is sent as a length of zero with no bytes after it.
            if (this.ImageBytes == null)
            {
                w.Write(IPAddress.HostToNetworkOrder(0));
            }
            else
            {
                w.Write(IPAddress.HostToNetworkOrder(this.ImageBytes.Length));
                w.Write(this.ImageBytes);
            }

            this.RawData = ms.ToArray();
        }
        #endregion
        #region Public Properties
        /// <summary>
        /// The id of the input from which this framegrab was taken.
        /// </summary>
        public byte InputId { get; private set; }
        /// <summary>
        /// The binary framegrab data.
        /// </summary>
        public byte[] ImageBytes { get; private set; }
        #endregion

        #region Protected Methods
        /// <summary>
        /// Layout after the header: an input-id byte, a big-endian image length, then the image
        /// bytes.
        /// </summary>
        protected override void ReadData()
        {
            BinaryReader reader = new BinaryReader(new MemoryStream(this.RawData, RAW_DATA_OFFSET_INTO_PASSTHROUGH_DATA, this.RawData.Length - RAW_DATA_OFFSET_INTO_PASSTHROUGH_DATA));

            this.InputId = reader.ReadByte();
            // The declared length is read only to move past it. The image is taken as everything
            // left in the buffer, so trailing bytes become part of the image.
            int iImageSizeMsbNetOrder = IPAddress.NetworkToHostOrder(reader.ReadInt32());
            this.ImageBytes = reader.ReadBytes((int)(reader.BaseStream.Length - reader.BaseStream.Position));
        }
        #endregion
    }
}
