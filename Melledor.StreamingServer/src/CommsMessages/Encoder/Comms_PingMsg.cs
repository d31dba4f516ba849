/*
 * Parses a ping message: the type byte, a 32-bit big-endian Id at bytes 1 to 4, and a response
 * flag at byte 5. IsResponse reads and writes that flag in the buffer itself.
 */
using System;
using System.Net;
using System.IO;

namespace Melledor.StreamingServer.CommsMessages.Encoder
{
    internal class Comms_PingMsg : Comms_CommsMsg
    {
        public Comms_PingMsg(byte[] data)
            : base(data)
        {
        }

        public bool IsResponse
        {
            get
            {
                return RawData[5] != 0;
            }

            set
            {
                // Writing changes RawData in place, so the buffer carries the new flag; the buffer
                // must hold at least six bytes.
                RawData[5] = (byte)(value ? 1 : 0);
            }
        }

        public Int32 Id { get; private set; }

        protected override void ReadData()
        {
            BinaryReader r = new BinaryReader(new MemoryStream(RawData, 1, RawData.Length - 1));
            Id = IPAddress.NetworkToHostOrder(r.ReadInt32());
            // Assigning through the setter rewrites byte 5, turning any nonzero flag such as 2
            // into 1.
            IsResponse = r.ReadByte() != 0;
        }
    }
}
