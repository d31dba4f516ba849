/*
 * Builds or parses a ten-byte frame identifier. The layout is the type byte, a stream id byte,
 * then the timestamp and frame id as big-endian four-byte integers. The field constructor writes
 * RawData, and ReadData reads the same layout back after the type byte.
 */
using System.IO;
using System.Net;

namespace Melledor.StreamingServer.CommsMessages.Client
{
    class Comms_RawFrameIdMsg : Comms_CommsMsg
    {
        public Comms_RawFrameIdMsg(byte[] data) : base(data) { }

        public Comms_RawFrameIdMsg(byte streamId, uint timestamp, int frameId)
        {
            StreamId = streamId;
            TimeStamp = timestamp;
            FrameId = frameId;

            MemoryStream mem = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(mem);
            bw.Write((byte)ClientMsgType.RAW_FRAMEID_MSG);
            bw.Write(StreamId);
            // The uint is cast to int so HostToNetworkOrder can swap its bytes, and ReadData casts
            // it back. Example: 4000000000 goes out as the int -294967296 and returns as
            // 4000000000.
            bw.Write(IPAddress.HostToNetworkOrder((int)TimeStamp));
            bw.Write(IPAddress.HostToNetworkOrder(FrameId));
            RawData = mem.ToArray();
        }

        public byte StreamId { get; private set; }
        public uint TimeStamp { get; private set; }
        public int FrameId { get; private set; }

        protected override void ReadData()
        {
            var mem = new MemoryStream(RawData, 1, RawData.Length - 1);
            var br = new BinaryReader(mem);
            StreamId = br.ReadByte();
            TimeStamp = (uint)IPAddress.NetworkToHostOrder(br.ReadInt32());
            FrameId = IPAddress.NetworkToHostOrder(br.ReadInt32());
        }

        public override string ToString()
        {
            return string.Format("Comms_RawFrameIdMsg: StreamId={0}, TimeStamp={1}, FrameId={2}", StreamId, TimeStamp, FrameId);
        }
    }
}
