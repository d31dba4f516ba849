/*
 * Parses a received status for one numbered alarm input. There is no stream name, so the payload
 * is just two fixed bytes.
 */
namespace Melledor.StreamingServer.CommsMessages.VB20
{
    /// <summary>
    /// Version 3 adds the one-byte input ID before the status; no stream name.
    /// </summary>
    internal class Comms_AlarmInputStatusVB20MsgV3 : Comms_VB20Msg
    {
        public Comms_AlarmInputStatusVB20MsgV3(byte[] data)
            : base(data)
        {
        }

        public byte AlarmInputId { get; private set; }
        public AlarmInputStatus AlarmInputStatus { get; private set; }

        protected override void ReadData()
        {
            var reader = PayloadReader();
            // The input ID sits at RawData[5] and the status at RawData[6]. A payload shorter than
            // two bytes makes ReadByte throw EndOfStreamException.
            AlarmInputId = reader.ReadByte();
            AlarmInputStatus = (AlarmInputStatus)reader.ReadByte();
        }

        public override string ToString()
        {
            return string.Format("Comms_AlarmInputStatusVB20MsgV3: ID={0}, AlarmInputId={1}, AlarmInputStatus={2}", ID, AlarmInputId, AlarmInputStatus);
        }
    }
}
