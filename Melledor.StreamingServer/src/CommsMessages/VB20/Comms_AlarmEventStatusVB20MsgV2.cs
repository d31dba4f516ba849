/*
 * Builds and parses the version 2 alarm event status, which carries the stream name and implements
 * ISupportStreamName. The constructor writes the header, then the name, then the status byte, and
 * ReadData reads them back in the same order from the payload after the header.
 */
namespace Melledor.StreamingServer.CommsMessages.VB20
{
    /// <summary>
    /// Layout: the 5-byte header, a length-prefixed stream name, then the status byte.
    /// </summary>
    internal class Comms_AlarmEventStatusVB20MsgV2 : Comms_VB20Msg, ISupportStreamName
    {
        private const byte MESSAGE_VERSION = 2;

        public Comms_AlarmEventStatusVB20MsgV2(byte[] data)
            : base(data)
        {
        }

        public Comms_AlarmEventStatusVB20MsgV2(string streamName, AlarmEventStatus status, ushort id)
            : base(null)
        {
            StreamName = streamName;
            AlarmEventStatus = status;

            var writer = WriteHeader(VB20Type.AlarmEventStatus, MESSAGE_VERSION, id);
            WriteString(writer, streamName);
            // The enum is narrowed to one byte, and ReadData casts that byte back without checking
            // that it is a defined AlarmEventStatus value.
            writer.Write((byte)status);
            RawData = ToBytes(writer);
        }

        public string StreamName { get; private set; }
        public AlarmEventStatus AlarmEventStatus { get; private set; }

        protected override void ReadData()
        {
            var reader = PayloadReader();
            StreamName = ReadString(reader);
            AlarmEventStatus = (AlarmEventStatus)reader.ReadByte();
        }

        public override string ToString()
        {
            return string.Format("Comms_AlarmEventStatusVB20MsgV2: ID={0}, Stream={1}, AlarmEventStatus={2}", ID, StreamName, AlarmEventStatus);
        }
    }
}
