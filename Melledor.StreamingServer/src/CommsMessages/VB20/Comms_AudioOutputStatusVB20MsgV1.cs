/*
 * Wraps a version 1 audio output status message, which has no stream name: the status is the
 * single byte at offset 5, right after the 5-byte header, and is read from RawData on each
 * property access.
 */
namespace Melledor.StreamingServer.CommsMessages.VB20
{
    internal class Comms_AudioOutputStatusVB20MsgV1 : Comms_VB20Msg
    {
        public Comms_AudioOutputStatusVB20MsgV1(byte[] data) 
            : base(data)
        { 
        }

        public AudioOutputStatus AudioOutputStatus { get { return (AudioOutputStatus)RawData[5]; } }

        public override string ToString()
        {
            return string.Format("Comms_AudioOutputStatusVB20MsgV1: ID={0}, AudioOutputStatus={1}",
                ID, AudioOutputStatus);
        }
    }
}
