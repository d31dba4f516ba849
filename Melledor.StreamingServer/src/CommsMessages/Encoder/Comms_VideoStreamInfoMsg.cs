/*
 * Parses a video stream-info message. The base header gives stream id and count; from byte 3 come
 * the video type byte, then width, height and frame interval as 32-bit big-endian integers,
 * sixteen bytes in all.
 */
using System;
using System.Net;
using System.Text;
using System.IO;

namespace Melledor.StreamingServer.CommsMessages.Encoder
{
    internal class Comms_VideoStreamInfoMsg : Comms_StreamInfoMsg
    {
        public Comms_VideoStreamInfoMsg(byte[] data)
            : base(data)
        {
        }

        public V264VideoType VideoType { get; private set; }

        public Int32 FrameIntervalMs { get; private set; }

        public Int32 Height { get; private set; }

        public Int32 Width { get; private set; }

        protected override void ReadData()
        {
            // Must run first so StreamId and StreamCount are filled. The second reader then starts
            // past those three header bytes.
            base.ReadData();

            BinaryReader r = new BinaryReader(new MemoryStream(RawData, RAW_DATA_OFFSET_INTO_STREAM_INFO_DATA,
                                                               RawData.Length - RAW_DATA_OFFSET_INTO_STREAM_INFO_DATA));

            VideoType = (V264VideoType)r.ReadByte();
            // Width precedes Height on the wire; swapping these two reads would exchange the
            // values.
            Width = IPAddress.NetworkToHostOrder(r.ReadInt32());
            Height = IPAddress.NetworkToHostOrder(r.ReadInt32());
            FrameIntervalMs = IPAddress.NetworkToHostOrder(r.ReadInt32());
        }

        public override string ToString()
        {
            return string.Format("Comms_VideoStreamInfoMsg: StreamId={0}, VideoType={1}, Width={2}, Height={3}, FrameIntervalMs={4}", StreamId, VideoType, Width, Height, FrameIntervalMs);
        }
    }
}
