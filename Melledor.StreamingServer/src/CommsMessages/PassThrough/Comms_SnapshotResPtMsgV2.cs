using System.IO;
using System.Net;
using System.Text;

namespace Melledor.StreamingServer.CommsMessages.PassThrough
{
    /// <summary>
    /// Explanation:
    /// - This Message is the same as V1, but now its easier to tell which stream to get the snapshot from
    /// when there are multiple streams from the same encoder, where the V1 version uses the default stream on the encoder.
    /// </summary>
    internal class Comms_SnapshotResPtMsgV2 : Comms_PassthroughMsg, ISupportStreamName
    {
        private const byte MESSAGE_VERSION = 2;

        #region Constructor(s)
        /// <summary>
        /// Constructor used when reading the raw data.
        /// </summary>
        /// <param name="data"></param>
        public Comms_SnapshotResPtMsgV2(System.Byte[] data)
            : base(data)
        {
        }

        /// <summary>
        /// Type 1 is also the request type; the response is told apart from it only by context and
        /// the version byte.
        /// </summary>
        public Comms_SnapshotResPtMsgV2(string streamName, byte[] imageBytes)
            : base(null)
        {
            this.StreamName = streamName;
            this.ImageBytes = imageBytes;

            System.IO.MemoryStream ms = new System.IO.MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);
            w.Write((byte)254);
            w.Write((byte)1);
            w.Write(MESSAGE_VERSION);

            if (string.IsNullOrEmpty(streamName))
            {
                w.Write(IPAddress.HostToNetworkOrder(0));
            }
            else
            {
                w.Write(IPAddress.HostToNetworkOrder(streamName.Length));
                w.Write(Encoding.ASCII.GetBytes(streamName));
            }
            
            // The image has no length prefix, so the reader takes the rest of the buffer. A null
            // image gives zero trailing bytes.
            if (imageBytes != null)
            {
                w.Write(imageBytes);
            }

            this.RawData = ms.ToArray();
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Holds the name of the stream where this snapshot came from
        /// </summary>
        public string StreamName { get; private set; }

        /// <summary>
        /// The framegrab.
        /// </summary>
        public byte[] ImageBytes { get; private set; }
        #endregion

        #region Protected Methods
        protected override void ReadData()
        {
            BinaryReader reader = new BinaryReader(new MemoryStream(this.RawData, RAW_DATA_OFFSET_INTO_PASSTHROUGH_DATA, this.RawData.Length - RAW_DATA_OFFSET_INTO_PASSTHROUGH_DATA));

            // Read name
            int length = IPAddress.NetworkToHostOrder(reader.ReadInt32());
            this.StreamName = length > 0 ? Encoding.ASCII.GetString(reader.ReadBytes(length)) : string.Empty;

            // Everything after the name is the image. An empty remainder gives an empty array.
            this.ImageBytes = reader.ReadBytes((int)(reader.BaseStream.Length - reader.BaseStream.Position));
        }
        #endregion

        public override string ToString()
        {
            return string.Format("Comms_SnapshotResPtMsgV2: Stream= {0} Bytes={1}", this.StreamName, this.ImageBytes == null ? 0 : this.ImageBytes.Length);
        }
    }
}
