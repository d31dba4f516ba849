/*
 * Builds and parses the version 2 card status message, which puts a length-prefixed ASCII stream
 * name between the 5-byte header and the card fields. The sending constructor records every
 * argument in the properties and serializes them to RawData, and ReadData parses RawData back into
 * the same properties. On the wire the field order is status, JPG, audio, log, then video, which
 * differs from the order of the constructor's property assignments.
 */
namespace Melledor.StreamingServer.CommsMessages.VB20
{
    using System.IO;
    using System.Net;
    using System.Text;

    internal class Comms_CardStatusVB20MsgV2 : Comms_VB20Msg, ISupportStreamName
    {
        private const byte MESSAGE_VERSION = 2;

        public Comms_CardStatusVB20MsgV2(byte[] data) 
            : base(data)
        { 
        }

        public Comms_CardStatusVB20MsgV2(string streamName, CardStatus status, 
            bool jpgPresent, bool audioPresent, bool logPresent, bool videoPresent, ushort messageId) 
            : base(null)
        {
            StreamName = streamName;
            CardStatus = status;
            JpgDataPresent = jpgPresent;
            AudioDataPresent = audioPresent;
            VideoDataPresent = videoPresent;
            LogDataPresent = logPresent;

            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            writer.Write((byte)50);
            writer.Write((byte)VB20Type.CardStatus);
            writer.Write((byte)MESSAGE_VERSION);
            // The 16-bit ID is written big-endian through a short cast; casting back to ushort
            // keeps the bit pattern, so IDs above 32767 survive.
            writer.Write((ushort)IPAddress.HostToNetworkOrder((short)messageId));
            if (string.IsNullOrEmpty(streamName))
            {
                writer.Write(IPAddress.HostToNetworkOrder(0));
            }
            else
            {
                writer.Write(IPAddress.HostToNetworkOrder(streamName.Length));
                writer.Write(Encoding.ASCII.GetBytes(streamName));
            }
            writer.Write((byte)status);
            // Each flag becomes one byte, 1 for true and 0 for false, matching the reader's test
            // for 1.
            writer.Write((byte)(jpgPresent ? 1 : 0));
            writer.Write((byte)(audioPresent ? 1 : 0));
            // Log must come before video here, because ReadData reads log fourth and treats the
            // fifth byte as the optional video flag.
            writer.Write((byte)(logPresent ? 1 : 0));
            writer.Write((byte)(videoPresent ? 1 : 0));
            RawData = stream.ToArray();
        }

        public string StreamName { get; private set; }
        public CardStatus CardStatus { get; private set; }
        public bool JpgDataPresent { get; private set; }
        public bool AudioDataPresent { get; private set; }
        public bool VideoDataPresent { get; private set; }
        public bool LogDataPresent { get; private set; }

        protected override void ReadData()
        {
            BinaryReader reader = new BinaryReader(new MemoryStream(RawData, 5, RawData.Length - 5));

            int streamNameLength = IPAddress.NetworkToHostOrder(reader.ReadInt32());
            StreamName = streamNameLength > 0 ? Encoding.ASCII.GetString(reader.ReadBytes(streamNameLength)) 
                : string.Empty;
            CardStatus = (CardStatus)reader.ReadByte();
            JpgDataPresent = reader.ReadByte() == 1;
            AudioDataPresent = reader.ReadByte() == 1;
            LogDataPresent = reader.ReadByte() == 1;
            // Video is optional on read, so a message ending after the log flag still parses, with
            // VideoDataPresent false.
            if (reader.BaseStream.Position < reader.BaseStream.Length)
            {
                VideoDataPresent = reader.ReadByte() == 1;
            }
        }

        public override string ToString()
        {
            return string.Format("Comms_CardStatusVB20MsgV2: ID={0}, Stream={1}, Status={2} Jpg={3} Audio={4} Log={5} Video={6}",
                ID, StreamName, CardStatus, JpgDataPresent, AudioDataPresent, LogDataPresent, VideoDataPresent);
        }
    }
}
