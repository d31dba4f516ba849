/*
 * Builds and parses the version 2 audio output status message, which adds a stream name before the
 * status byte. The layout is 0x32, type, version, a big-endian 16-bit ID, a big-endian 32-bit name
 * length, the ASCII name and the status byte. The sending constructor writes this into RawData,
 * and ReadData reads it back from offset 5.
 */
namespace Melledor.StreamingServer.CommsMessages.VB20
{
    using System.IO;
    using System.Net;
    using System.Text;

    internal class Comms_AudioOutputStatusVB20MsgV2 : Comms_VB20Msg, ISupportStreamName
    {
        private const byte MESSAGE_VERSION = 2;

        public Comms_AudioOutputStatusVB20MsgV2(byte[] data) 
            : base(data)
        {
        }

        public Comms_AudioOutputStatusVB20MsgV2(string streamName, AudioOutputStatus status, ushort id)
            : base(null)
        {
            StreamName = streamName;
            AudioOutputStatus = status;

            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            writer.Write((byte)0x32);
            writer.Write((byte)VB20Type.AudioOutputStatus);
            writer.Write((byte)MESSAGE_VERSION);
            // The ID is cast to short for the byte swap and then back to ushort, so it keeps all
            // 16 bits; e.g. 258 goes out as 01 02.
            writer.Write((ushort)IPAddress.HostToNetworkOrder((short)id));
            if (string.IsNullOrEmpty(streamName))
            {
                // An absent name is sent as a zero length with no name bytes, which ReadData turns
                // into an empty string.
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
        public AudioOutputStatus AudioOutputStatus { get; private set; }

        protected override void ReadData()
        {
            BinaryReader reader = new BinaryReader(new MemoryStream(RawData, 5, RawData.Length - 5));

            int streamNameLength = IPAddress.NetworkToHostOrder(reader.ReadInt32());
            StreamName = streamNameLength > 0 ? Encoding.ASCII.GetString(reader.ReadBytes(streamNameLength))
                         : string.Empty;

            // The status is the one byte after the name, so its position depends on the name
            // length read above.
            AudioOutputStatus = (AudioOutputStatus)reader.ReadByte();
        }

        public override string ToString()
        {
            return string.Format("Comms_AudioOutputStatusVB20MsgV2: ID={0}, Stream={1}, AudioOutputStatus={2}",
                ID, StreamName, AudioOutputStatus);
        }
    }
}
