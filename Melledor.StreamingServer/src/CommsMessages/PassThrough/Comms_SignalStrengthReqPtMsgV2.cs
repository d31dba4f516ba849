using System;
using System.IO;
using System.Net;
using System.Text;

namespace Melledor.StreamingServer.CommsMessages.PassThrough
{
    /// <summary>
    /// Signal Strength Request Message V2
    /// This Message is the same as V1, but the stream name is part of the message as well,
    /// so it is easier to determine which stream has a signal to pull down.
    /// </summary>
    internal class Comms_SignalStrengthReqPtMsgV2 : Comms_PassthroughMsg, ISupportStreamName
    {
        public Comms_SignalStrengthReqPtMsgV2(System.Byte[] data)
            : base(data)
        {
        }

        public string StreamName { get; private set; }

        /// <summary>
        /// Only the stream name is parsed from the payload. Zero or negative lengths give an empty
        /// name.
        /// </summary>
        protected override void ReadData()
        {
            BinaryReader reader = new BinaryReader(new MemoryStream(this.RawData, RAW_DATA_OFFSET_INTO_PASSTHROUGH_DATA, this.RawData.Length - RAW_DATA_OFFSET_INTO_PASSTHROUGH_DATA));

            // Read name
            int length = IPAddress.NetworkToHostOrder(reader.ReadInt32());
            this.StreamName = length > 0 ? Encoding.ASCII.GetString(reader.ReadBytes(length)) : string.Empty;
        }

        public override string ToString()
        {
            return "Comms_SignalStrengthReqPtMsgV2";
        }
    }
}
