namespace Melledor.StreamingServer.CommsMessages.VB20
{
    /// <summary>
    /// Asks for the audio-out file listing; the message is the 5-byte header alone.
    /// </summary>
    internal class Comms_AudioOutFileListingReqVB20MsgV1 : Comms_VB20Msg
    {
        private const byte MESSAGE_VERSION = 1;

        public Comms_AudioOutFileListingReqVB20MsgV1(byte[] data)
            : base(data)
        {
        }

        /// <summary>
        /// The message ID is 0xFFFF, as in the data file listing request sent to the encoder.
        /// </summary>
        public Comms_AudioOutFileListingReqVB20MsgV1()
            : base(null)
        {
            RawData = ToBytes(WriteHeader(VB20Type.AudioOutFileListing, MESSAGE_VERSION, 0xFFFF));
        }

        public override string ToString()
        {
            return string.Format("Comms_AudioOutFileListingReqVB20MsgV1: ID={0}", ID);
        }
    }
}
