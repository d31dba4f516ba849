/*
 * Builds or reads a five-byte error message: the type byte, then the error code as a 32-bit
 * big-endian integer.
 */
using System;
using System.Net;
using System.IO;

namespace Melledor.StreamingServer.CommsMessages.Encoder
{
    internal class Comms_ErrorMsg : Comms_CommsMsg
    {
        public Comms_ErrorMsg(byte[] data)
            : base(data)
        {
        }

        public Comms_ErrorMsg(ErrorCode errorCode)
            : base(null)
        {
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);

            w.Write((byte)EncoderMsgType.ERROR_MSG);
            // HostToNetworkOrder puts the most significant byte first, so error code 5 goes out as
            // 00 00 00 05.
            w.Write(IPAddress.HostToNetworkOrder((int)errorCode));

            RawData = ms.ToArray();
        }

        public ErrorCode ErrorCode
        {
            get
            {
                // Decoded on each access. BitConverter reads the four bytes after the type byte in
                // host order, and NetworkToHostOrder swaps them back, undoing the write in the
                // constructor.
                return (ErrorCode)IPAddress.NetworkToHostOrder(BitConverter.ToInt32(RawData, 1));
            }
        }

        public override string ToString()
        {
            return string.Format("Comms_ErrorMsg: ErrorCode={0}", ErrorCode);
        }
    }
}
