/*
 * Builds or reads a five-byte status report carrying the last received timestamp as a 32-bit
 * big-endian value after the type byte.
 */
using System;
using System.Net;
using System.Text;
using System.IO;

namespace Melledor.StreamingServer.CommsMessages.Encoder
{
    internal class Comms_StatusReportMsg : Comms_CommsMsg
    {
        public Comms_StatusReportMsg(byte[] data)
            : base(data)
        {
        }

        public Comms_StatusReportMsg(uint lastRecvTimestamp)
            : base(null)
        {
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);

            w.Write((byte)EncoderMsgType.STATUS_REPORT_MSG);
            // Cast to int only for the byte swap. A timestamp of 3000000000 is written as the
            // negative int with the same bits, and comes back as 3000000000 through the uint cast
            // in the getter.
            w.Write(IPAddress.HostToNetworkOrder((int)lastRecvTimestamp));

            RawData = ms.ToArray();
        }

        // Last received timestamp
        public UInt32 LastRecvTimestamp
        {
            get
            {
                // Decoded from the buffer on every access, so a received buffer needs at least
                // five bytes.
                return (UInt32)IPAddress.NetworkToHostOrder(BitConverter.ToInt32(RawData, 1));
            }
        }

        public override string ToString()
        {
            return string.Format("Comms_StatusReportMsg: LastRecvTimestamp={0}", LastRecvTimestamp);
        }
    }
}
