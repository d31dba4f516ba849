namespace Melledor.StreamingServer.CommsMessages.VB20
{
    /// <summary>
    /// The older form with no stream name; the status is the single byte after the header.
    /// </summary>
    internal class Comms_VideoRecordingStatusVB20MsgV1 : Comms_VB20Msg
    {
        public Comms_VideoRecordingStatusVB20MsgV1(byte[] data)
            : base(data)
        {
        }

        public VideoRecordingStatus VideoRecordingStatus { get { return (VideoRecordingStatus)RawData[5]; } }

        public override string ToString()
        {
            return string.Format("Comms_VideoRecordingStatusVB20MsgV1: ID={0}, VideoRecordingStatus={1}", ID, VideoRecordingStatus);
        }
    }
}
