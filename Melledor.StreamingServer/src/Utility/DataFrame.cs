/*
 * Timestamped frames tagged with a one-byte stream id, with subclasses that add either an integer
 * frame id or a byte payload.
 */
using System;

namespace Melledor.StreamingServer.Utility
{
    public class DataFrame
    {
        /// <summary>
        /// Protected, so only subclasses can create frames and every frame carries a timestamp and
        /// a stream id.
        /// </summary>
        protected DataFrame(uint timestamp, byte streamId)
        {
            this.StreamId = streamId;
            this.TimeStamp = timestamp;
        }

        public uint TimeStamp { get; set; }
        public byte StreamId { get; set; }
    }

    public class FrameIdDataFrame : DataFrame
    {
        public FrameIdDataFrame(uint timestamp, byte streamId, Int32 frameId)
            : base(timestamp, streamId)
        {
            this.FrameId = frameId;
        }

        public Int32 FrameId { get; set; }
    }

    public class PacketDataFrame : DataFrame
    {
        /// <summary>
        /// Chains with a zero-length array, so Data starts out as an empty array rather than null.
        /// </summary>
        public PacketDataFrame(uint timestamp, byte streamId)
            : this(timestamp, streamId, new byte[0])
        {
        }
        public PacketDataFrame(uint timestamp, byte streamId, byte[] data)
            : base(timestamp, streamId)
        {
            this.Data = data;
        }

        public byte[] Data { get; set; }
    }
}
