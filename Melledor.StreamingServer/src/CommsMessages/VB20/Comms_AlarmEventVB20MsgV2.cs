/*
 * Carries an alarm event's text for one named stream, either built here for sending or parsed from
 * received bytes. The sending constructor writes the fields in the same order ReadData reads them
 * back, so the two must change together.
 */
using System.Text;

namespace Melledor.StreamingServer.CommsMessages.VB20
{
    /// <summary>
    /// Layout: the 5-byte header, a length-prefixed stream name, then the ASCII event text up to
    /// the end of the data.
    /// </summary>
    internal class Comms_AlarmEventVB20MsgV2 : Comms_VB20Msg, ISupportStreamName
    {
        private const byte MESSAGE_VERSION = 2;

        public Comms_AlarmEventVB20MsgV2(byte[] data)
            : base(data)
        {
        }

        public Comms_AlarmEventVB20MsgV2(string streamName, string eventString, ushort id)
            : base(null)
        {
            StreamName = streamName;
            EventString = eventString;

            // With id 0x1234 the header comes out as [50][AlarmEvent][2][0x12][0x34].
            var writer = WriteHeader(VB20Type.AlarmEvent, MESSAGE_VERSION, id);
            WriteString(writer, streamName);
            // A null event adds no bytes, and characters outside ASCII go out as '?'.
            writer.Write(Encoding.ASCII.GetBytes(eventString ?? string.Empty));
            RawData = ToBytes(writer);
        }

        public string StreamName { get; private set; }
        public string EventString { get; private set; }

        protected override void ReadData()
        {
            var reader = PayloadReader();
            StreamName = ReadString(reader);
            // The text has no length prefix, so it must stay last: it takes every byte left after
            // the stream name.
            EventString = Encoding.ASCII.GetString(reader.ReadBytes((int)(reader.BaseStream.Length - reader.BaseStream.Position)));
        }

        public override string ToString()
        {
            return string.Format("Comms_AlarmEventVB20MsgV2: ID={0}, Stream={1}, EventString={2}", ID, StreamName, EventString);
        }
    }
}
