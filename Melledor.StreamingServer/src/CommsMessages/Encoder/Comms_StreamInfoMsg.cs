/*
 * Parses the shared stream-info header: type byte, stream id at byte 1 and stream count at byte 2.
 * The audio and video stream-info messages derive from it.
 */
using System;
using System.Text;
using System.IO;

namespace Melledor.StreamingServer.CommsMessages.Encoder
{
    internal class Comms_StreamInfoMsg : Comms_CommsMsg
    {
        /// <summary>
        /// Index of the first byte after the shared header, where the derived video fields start.
        /// </summary>
        public const Int32 RAW_DATA_OFFSET_INTO_STREAM_INFO_DATA = 3;

        public Comms_StreamInfoMsg(byte[] data)
            : base(data)
        {
        }

        public byte StreamId { get; private set; }

        public byte StreamCount { get; private set; }

        protected override void ReadData()
        {
            BinaryReader r = new BinaryReader(new MemoryStream(RawData, 1, RawData.Length - 1));

            StreamId = r.ReadByte();
            StreamCount = r.ReadByte();
        }

        public override string ToString()
        {
            return string.Format("Comms_StreamInfoMsg: StreamId={0}, StreamCount={1}", StreamId, StreamCount);
        }
    }
}
