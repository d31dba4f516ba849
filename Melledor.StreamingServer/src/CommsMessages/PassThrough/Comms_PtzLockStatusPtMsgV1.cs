/*
 * Carries the PTZ lock status as a pass-through message. The writing constructor puts the status
 * enum, as a big-endian 32-bit integer, right after the three-byte header. LockStatus decodes it
 * straight from RawData at offset 3 on every access, so nothing is cached.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace Melledor.StreamingServer.CommsMessages.PassThrough
{
    /// <summary>
    /// Used when responding to the Comms_PtzLockReqPtMsg.
    /// </summary>
    internal class Comms_PtzLockStatusPtMsgV1 : Comms_PassthroughMsg
    {
        private const byte MESSAGE_VERSION = 1;

        #region Constructor(s)
        public Comms_PtzLockStatusPtMsgV1(System.Byte[] data)
            : base(data)
        {
        }

        public Comms_PtzLockStatusPtMsgV1(enPtzLockStatus status)
            : base(null)
        {
            System.IO.MemoryStream ms = new System.IO.MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);

            w.Write((byte)254);
            w.Write((byte)21);
            w.Write(MESSAGE_VERSION);

            // The status is widened to int and byte-swapped, so a status value of 2 is sent as 00
            // 00 00 02, making the whole message seven bytes long.
            w.Write(IPAddress.HostToNetworkOrder((int)status));

            this.RawData = ms.ToArray();
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// The PTZ lock status.
        /// </summary>
        public enPtzLockStatus LockStatus
        {
            // Needs at least four bytes from index 3; BitConverter reads them in host order and
            // NetworkToHostOrder swaps them back to the sent value.
            get { return (enPtzLockStatus)IPAddress.NetworkToHostOrder(BitConverter.ToInt32(this.RawData, RAW_DATA_OFFSET_INTO_PASSTHROUGH_DATA)); }
        }
        #endregion

        #region ToString Override
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder("Comms_PtzLockStatusPtMsgV1");
            sb.AppendFormat(": Version({0})", this.Version);
            sb.AppendFormat(", LockStatus({0})", LockStatus);

            return sb.ToString();
        }
        #endregion
    }
}
