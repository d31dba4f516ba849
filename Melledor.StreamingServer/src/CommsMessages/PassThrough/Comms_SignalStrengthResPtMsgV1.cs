using System.IO;

namespace Melledor.StreamingServer.CommsMessages.PassThrough
{
    /// <summary>
    /// Signal strength response pass-through message. Encoder sends the current signal strength.
    /// </summary>
    internal class Comms_SignalStrengthResPtMsgV1 : Comms_PassthroughMsg
    {
        #region Constructors
        /// <summary>
        /// Constructor used when reading the raw data.
        /// </summary>
        /// <param name="data"></param>
        public Comms_SignalStrengthResPtMsgV1(System.Byte[] data)
            : base(data)
        {
        }
        #endregion
        #region Public Properties
        /// <summary>
        /// Value 1.
        /// </summary>
        public byte Val1 { get; private set; }
        /// <summary>
        /// Value 2.
        /// </summary>
        public byte Val2 { get; private set; }
        /// <summary>
        /// Value 3.
        /// </summary>
        public byte Val3 { get; private set; }
        /// <summary>
        /// Signal strength (0-100).
        /// </summary>
        public byte SignalStrength { get; private set; }
        #endregion

        #region Protected Methods
        /// <summary>
        /// Expects exactly four payload bytes in order; ReadByte throws if the payload is shorter.
        /// </summary>
        protected override void ReadData()
        {
            BinaryReader reader = new BinaryReader(new MemoryStream(this.RawData, RAW_DATA_OFFSET_INTO_PASSTHROUGH_DATA, this.RawData.Length - RAW_DATA_OFFSET_INTO_PASSTHROUGH_DATA));

            this.Val1 = reader.ReadByte();
            this.Val2 = reader.ReadByte();
            this.Val3 = reader.ReadByte();
            this.SignalStrength = reader.ReadByte();
        }
        #endregion

        public override string ToString()
        {
            return string.Format("Comms_SignalStrengthResPtMsgV1: {0} {1} {2} {3}", this.Val1, this.Val2, this.Val3, this.SignalStrength);
        }
    }
}
