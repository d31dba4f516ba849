/*
 * Parses version 3 of an encoder's alarm output status: the output ID byte and length-prefixed
 * name come first, then AlarmOutputInfo.Read fills in the rest of the record.
 * AlarmOutputInfo.Write emits only the part after the ID and name, so anything writing this
 * message must put those two in front itself, mirroring ReadData. AlarmOutputId is taken from the
 * parsed record rather than stored on its own.
 */
using System;
using System.IO;
using System.Net;

namespace Melledor.StreamingServer.CommsMessages.VB20
{
    /// <summary>
    /// Version 3, no stream name: the output ID, its name, then what the output does when it is
    /// activated and deactivated (AlarmOutputInfo).
    /// </summary>
    internal class Comms_AlarmOutputStatusVB20MsgV3 : Comms_VB20Msg
    {
        public Comms_AlarmOutputStatusVB20MsgV3(byte[] data)
            : base(data)
        {
        }

        public AlarmOutputInfo AlarmOutputStatus { get; private set; }
        public byte AlarmOutputId { get { return AlarmOutputStatus.AlarmOutput; } }
        public string AlarmOutputName { get; private set; }

        protected override void ReadData()
        {
            var reader = PayloadReader();
            // The ID is read here and handed to AlarmOutputInfo.Read because the name sits between
            // the ID and the rest of the record.
            byte alarmOutput = reader.ReadByte();
            AlarmOutputName = ReadString(reader);
            AlarmOutputStatus = AlarmOutputInfo.Read(reader, alarmOutput);
        }

        public override string ToString()
        {
            return string.Format("Comms_AlarmOutputStatusVB20MsgV3: ID={0}, AlarmOutputId={1}, AlarmOutputName={2}", ID, AlarmOutputId, AlarmOutputName);
        }

        /// <summary>
        /// The state of one alarm output. On the wire after the output ID and name: the record file
        /// key, one byte each for the four recording flags, the RDS flag and message on activation
        /// and on deactivation, the pre-alarm time and the pre-alarm geo-fence ID (int32).
        /// </summary>
        public class AlarmOutputInfo
        {
            public byte AlarmOutput { get; set; }
            public string RecordFileKey { get; set; }
            public bool ActivateJpgRecording { get; set; }
            public bool ActivateVideoRecording { get; set; }
            public bool DeactivateJpgRecording { get; set; }
            public bool DeactivateVideoRecording { get; set; }
            public bool ActivateRds { get; set; }
            public string ActivateRdsMessage { get; set; }
            public bool DeactivateRds { get; set; }
            public string DeactivateRdsMessage { get; set; }
            public DateTime PreAlarmTimestamp { get; set; }
            public int PreAlarmGeoFenceId { get; set; }

            internal static AlarmOutputInfo Read(BinaryReader reader, byte alarmOutput)
            {
                // Object initializer assignments run in the order written, so the reads below
                // consume the stream in wire order; moving a line changes which bytes feed which
                // property.
                return new AlarmOutputInfo
                {
                    AlarmOutput = alarmOutput,
                    RecordFileKey = ReadString(reader),
                    ActivateJpgRecording = reader.ReadByte() == 1,
                    ActivateVideoRecording = reader.ReadByte() == 1,
                    DeactivateJpgRecording = reader.ReadByte() == 1,
                    DeactivateVideoRecording = reader.ReadByte() == 1,
                    ActivateRds = reader.ReadByte() == 1,
                    ActivateRdsMessage = ReadString(reader),
                    DeactivateRds = reader.ReadByte() == 1,
                    DeactivateRdsMessage = ReadString(reader),
                    PreAlarmTimestamp = ReadDateTime(reader),
                    PreAlarmGeoFenceId = IPAddress.NetworkToHostOrder(reader.ReadInt32())
                };
            }

            /// <summary>
            /// Writes the fields in the same order Read consumes them; AlarmOutput is not written,
            /// so the caller writes the output ID and name first.
            /// </summary>
            internal void Write(BinaryWriter writer)
            {
                // A null string is sent as length 0, so it comes back from Read as an empty
                // string.
                WriteString(writer, RecordFileKey);
                writer.Write((byte)(ActivateJpgRecording ? 1 : 0));
                writer.Write((byte)(ActivateVideoRecording ? 1 : 0));
                writer.Write((byte)(DeactivateJpgRecording ? 1 : 0));
                writer.Write((byte)(DeactivateVideoRecording ? 1 : 0));
                writer.Write((byte)(ActivateRds ? 1 : 0));
                WriteString(writer, ActivateRdsMessage);
                writer.Write((byte)(DeactivateRds ? 1 : 0));
                WriteString(writer, DeactivateRdsMessage);
                WriteDateTime(writer, PreAlarmTimestamp);
                writer.Write(IPAddress.HostToNetworkOrder(PreAlarmGeoFenceId));
            }
        }
    }
}
