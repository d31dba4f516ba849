/*
 * Wraps a raw run of PTZ bytes in a pass-through message. The writing constructor copies the list
 * straight after the three-byte header with no length prefix, so the payload is simply everything
 * from offset 3 to the end. PTZBytes recovers it by copying that tail into a new array on each
 * read, and ToString shows at most the first 16 bytes as hex.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Melledor.StreamingServer.CommsMessages.PassThrough
{
    /// <summary>
    /// Request message to send the PTZ bytes to the encoder...
    /// </summary>
    internal class Comms_PTZBytesReqPtMsgV1 : Comms_PassthroughMsg
    {
        private const byte MESSAGE_VERSION = 1;

        #region Constructor(s)
        /// <summary>
        /// Constructor used when reading the raw data.
        /// </summary>
        /// <param name="data"></param>
        public Comms_PTZBytesReqPtMsgV1(System.Byte[] data) : base(data) { }

        /// <summary>
        /// ptzBytes must be non-null because ToArray is called on it; an empty list writes only the
        /// header.
        /// </summary>
        public Comms_PTZBytesReqPtMsgV1(List<Byte> ptzBytes)
            : base(null)
        {
            System.IO.MemoryStream ms = new System.IO.MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);

            w.Write((byte)254);
            w.Write((byte)0);
            w.Write(MESSAGE_VERSION);
            w.Write(ptzBytes.ToArray());

            this.RawData = ms.ToArray();
        }
        #endregion

        #region Public Properties
        public byte[] PTZBytes
        {
            get
            {
                // The size is RawDataSize minus the three header bytes, so a RawDataSize of 7
                // copies 4 bytes. A fresh copy is returned, so callers cannot change RawData
                // through it.
                byte[] val = new byte[this.RawDataSize - RAW_DATA_OFFSET_INTO_PASSTHROUGH_DATA];
                Array.Copy(this.RawData, RAW_DATA_OFFSET_INTO_PASSTHROUGH_DATA, val, 0, val.Length);
                return val;
            }
        }
        #endregion

        #region ToString override
        /// <summary>
        /// ToString override.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder("Comms_PTZBytesReqPtMsgV1");
            sb.AppendFormat(": Version({0})", this.Version);
            if (this.PTZBytes == null) { sb.Append(", (null)"); }
            else
            {
                // Prints up to 16 bytes as dash-separated hex: 20 bytes show the first 16 followed
                // by "..."; each PTZBytes access here makes another copy.
                sb.AppendFormat(", {0}{1}", BitConverter.ToString(this.PTZBytes, 0, (this.PTZBytes.Length > 16 ? 16 : this.PTZBytes.Length)), this.PTZBytes.Length > 16 ? "..." : string.Empty);
            }
            return sb.ToString();
        }
        #endregion
    }
}
