/*
 * Carries the video recording status of a named stream, either built here for sending or parsed
 * from received bytes.
 */
namespace Melledor.StreamingServer.CommsMessages.VB20
{
    /// <summary>
    /// Layout: the 5-byte header, a length-prefixed stream name, then the status byte.
    /// </summary>
    internal class Comms_VideoRecordingStatusVB20MsgV2 : Comms_VB20Msg, ISupportStreamName
    {
        private const byte MESSAGE_VERSION = 2;

        public Comms_VideoRecordingStatusVB20MsgV2(byte[] data)
            : base(data)
        {
        }

        public Comms_VideoRecordingStatusVB20MsgV2(string streamName, VideoRecordingStatus status, ushort id)
            : base(null)
        {
            StreamName = streamName;
            VideoRecordingStatus = status;

            // With id 7 the header is [50][VideoRecordingStatus][2][0x00][0x07], followed by the
            // stream name and one status byte.
            var writer = WriteHeader(VB20Type.VideoRecordingStatus, MESSAGE_VERSION, id);
            WriteString(writer, streamName);
            writer.Write((byte)status);
            // RawData is assigned last, once the writer holds the whole message.
            RawData = ToBytes(writer);
        }

        public string StreamName { get; private set; }
        public VideoRecordingStatus VideoRecordingStatus { get; private set; }

        protected override void ReadData()
        {
            var reader = PayloadReader();
            StreamName = ReadString(reader);
            // The status is the byte right after the stream name. Anything later is ignored, and a
            // missing byte makes ReadByte throw.
            VideoRecordingStatus = (VideoRecordingStatus)reader.ReadByte();
        }

        public override string ToString()
        {
            return string.Format("Comms_VideoRecordingStatusVB20MsgV2: ID={0}, Stream={1}, VideoRecordingStatus={2}", ID, StreamName, VideoRecordingStatus);
        }
    }
}
