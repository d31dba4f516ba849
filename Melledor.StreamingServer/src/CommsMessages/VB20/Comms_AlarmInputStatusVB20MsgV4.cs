/*
 * Parses a received status for one numbered alarm input of a named stream. It combines the stream
 * name of version 2 with the input ID of version 3.
 */
namespace Melledor.StreamingServer.CommsMessages.VB20
{
    /// <summary>
    /// Layout: the 5-byte header, a length-prefixed stream name, the input ID, then the status byte.
    /// </summary>
    internal class Comms_AlarmInputStatusVB20MsgV4 : Comms_VB20Msg, ISupportStreamName
    {
        public Comms_AlarmInputStatusVB20MsgV4(byte[] data)
            : base(data)
        {
        }

        public string StreamName { get; private set; }
        public byte AlarmInputId { get; private set; }
        public AlarmInputStatus AlarmInputStatus { get; private set; }

        protected override void ReadData()
        {
            var reader = PayloadReader();
            // The stream name's length prefix decides where the input ID begins, so the two
            // single-byte fields have no fixed offset in RawData.
            StreamName = ReadString(reader);
            AlarmInputId = reader.ReadByte();
            AlarmInputStatus = (AlarmInputStatus)reader.ReadByte();
        }

        public override string ToString()
        {
            return string.Format("Comms_AlarmInputStatusVB20MsgV4: ID={0}, Stream={1}, AlarmInputId={2}, AlarmInputStatus={3}", ID, StreamName, AlarmInputId, AlarmInputStatus);
        }
    }
}
