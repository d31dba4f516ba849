/*
 * Builds and reads the profile options pass-through message, a fixed 11-byte layout. The writing
 * constructor serializes three booleans as 0/1 bytes, an index byte and a big-endian seconds value
 * after the three-byte header. The read-side properties decode straight from fixed RawData indexes
 * on every access instead of caching, so the writer and the getters must agree on those positions.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace Melledor.StreamingServer.CommsMessages.PassThrough
{
    /// <summary>
    /// Profile options pass through message. Sets profile options.
    /// </summary>
    internal class Comms_ProfileOptionsPtMsgV1 : Comms_PassthroughMsg
    {
        private const byte MESSAGE_VERSION = 1;

        #region Constructor(s)
        /// <summary>
        /// Constructor used when reading the raw data.
        /// </summary>
        /// <param name="data"></param>
        public Comms_ProfileOptionsPtMsgV1(System.Byte[] data)
            : base(data)
        {
        }

        /// <summary>
        /// Constructor used when creating the message.
        /// </summary>
        /// <param name="autoDecrease"></param>
        /// <param name="autoChange"></param>
        /// <param name="autoChangeIndex"></param>
        /// <param name="autoChangeSeconds"></param>
        /// <param name="autoChangeProgressive"></param>
        public Comms_ProfileOptionsPtMsgV1(bool autoDecrease, bool autoChange, byte autoChangeIndex, int autoChangeSeconds, bool autoChangeProgressive)
            : base(null)
        {
            // Serializes profile options message

            System.IO.MemoryStream ms = new System.IO.MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);
            // Header at indexes 0-2, then the fields at 3 (AutoDecrease), 4 (AutoChange), 5
            // (AutoChangeIndex), 6-9 (AutoChangeSeconds) and 10 (AutoChangeProgressive).
            w.Write((byte)254);
            w.Write((byte)8);
            w.Write(MESSAGE_VERSION);
            w.Write((byte)(autoDecrease == true ? 1 : 0));
            w.Write((byte)(autoChange == true ? 1 : 0));
            w.Write(autoChangeIndex);
            // Seconds are written big-endian on a little-endian host, so 300 becomes 00 00 01 2C.
            w.Write(IPAddress.HostToNetworkOrder(autoChangeSeconds));
            w.Write((byte)(autoChangeProgressive == true ? 1 : 0));

            this.RawData = ms.ToArray();
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Any non-zero byte reads as true, not only the 1 that the writer emits.
        /// </summary>
        public bool AutoDecrease { get { return this.RawData[3] > 0 ? true : false; } }
        public bool AutoChange { get { return this.RawData[4] > 0 ? true : false; } }
        public byte AutoChangeIndex { get { return this.RawData[5]; } }
        /// <summary>
        /// BitConverter reads the four bytes at index 6 in host order, then the byte order is
        /// swapped. HostToNetworkOrder and NetworkToHostOrder perform the same swap, so 00 00 01 2C
        /// reads back as 300 on a little-endian host.
        /// </summary>
        public int AutoChangeSeconds { get { return (IPAddress.HostToNetworkOrder(BitConverter.ToInt32(this.RawData, 6))); } }
        public bool AutoChangeProgressive { get { return this.RawData[10] > 0 ? true : false; } }
        #endregion

        #region ToString override
        /// <summary>
        /// ToString override.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder("Comms_ProfileOptionsPtMsgV1: ");
            sb.AppendFormat(", AutoDecrease({0})", AutoDecrease);
            sb.AppendFormat(", AutoChange({0})", AutoChange);
            sb.AppendFormat(", AutoChangeIndex({0})", AutoChangeIndex);
            sb.AppendFormat(", AutoChangeSeconds({0})", AutoChangeSeconds);
            sb.AppendFormat(", AutoChangeProgressive({0})", AutoChangeProgressive);

            return sb.ToString();
        }
        #endregion
    }
}
