/*
 * Builds and parses a request for the alarm event log over a time range. The constructor writes
 * the VB20 header with the AlarmEventLog type, version 1 and the given id, then both times through
 * WriteDateTime. ReadData reads them back in the same order from the payload after the header.
 */
using System;

namespace Melledor.StreamingServer.CommsMessages.VB20
{
    /// <summary>
    /// Asks for the alarm event log between two times: the 5-byte header, then the start and the
    /// end, each as [int16 year][month][day][hour][minute][second].
    /// </summary>
    internal class Comms_AlarmEventLogReqVB20MsgV1 : Comms_VB20Msg
    {
        private const byte MESSAGE_VERSION = 1;

        public Comms_AlarmEventLogReqVB20MsgV1(byte[] data)
            : base(data)
        {
        }

        public Comms_AlarmEventLogReqVB20MsgV1(DateTime startDateTime, DateTime endDateTime, ushort id)
            : base(null)
        {
            StartDateTime = startDateTime;
            EndDateTime = endDateTime;

            var writer = WriteHeader(VB20Type.AlarmEventLog, MESSAGE_VERSION, id);
            WriteDateTime(writer, startDateTime);
            WriteDateTime(writer, endDateTime);
            RawData = ToBytes(writer);
        }

        public DateTime StartDateTime { get; private set; }
        public DateTime EndDateTime { get; private set; }

        protected override void ReadData()
        {
            // The start must be read before the end, the order in which the constructor writes
            // them.
            var reader = PayloadReader();
            StartDateTime = ReadDateTime(reader);
            EndDateTime = ReadDateTime(reader);
        }

        public override string ToString()
        {
            return string.Format("Comms_AlarmEventLogReqVB20MsgV1: ID={0}, Start={1}, End={2}", ID, StartDateTime, EndDateTime);
        }
    }
}
