namespace Melledor.StreamingServer.CommsMessages.PTT
{
    /// <summary>
    /// Talk audio in the codec of the init message: [201], then the audio up to the end of the
    /// data. The server passes it on unchanged.
    /// </summary>
    internal class Comms_PTTDataMsg : Comms_CommsMsg
    {
        public Comms_PTTDataMsg(byte[] data)
            : base(data)
        {
        }

        public override string ToString()
        {
            return string.Format("Comms_PTTDataMsg: Length={0}", RawDataSize);
        }
    }
}
