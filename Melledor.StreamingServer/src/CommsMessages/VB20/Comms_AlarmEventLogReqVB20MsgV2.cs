/*
 * Parses a player's request for the alarm event log of one named stream between a start and an end
 * time; the stream name is exposed through ISupportStreamName.
 */
using System;

namespace Melledor.StreamingServer.CommsMessages.VB20
{
    /// <summary>
    /// Layout: the 5-byte header, a length-prefixed stream name, then the start and end times as in
    /// version 1.
    /// </summary>
    internal class Comms_AlarmEventLogReqVB20MsgV2 : Comms_VB20Msg, ISupportStreamName
    {
        public Comms_AlarmEventLogReqVB20MsgV2(byte[] data)
            : base(data)
        {
        }

        public string StreamName { get; private set; }
        public DateTime StartDateTime { get; private set; }
        public DateTime EndDateTime { get; private set; }

        protected override void ReadData()
        {
            // Fields are read in wire order, so reordering these calls misreads every later field;
            // a name length of zero or less gives an empty StreamName and the start time is read
            // right after it.
            var reader = PayloadReader();
            StreamName = ReadString(reader);
            StartDateTime = ReadDateTime(reader);
            EndDateTime = ReadDateTime(reader);
        }

        public override string ToString()
        {
            return string.Format("Comms_AlarmEventLogReqVB20MsgV2: ID={0}, Stream={1}, Start={2}, End={3}", ID, StreamName, StartDateTime, EndDateTime);
        }
    }
}
