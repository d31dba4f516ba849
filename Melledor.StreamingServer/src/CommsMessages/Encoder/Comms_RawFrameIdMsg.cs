/*
 * Parses a ten-byte raw frame id message. After the type byte come the stream id byte, a 32-bit
 * timestamp and a 32-bit frame id, both big-endian.
 */
using System;
using System.Net;
using System.Text;
using System.IO;

namespace Melledor.StreamingServer.CommsMessages.Encoder
{
    internal class Comms_RawFrameIdMsg : Comms_CommsMsg
    {
        public Comms_RawFrameIdMsg(byte[] data)
            : base(data)
        {
        }

        public byte StreamId { get; private set; }

        public UInt32 TimeStamp { get; private set; }

        public Int32 FrameId { get; private set; }

        protected override void ReadData()
        {
            var r = new BinaryReader(new MemoryStream(RawData, 1, RawData.Length - 1));

            StreamId = r.ReadByte();
            // The timestamp is read as a signed int, swapped to host order and cast to uint, so
            // values above int.MaxValue keep their bits.
            TimeStamp = (UInt32)IPAddress.NetworkToHostOrder(r.ReadInt32());
            // Fields must be read in this order; a buffer shorter than ten bytes makes ReadInt32
            // throw.
            FrameId = IPAddress.NetworkToHostOrder(r.ReadInt32());
        }

        public override string ToString()
        {
            return string.Format("Comms_RawFrameIdMsg: StreamId={0}, TimeStamp={1}, FrameId={2}", StreamId, TimeStamp, FrameId);
        }
    }
}
