using System.IO;

namespace Melledor.StreamingServer.CommsMessages.PassThrough
{
    /// <summary>
    /// Snapshot request pass-through message. Tells the encoder to take a framegrab from the encoder and send it.
    /// </summary>
    internal class Comms_SnapshotReqPtMsgV1 : Comms_PassthroughMsg
    {
        private const byte MESSAGE_VERSION = 1;

        #region Constructors
        /// <summary>
        /// Constructor used when reading the raw data.
        /// </summary>
        /// <param name="data"></param>
        public Comms_SnapshotReqPtMsgV1(System.Byte[] data)
            : base(data)
        {
        }

        /// <summary>
        /// Constructor used when creating the message.
        /// </summary>
        public Comms_SnapshotReqPtMsgV1()
            : base(null)
        {
            // A header-only request: 254, type 1, version 1, with no payload.
            System.IO.MemoryStream ms = new System.IO.MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);

            w.Write((byte)254);
            w.Write((byte)1);
            w.Write(MESSAGE_VERSION);
            this.RawData = ms.ToArray();
        }
        #endregion
        #region ToString override
        /// <summary>
        /// ToString override.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return "Comms_SnapshotReqPtMsgV1";
        }
        #endregion
    }
}
