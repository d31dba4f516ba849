/*
 * Wraps a received audio stream-info message. It inherits the base stream-info parsing of StreamId
 * and StreamCount, and adds the audio mode stored at byte 3.
 */
namespace Melledor.StreamingServer.CommsMessages.Encoder
{
    internal class Comms_AudioStreamInfoMsg : Comms_StreamInfoMsg
    {
        public AudioMode AudioMode
        {
            get
            {
                // Read from the buffer on every access, not parsed once. Byte 3 is the first byte
                // after the stream id and count, so {type, 2, 1, 4} gives StreamId 2 and AudioMode
                // (AudioMode)4.
                return (AudioMode)RawData[3];
            }
        }

        public Comms_AudioStreamInfoMsg(byte[] data)
            : base(data)
        {
        }

        public override string ToString()
        {
            return string.Format("Comms_AudioStreamInfoMsg: StreamId={0}, Mode={1}",
                                 StreamId,
                                 AudioMode
                                 );
        }
    }
}
