namespace Melledor.StreamingServer.CommsMessages.VB20
{
    /// <summary>
    /// A player's bookmark request; the server passes it to the encoder unchanged.
    /// </summary>
    internal class Comms_AddBookmarkVB20MsgV1 : Comms_VB20Msg
    {
        public Comms_AddBookmarkVB20MsgV1(byte[] data)
            : base(data)
        {
        }

        public override string ToString()
        {
            return string.Format("Comms_AddBookmarkVB20MsgV1: ID={0}, Length={1}", ID, RawDataSize);
        }
    }
}
