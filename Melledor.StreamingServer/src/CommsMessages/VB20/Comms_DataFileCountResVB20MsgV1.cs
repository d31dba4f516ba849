/*
 * Builds and parses a version 1 data file count response: the 5-byte header, a data file type byte
 * and a 32-bit file count, with no stream name. The sending constructor fills the properties and
 * RawData together, and ReadData reads both fields from offset 5.
 */
namespace Melledor.StreamingServer.CommsMessages.VB20
{
    using System.IO;
    using System.Net;

    internal class Comms_DataFileCountResVB20MsgV1 : Comms_VB20Msg
    {
        private const byte MESSAGE_VERSION = 1;

        public Comms_DataFileCountResVB20MsgV1(byte[] data) 
            : base(data)
        { 
        }

        public Comms_DataFileCountResVB20MsgV1(DataFileType dataFileType, int count, ushort messageId) 
            : base(null)
        {
            DataFileType = dataFileType;
            Count = count;

            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            writer.Write((byte)0x32);
            writer.Write((byte)VB20Type.DataFileCount);
            writer.Write((byte)MESSAGE_VERSION);
            writer.Write((ushort)IPAddress.HostToNetworkOrder((short)messageId));
            writer.Write((byte)dataFileType);
            // The count goes out big-endian; e.g. 300 is written as 00 00 01 2C.
            writer.Write(IPAddress.HostToNetworkOrder(count));
            RawData = stream.ToArray();
        }

        public DataFileType DataFileType { get; private set; }
        public int Count { get; private set; }

        protected override void ReadData()
        {
            BinaryReader reader = new BinaryReader(new MemoryStream(RawData, 5, RawData.Length - 5));

            DataFileType = (DataFileType)reader.ReadByte();
            // NetworkToHostOrder undoes the big-endian write, so 00 00 01 2C reads back as 300.
            Count = IPAddress.NetworkToHostOrder(reader.ReadInt32());
        }

        public override string ToString()
        {
            return string.Format("Comms_DataFileCountResVB20MsgV1: ID={0} DataFileType={1} Count={2}",
                ID, DataFileType, Count);
        }
    }
}
