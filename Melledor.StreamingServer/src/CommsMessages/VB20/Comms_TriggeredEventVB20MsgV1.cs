using System;
using System.Net;

namespace Melledor.StreamingServer.CommsMessages.VB20
{
    /// <summary>
    /// A live event. Layout after the 5-byte header: the event time as [int16 year][month][day]
    /// [hour][minute][second], the event type (int32), the length-prefixed source, info and info
    /// data, the offset to UTC in minutes and the daylight saving offset (int32 each), then the
    /// length-prefixed stream name. EncoderId is the server's stream GUID and is not sent.
    /// </summary>
    internal class Comms_TriggeredEventVB20MsgV1 : Comms_VB20Msg, ISupportStreamName
    {
        private const byte MESSAGE_VERSION = 1;

        public Comms_TriggeredEventVB20MsgV1(byte[] data)
            : base(data)
        {
        }

        public Comms_TriggeredEventVB20MsgV1(DateTime eventTime, TriggeredEventTypes eventType, string sourceListing,
            string info, string infoData, string streamName, int dayLightSavingOffset)
            : base(null)
        {
            EventTime = eventTime;
            EventType = eventType;
            SourceListing = sourceListing;
            Info = info;
            InfoData = infoData;
            StreamName = streamName;
            DayLightSavingOffset = dayLightSavingOffset;
            WriteDataToInternal();
        }

        public DateTime EventTime { get; private set; }
        public TriggeredEventTypes EventType { get; private set; }
        public string SourceListing { get; private set; }
        public string Info { get; private set; }
        public string InfoData { get; private set; }
        public TimeSpan LocalOffsetToUTC { get; private set; }
        public int DayLightSavingOffset { get; private set; }
        public string StreamName { get; private set; }
        public string EncoderId { get; set; }

        /// <summary>
        /// Changes the time fields; WriteDataToInternal puts them into RawData.
        /// </summary>
        public void UpdateTime(DateTime eventTime, TimeSpan localOffsetToUTC, int dayLightSavingOffset)
        {
            EventTime = eventTime;
            LocalOffsetToUTC = localOffsetToUTC;
            DayLightSavingOffset = dayLightSavingOffset;
        }

        /// <summary>
        /// Rebuilds RawData from the properties.
        /// </summary>
        public void WriteDataToInternal()
        {
            var writer = WriteHeader(VB20Type.TriggeredEvent, MESSAGE_VERSION, 0);
            WriteDateTime(writer, EventTime);
            writer.Write(IPAddress.HostToNetworkOrder((int)EventType));
            WriteString(writer, SourceListing);
            WriteString(writer, Info);
            WriteString(writer, InfoData);
            writer.Write(IPAddress.HostToNetworkOrder((int)LocalOffsetToUTC.TotalMinutes));
            writer.Write(IPAddress.HostToNetworkOrder(DayLightSavingOffset));
            WriteString(writer, StreamName);
            RawData = ToBytes(writer);
        }

        protected override void ReadData()
        {
            var reader = PayloadReader();
            EventTime = ReadDateTime(reader);
            EventType = (TriggeredEventTypes)IPAddress.NetworkToHostOrder(reader.ReadInt32());
            SourceListing = ReadString(reader);
            Info = ReadString(reader);
            InfoData = ReadString(reader);
            LocalOffsetToUTC = TimeSpan.FromMinutes(IPAddress.NetworkToHostOrder(reader.ReadInt32()));
            DayLightSavingOffset = IPAddress.NetworkToHostOrder(reader.ReadInt32());
            StreamName = ReadString(reader);
        }

        public override string ToString()
        {
            return string.Format("Comms_TriggeredEventVB20MsgV1: Stream={0}, Time={1}, Type={2}, Source={3}, Info={4}, InfoData={5}",
                StreamName, EventTime, EventType, SourceListing, Info, InfoData);
        }
    }
}
