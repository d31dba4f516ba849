/*
 * Wraps a version 1 audio recording status message with no stream name: the status is the single
 * byte at offset 5, right after the 5-byte header, and is read from RawData on each access.
 */
namespace Melledor.StreamingServer.CommsMessages.VB20
{
    internal class Comms_AudioRecordingStatusVB20MsgV1 : Comms_VB20Msg
    {
        public Comms_AudioRecordingStatusVB20MsgV1(byte[] data) 
            : base(data)
        { 
        }

        public AudioRecordingStatus AudioRecordingStatus { get { return (AudioRecordingStatus)RawData[5]; } }

        public override string ToString()
        {
            return string.Format("Comms_AudioRecordingStatusVB20MsgV1: ID={0}, AudioRecordingStatus={1}",
                ID, AudioRecordingStatus);
        }
    }
}
