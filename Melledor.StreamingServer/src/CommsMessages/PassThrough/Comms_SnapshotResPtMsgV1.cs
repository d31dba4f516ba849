using System.IO;

namespace Melledor.StreamingServer.CommsMessages.PassThrough
{
    /// <summary>
    /// Snapshot response pass-through message. Encoder sends a framegrab after it is requested.
    /// </summary>
    internal class Comms_SnapshotResPtMsgV1 : Comms_PassthroughMsg
    {
        #region Constructors
        /// <summary>
        /// Constructor used when reading the raw data.
        /// </summary>
        /// <param name="data"></param>
        public Comms_SnapshotResPtMsgV1(System.Byte[] data)
            : base(data)
        {
        }
        #endregion
        #region Public Properties
        /// <summary>
        /// The framegrab.
        /// </summary>
        public byte[] ImageBytes { get; private set; }
        #endregion

        #region Protected Methods
        /// <summary>
        /// The payload has no length prefix; the image is every byte after the header and is empty,
        /// never null, when nothing follows.
        /// </summary>
        protected override void ReadData()
        {
            BinaryReader reader = new BinaryReader(new MemoryStream(this.RawData, RAW_DATA_OFFSET_INTO_PASSTHROUGH_DATA, this.RawData.Length - RAW_DATA_OFFSET_INTO_PASSTHROUGH_DATA));

            this.ImageBytes = reader.ReadBytes((int)(reader.BaseStream.Length - reader.BaseStream.Position));
        }
        #endregion

        public override string ToString()
        {
            return string.Format("Comms_SnapshotResPtMsgV1: Bytes={0}", this.ImageBytes == null ? 0 : this.ImageBytes.Length);
        }
    }
}
