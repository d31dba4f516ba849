/*
 * Parses a received alarm input status for a named stream. There is no sending constructor, so
 * instances come only from bytes.
 */
namespace Melledor.StreamingServer.CommsMessages.VB20
{
    /// <summary>
    /// Layout: the 5-byte header, a length-prefixed stream name, then the status byte.
    /// </summary>
    internal class Comms_AlarmInputStatusVB20MsgV2 : Comms_VB20Msg, ISupportStreamName
    {
        public Comms_AlarmInputStatusVB20MsgV2(byte[] data)
            : base(data)
        {
        }

        public string StreamName { get; private set; }
        public AlarmInputStatus AlarmInputStatus { get; private set; }

        protected override void ReadData()
        {
            var reader = PayloadReader();
            StreamName = ReadString(reader);
            // Only the single byte after the stream name is read. Any further bytes are ignored,
            // and a missing byte makes ReadByte throw.
            AlarmInputStatus = (AlarmInputStatus)reader.ReadByte();
        }

        public override string ToString()
        {
            return string.Format("Comms_AlarmInputStatusVB20MsgV2: ID={0}, Stream={1}, AlarmInputStatus={2}", ID, StreamName, AlarmInputStatus);
        }
    }
}
