namespace Melledor.StreamingServer.CommsMessages.PassThrough
{
    /// <summary>
    /// The encoder's input cycling options; the server keeps the latest and passes it on unchanged.
    /// </summary>
    internal class Comms_CycleInputOptionsPtMsgV1 : Comms_PassthroughMsg
    {
        public Comms_CycleInputOptionsPtMsgV1(System.Byte[] data)
            : base(data)
        {
        }

        public override string ToString()
        {
            return string.Format("Comms_CycleInputOptionsPtMsgV1: Length={0}", RawDataSize);
        }
    }
}
