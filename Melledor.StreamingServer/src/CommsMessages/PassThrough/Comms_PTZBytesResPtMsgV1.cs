/*
 * Parses the PTZ bytes response pass-through message, whose body is an unframed byte run after the
 * three-byte header. ReadData copies everything from offset 3 to the end into PTZBytes, and
 * ToString prints the version and up to 16 of those bytes in hex.
 */
using System;
using System.IO;
using System.Text;

namespace Melledor.StreamingServer.CommsMessages.PassThrough
{
    /// <summary>
    /// Response message after receiving the PTZ bytes request message.
    /// </summary>
    internal class Comms_PTZBytesResPtMsgV1 : Comms_PassthroughMsg
    {
        #region Constructor(s)
        /// <summary>
        /// Constructor used when reading the raw data.
        /// </summary>
        /// <param name="data"></param>
        public Comms_PTZBytesResPtMsgV1(System.Byte[] data)
            : base(data)
        {
        }
        #endregion

        #region Public Properties
        public byte[] PTZBytes { get; private set; }
        #endregion

        #region Protected Methods
        protected override void ReadData()
        {
            // The MemoryStream window starts at offset 3 and ends at the end of RawData, so Length
            // minus Position is the whole remaining body.
            BinaryReader reader = new BinaryReader(new MemoryStream(this.RawData, RAW_DATA_OFFSET_INTO_PASSTHROUGH_DATA, this.RawData.Length - RAW_DATA_OFFSET_INTO_PASSTHROUGH_DATA));

            this.PTZBytes = reader.ReadBytes((int)(reader.BaseStream.Length - reader.BaseStream.Position));
        }
        #endregion

        #region ToString override
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder("Comms_PTZBytesResPtMsgV1");
            sb.AppendFormat(": Version({0})", this.Version);

            // PTZBytes stays null until ReadData has assigned it, and this check covers that case.
            if (this.PTZBytes == null) { sb.Append(", (null)"); }
            else
            {
                // For example, 3 bytes print as 01-02-03 with no ellipsis, while more than 16 are
                // cut to 16 and end with "...".
                sb.AppendFormat(", {0}{1}", BitConverter.ToString(this.PTZBytes, 0, (this.PTZBytes.Length > 16 ? 16 : this.PTZBytes.Length)), this.PTZBytes.Length > 16 ? "..." : string.Empty);
            }

            return sb.ToString();
        }
        #endregion
    }
}
