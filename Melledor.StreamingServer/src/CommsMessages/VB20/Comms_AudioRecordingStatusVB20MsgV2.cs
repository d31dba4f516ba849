/*
 * Builds and parses the version 2 audio recording status message: the 5-byte header, a
 * length-prefixed ASCII stream name, then one status byte. The sending constructor keeps the
 * arguments in the properties and writes the same values into RawData, and ReadData rebuilds the
 * properties from RawData.
 */
namespace Melledor.StreamingServer.CommsMessages.VB20
{
    using System.IO;
    using System.Net;
    using System.Text;

    internal class Comms_AudioRecordingStatusVB20MsgV2 : Comms_VB20Msg, ISupportStreamName
    {
        private const byte MESSAGE_VERSION = 2;

        public Comms_AudioRecordingStatusVB20MsgV2(byte[] data) 
            : base(data)
        {
        }

        public Comms_AudioRecordingStatusVB20MsgV2(string streamName, AudioRecordingStatus status, ushort id) 
            : base(null)
        {
            StreamName = streamName;
            AudioRecordingStatus = status;

            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            // 50 is the same lead byte that other messages here write as 0x32.
            writer.Write((byte)50);
            writer.Write((byte)VB20Type.AudioRecordingStatus);
            writer.Write((byte)MESSAGE_VERSION);
            writer.Write((ushort)IPAddress.HostToNetworkOrder((short)id));
            if (string.IsNullOrEmpty(streamName))
            {
                // Four zero bytes stand for a missing name, so null and empty names produce the
                // same bytes.
                writer.Write(IPAddress.HostToNetworkOrder(0));
            }
            else
            {
                writer.Write(IPAddress.HostToNetworkOrder(streamName.Length));
                writer.Write(Encoding.ASCII.GetBytes(streamName));
            }
            writer.Write((byte)status);
            RawData = stream.ToArray();
        }

        public string StreamName { get; private set; }
        public AudioRecordingStatus AudioRecordingStatus { get; private set; }

        protected override void ReadData()
        {
            BinaryReader reader = new BinaryReader(new MemoryStream(RawData, 5, RawData.Length - 5));

            // Reading starts at offset 5, after the lead byte, type, version and two-byte ID; the
            // name length comes back as a big-endian Int32.
            int streamNameLength = IPAddress.NetworkToHostOrder(reader.ReadInt32());
            StreamName = streamNameLength > 0 ? Encoding.ASCII.GetString(reader.ReadBytes(streamNameLength))
                         : string.Empty;

            // The status byte follows the name directly.
            AudioRecordingStatus = (AudioRecordingStatus)reader.ReadByte();
        }

        public override string ToString()
        {
            return string.Format("Comms_AudioRecordingStatusVB20MsgV2: ID={0}, Stream={1}, AudioRecordingStatus={2}",
                ID, StreamName, AudioRecordingStatus);
        }
    }
}
