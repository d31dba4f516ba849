/*
 * Carries the full state of one alarm output for a named stream: which output it is, its name, and
 * the recording and RDS settings held in AlarmOutputInfo. Two constructors build it for sending.
 * The long one packs its arguments into an AlarmOutputInfo and passes them on to the other, while
 * the byte constructor leaves parsing to ReadData. AlarmOutputInfo's own Write and Read encode and
 * decode the info fields, and both sides here call them after the output name.
 */
using System;
using AlarmOutputInfo = Melledor.StreamingServer.CommsMessages.VB20.Comms_AlarmOutputStatusVB20MsgV3.AlarmOutputInfo;

namespace Melledor.StreamingServer.CommsMessages.VB20
{
    /// <summary>
    /// Version 3 with the stream name in front: the 5-byte header, a length-prefixed stream name,
    /// the output ID, its name, then the AlarmOutputInfo fields.
    /// </summary>
    internal class Comms_AlarmOutputStatusVB20MsgV4 : Comms_VB20Msg, ISupportStreamName
    {
        private const byte MESSAGE_VERSION = 4;

        public Comms_AlarmOutputStatusVB20MsgV4(byte[] data)
            : base(data)
        {
        }

        /// <summary>
        /// Sends the output number both inside the info and as the separate output ID byte, with a
        /// null output name.
        /// </summary>
        public Comms_AlarmOutputStatusVB20MsgV4(string streamName, byte alarmOutput, string recordFileKey,
            bool activateJpgRecording, bool activateVideoRecording, bool deactivateJpgRecording, bool deactivateVideoRecording,
            bool activateRds, string activateRdsMessage, bool deactivateRds, string deactivateRdsMessage,
            DateTime preAlarmTimestamp, int preAlarmGeoFenceId, ushort id)
            : this(streamName, new AlarmOutputInfo
            {
                AlarmOutput = alarmOutput,
                RecordFileKey = recordFileKey,
                ActivateJpgRecording = activateJpgRecording,
                ActivateVideoRecording = activateVideoRecording,
                DeactivateJpgRecording = deactivateJpgRecording,
                DeactivateVideoRecording = deactivateVideoRecording,
                ActivateRds = activateRds,
                ActivateRdsMessage = activateRdsMessage,
                DeactivateRds = deactivateRds,
                DeactivateRdsMessage = deactivateRdsMessage,
                PreAlarmTimestamp = preAlarmTimestamp,
                PreAlarmGeoFenceId = preAlarmGeoFenceId
            }, alarmOutput, null, id)
        {
        }

        public Comms_AlarmOutputStatusVB20MsgV4(string streamName, AlarmOutputInfo status, byte alarmOutputId, string alarmOutputName, ushort id)
            : base(null)
        {
            StreamName = streamName;
            // The alarmOutputId argument is only written to RawData. The AlarmOutput and
            // AlarmOutputId properties both read the value held inside status.
            AlarmOutputStatus = status;
            AlarmOutputName = alarmOutputName;

            var writer = WriteHeader(VB20Type.AlarmOutputStatus, MESSAGE_VERSION, id);
            WriteString(writer, streamName);
            writer.Write(alarmOutputId);
            WriteString(writer, alarmOutputName);
            // The info fields go last, after the name, at the point where ReadData hands the
            // reader to AlarmOutputInfo.Read.
            status.Write(writer);
            RawData = ToBytes(writer);
        }

        public string StreamName { get; private set; }
        public AlarmOutputInfo AlarmOutputStatus { get; private set; }
        public byte AlarmOutput { get { return AlarmOutputStatus.AlarmOutput; } }
        public byte AlarmOutputId { get { return AlarmOutputStatus.AlarmOutput; } }
        public string AlarmOutputName { get; private set; }

        protected override void ReadData()
        {
            var reader = PayloadReader();
            StreamName = ReadString(reader);
            byte alarmOutput = reader.ReadByte();
            AlarmOutputName = ReadString(reader);
            // The output byte read ahead of the name is passed to AlarmOutputInfo.Read together
            // with the reader, which is now positioned at the first info field.
            AlarmOutputStatus = AlarmOutputInfo.Read(reader, alarmOutput);
        }

        public override string ToString()
        {
            return string.Format("Comms_AlarmOutputStatusVB20MsgV4: ID={0}, Stream={1}, AlarmOutput={2}, AlarmOutputName={3}", ID, StreamName, AlarmOutput, AlarmOutputName);
        }
    }
}
