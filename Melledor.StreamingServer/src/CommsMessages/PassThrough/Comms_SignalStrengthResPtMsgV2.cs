using System.IO;
using System.Net;
using System.Text;

namespace Melledor.StreamingServer.CommsMessages.PassThrough
{
    /// <summary>
    /// Signal Strength Response Message V2
    /// This Message is the same as V1, but the stream name is part of the message as well,
    /// so it is easier to determine which stream has a signal to pull down.
    /// </summary>
    internal class Comms_SignalStrengthResPtMsgV2 : Comms_PassthroughMsg, ISupportStreamName
    {
        /// <summary>
        /// V2 shares type 2 with V1; the version byte tells the readers which layout follows.
        /// </summary>
        private const byte MESSAGE_VERSION = 2;

        #region Constructors
        /// <summary>
        /// Constructor used when reading the raw data.
        /// </summary>
        /// <param name="data"></param>
        public Comms_SignalStrengthResPtMsgV2(System.Byte[] data) : base(data) { }
        /// <summary>
        /// Constructor used when creating the message.
        /// </summary>
        /// <param name="streamName"></param>
        /// <param name="val1"></param>
        /// <param name="val2"></param>
        /// <param name="val3"></param>
        /// <param name="signalStrength"></param>
        public Comms_SignalStrengthResPtMsgV2(string streamName, byte val1, byte val2, byte val3, byte signalStrength)
            : base(null)
        {
            this.StreamName = streamName;
            this.Val1 = val1;
            this.Val2 = val2;
            this.Val3 = val3;
            this.SignalStrength = signalStrength;

            System.IO.MemoryStream ms = new System.IO.MemoryStream();

            BinaryWriter w = new BinaryWriter(ms);
            w.Write((byte)254);
            w.Write((byte)2);
            w.Write(MESSAGE_VERSION);

            // Null and empty stream names are both written as length zero, so they read back as an
            // empty string.
            if (string.IsNullOrEmpty(streamName))
            {
                w.Write(IPAddress.HostToNetworkOrder(0));
            }
            else
            {
                w.Write(IPAddress.HostToNetworkOrder(streamName.Length));
                w.Write(Encoding.ASCII.GetBytes(streamName));
            }

            w.Write(val1);
            w.Write(val2);
            w.Write(val3);
            w.Write(signalStrength);

            this.RawData = ms.ToArray();
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Stream name
        /// </summary>
        public string StreamName { get; private set; }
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
        /// Layout after the header: a big-endian name length, the ASCII name, then the same four
        /// bytes as V1.
        /// </summary>
        protected override void ReadData()
        {
            BinaryReader reader = new BinaryReader(new MemoryStream(this.RawData, RAW_DATA_OFFSET_INTO_PASSTHROUGH_DATA, this.RawData.Length - RAW_DATA_OFFSET_INTO_PASSTHROUGH_DATA));

            // Read name
            int length = IPAddress.NetworkToHostOrder(reader.ReadInt32());
            this.StreamName = length > 0 ? Encoding.ASCII.GetString(reader.ReadBytes(length)) : string.Empty;

            this.Val1 = reader.ReadByte();
            this.Val2 = reader.ReadByte();
            this.Val3 = reader.ReadByte();
            this.SignalStrength = reader.ReadByte();
        }
        #endregion

        public override string ToString()
        {
            return string.Format("Comms_SignalStrengthResPtMsgV2: Stream={0} {1} {2} {3} {4}", this.StreamName, this.Val1, this.Val2, this.Val3, this.SignalStrength);
        }
    }
}
