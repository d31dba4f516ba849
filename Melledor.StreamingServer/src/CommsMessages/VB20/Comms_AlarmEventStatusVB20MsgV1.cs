namespace Melledor.StreamingServer.CommsMessages.VB20
{
    /// <summary>
    /// The older form with no stream name; the status is the single byte after the header.
    /// </summary>
    internal class Comms_AlarmEventStatusVB20MsgV1 : Comms_VB20Msg
    {
        private const byte MESSAGE_VERSION = 1;

        public Comms_AlarmEventStatusVB20MsgV1(byte[] data)
            : base(data)
        {
        }

        public Comms_AlarmEventStatusVB20MsgV1(AlarmEventStatus status, ushort id)
            : base(null)
        {
            var writer = WriteHeader(VB20Type.AlarmEventStatus, MESSAGE_VERSION, id);
            writer.Write((byte)status);
            RawData = ToBytes(writer);
        }

        public AlarmEventStatus AlarmEventStatus { get { return (AlarmEventStatus)RawData[5]; } }

        public override string ToString()
        {
            return string.Format("Comms_AlarmEventStatusVB20MsgV1: ID={0}, AlarmEventStatus={1}", ID, AlarmEventStatus);
        }
    }
}
