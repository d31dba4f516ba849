/*
 * Parses a received request for the audio-out file listing of one named stream. The payload is
 * only the stream name, and there is no sending constructor.
 */
namespace Melledor.StreamingServer.CommsMessages.VB20
{
    /// <summary>
    /// Layout: the 5-byte header, then a length-prefixed stream name.
    /// </summary>
    internal class Comms_AudioOutFileListingReqVB20MsgV2 : Comms_VB20Msg, ISupportStreamName
    {
        public Comms_AudioOutFileListingReqVB20MsgV2(byte[] data)
            : base(data)
        {
        }

        public string StreamName { get; private set; }

        protected override void ReadData()
        {
            // Any bytes after the name are ignored.
            StreamName = ReadString(PayloadReader());
        }

        public override string ToString()
        {
            return string.Format("Comms_AudioOutFileListingReqVB20MsgV2: ID={0}, Stream={1}", ID, StreamName);
        }
    }
}
