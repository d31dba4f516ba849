/*
 * Builds and parses the version 2 alarm event log reply, which adds the stream name and implements
 * ISupportStreamName so callers can learn its stream. The constructor writes the header, the name
 * and the log in that order, and ReadData reads them back the same way.
 */
namespace Melledor.StreamingServer.CommsMessages.VB20
{
    /// <summary>
    /// Layout: the 5-byte header, a length-prefixed stream name, then the log bytes up to the end
    /// of the data.
    /// </summary>
    internal class Comms_AlarmEventLogResVB20MsgV2 : Comms_VB20Msg, ISupportStreamName
    {
        private const byte MESSAGE_VERSION = 2;

        public Comms_AlarmEventLogResVB20MsgV2(byte[] data)
            : base(data)
        {
        }

        public Comms_AlarmEventLogResVB20MsgV2(string streamName, byte[] alarmEventLogList, ushort id)
            : base(null)
        {
            StreamName = streamName;
            AlarmEventLogList = alarmEventLogList;

            var writer = WriteHeader(VB20Type.AlarmEventLog, MESSAGE_VERSION, id);
            WriteString(writer, streamName);
            writer.Write(alarmEventLogList);
            RawData = ToBytes(writer);
        }

        public string StreamName { get; private set; }
        public byte[] AlarmEventLogList { get; private set; }

        protected override void ReadData()
        {
            var reader = PayloadReader();
            StreamName = ReadString(reader);
            // The log is whatever remains in the reader's stream after the name; for example, a
            // 20-byte payload whose name took 9 bytes (a 4-byte length plus 5 ASCII bytes) leaves
            // 11 log bytes.
            AlarmEventLogList = reader.ReadBytes((int)(reader.BaseStream.Length - reader.BaseStream.Position));
        }

        public override string ToString()
        {
            return string.Format("Comms_AlarmEventLogResVB20MsgV2: ID={0}, Stream={1}, Length={2}", ID, StreamName, AlarmEventLogList.Length);
        }
    }
}
