/*
 * Builds and parses a version 4 audio-out file listing response: a 5-byte header, a
 * length-prefixed ASCII stream name, then an opaque listing payload. The second constructor
 * serializes straight into RawData while also setting the properties, and ReadData recovers the
 * same properties from RawData by skipping the header.
 */
namespace Melledor.StreamingServer.CommsMessages.VB20
{
    using System.IO;
    using System.Net;
    using System.Text;

    internal class Comms_AudioOutFileListingResVB20MsgV4 : Comms_VB20Msg, ISupportStreamName
    {
        private const byte MESSAGE_VERSION = 4;

        public Comms_AudioOutFileListingResVB20MsgV4(byte[] data) 
            : base(data)
        {
        }

        public Comms_AudioOutFileListingResVB20MsgV4(string streamName, byte[] listingBytes, ushort messageId) 
            : base(null)
        {
            StreamName = streamName;
            ListingBytes = listingBytes;

            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            writer.Write((byte)0x32);
            writer.Write((byte)VB20Type.AudioOutFileListing);
            writer.Write((byte)MESSAGE_VERSION);
            writer.Write(messageId);
            if (string.IsNullOrEmpty(streamName))
            {
                writer.Write(IPAddress.HostToNetworkOrder(0));
            }
            else
            {
                // The length is big-endian and equals the ASCII byte count, since ASCII encoding
                // yields one byte per char; e.g. "cam1" gives 00 00 00 04 and then four name
                // bytes.
                writer.Write(IPAddress.HostToNetworkOrder(streamName.Length));
                writer.Write(Encoding.ASCII.GetBytes(streamName));
            }
            // The listing has no length field and runs to the end of the message, which is why
            // ReadData takes every remaining byte.
            writer.Write(listingBytes);
            RawData = stream.ToArray();
        }

        public string StreamName { get; private set; }
        public byte[] ListingBytes { get; private set; }

        protected override void ReadData()
        {
            BinaryReader reader = new BinaryReader(new MemoryStream(RawData, 5, RawData.Length - 5));

            int streamNameLength = IPAddress.NetworkToHostOrder(reader.ReadInt32());
            // A zero or negative length leaves StreamName empty and reads no bytes.
            StreamName = streamNameLength > 0 ? Encoding.ASCII.GetString(reader.ReadBytes(streamNameLength))
                         : string.Empty;

            ListingBytes = reader.ReadBytes((int)(reader.BaseStream.Length - reader.BaseStream.Position));
        }

        public override string ToString()
        {
            return string.Format("Comms_AudioOutFileListingResVB20MsgV4: ID={0} Stream={1}", ID, StreamName);
        }
    }
}
