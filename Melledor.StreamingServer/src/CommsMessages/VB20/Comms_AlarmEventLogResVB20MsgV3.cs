/*
 * Builds and parses the version 3 alarm event log reply. It has the same shape as version 1, with
 * no stream name: the constructor writes the header with version 3 and the given id, then the log,
 * and ReadData reads the payload back as the log.
 */
namespace Melledor.StreamingServer.CommsMessages.VB20
{
    /// <summary>
    /// The alarm event log: the 5-byte header, then the log bytes up to the end of the data.
    /// </summary>
    internal class Comms_AlarmEventLogResVB20MsgV3 : Comms_VB20Msg
    {
        private const byte MESSAGE_VERSION = 3;

        public Comms_AlarmEventLogResVB20MsgV3(byte[] data)
            : base(data)
        {
        }

        public Comms_AlarmEventLogResVB20MsgV3(byte[] alarmEventLogList, ushort id)
            : base(null)
        {
            AlarmEventLogList = alarmEventLogList;

            var writer = WriteHeader(VB20Type.AlarmEventLog, MESSAGE_VERSION, id);
            // The log goes last with no length prefix, so its size follows from where the message
            // ends.
            writer.Write(alarmEventLogList);
            RawData = ToBytes(writer);
        }

        public byte[] AlarmEventLogList { get; private set; }

        protected override void ReadData()
        {
            var reader = PayloadReader();
            AlarmEventLogList = reader.ReadBytes((int)reader.BaseStream.Length);
        }

        public override string ToString()
        {
            return string.Format("Comms_AlarmEventLogResVB20MsgV3: ID={0}, Length={1}", ID, AlarmEventLogList.Length);
        }
    }
}
