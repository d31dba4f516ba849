/*
 * Builds and parses the version 2 data file count response, which inserts a length-prefixed ASCII
 * stream name before the type byte and count used in version 1. The sending constructor writes the
 * properties into RawData in wire order, and ReadData reads them back in the same order from
 * offset 5, so the two must change together.
 */
namespace Melledor.StreamingServer.CommsMessages.VB20
{
    using System.IO;
    using System.Net;
    using System.Text;

    internal class Comms_DataFileCountResVB20MsgV2 : Comms_VB20Msg, ISupportStreamName
    {
        private const byte MESSAGE_VERSION = 2;

        public Comms_DataFileCountResVB20MsgV2(byte[] data) 
            : base(data)
        {
        }

        public Comms_DataFileCountResVB20MsgV2(string streamName, DataFileType dataFileType, int count, ushort messageId) 
            : base(null)
        {
            StreamName = streamName;
            DataFileType = dataFileType;
            Count = count;

            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            writer.Write((byte)50);
            writer.Write((byte)VB20Type.DataFileCount);
            writer.Write((byte)MESSAGE_VERSION);
            writer.Write((ushort)IPAddress.HostToNetworkOrder((short)messageId));
            // Null and empty names both produce a zero length with no name bytes, and both parse
            // back as an empty string.
            if (string.IsNullOrEmpty(streamName))
            {
                writer.Write(IPAddress.HostToNetworkOrder(0));
            }
            else
            {
                writer.Write(IPAddress.HostToNetworkOrder(streamName.Length));
                writer.Write(Encoding.ASCII.GetBytes(streamName));
            }
            writer.Write((byte)dataFileType);
            // The count is the last field and is big-endian; e.g. 5 is written as 00 00 00 05.
            writer.Write(IPAddress.HostToNetworkOrder(count));
            RawData = stream.ToArray();
        }

        public string StreamName { get; private set; }
        public DataFileType DataFileType { get; private set; }
        public int Count { get; private set; }

        protected override void ReadData()
        {
            // Offset 5 skips the lead byte, type, version and ID.
            BinaryReader reader = new BinaryReader(new MemoryStream(RawData, 5, RawData.Length - 5));

            int streamNameLength = IPAddress.NetworkToHostOrder(reader.ReadInt32());
            StreamName = streamNameLength > 0 ? Encoding.ASCII.GetString(reader.ReadBytes(streamNameLength))
                         : string.Empty;

            DataFileType = (DataFileType)reader.ReadByte();
            Count = IPAddress.NetworkToHostOrder(reader.ReadInt32());
        }

        public override string ToString()
        {
            return string.Format("Comms_DataFileCountResVB20MsgV2: ID={0} Stream={1} DataFileType={2} Count={3}",
                ID, StreamName, DataFileType, Count);
        }
    }
}
