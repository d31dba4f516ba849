/*
 * Plain stream descriptors. The base class holds the stream id and data type. The video class adds
 * width, height and frame interval in milliseconds; the audio class adds nothing.
 */
namespace Melledor.StreamingServer.CommsMessages.Client
{
    public class StreamInfo{
        public byte StreamId { get; private set; }
        public int DataType { get; private set; }
        public StreamInfo ( byte streamId , int dataType  ){
            this.StreamId = streamId;
            this.DataType = dataType;
        }
    }
    public class VideoStreamInfo : StreamInfo{
        public int Width { get; private set; }
		public int Height { get; private set; }
		public int FrameIntervalMs { get; private set; }
        public VideoStreamInfo( byte streamId , int dataType , int width , int height , int frameIntervalMs ) : base ( streamId , dataType ) {
			this.Width = width;
			this.Height = height;
			this.FrameIntervalMs = frameIntervalMs;
        }
        public override string ToString()
        {
            // Example: stream 1, type 2, 640 by 480 at 40 ms prints "VideoStreamInfo: StreamId=1,
            // DataType=2, 640x480 40ms".
            return string.Format("VideoStreamInfo: StreamId={0}, DataType={1}, {2}x{3} {4}ms", this.StreamId, this.DataType,
				this.Width, this.Height, this.FrameIntervalMs);
        }
    }
    public class AudioStreamInfo : StreamInfo {
        public AudioStreamInfo ( byte streamId , int dataType ) : base ( streamId , dataType ) {}
    }
}
