namespace Melledor.StreamingServer.CommsMessages.PassThrough
{
    /// <summary>
    /// Asks the encoder for its capabilities; the message is the 3-byte header alone.
    /// </summary>
    internal class Comms_CapabilitiesReqPtMsgV1 : Comms_PassthroughMsg
    {
        public Comms_CapabilitiesReqPtMsgV1(System.Byte[] data)
            : base(data)
        {
        }

        public override string ToString()
        {
            return "Comms_CapabilitiesReqPtMsgV1";
        }
    }
}
