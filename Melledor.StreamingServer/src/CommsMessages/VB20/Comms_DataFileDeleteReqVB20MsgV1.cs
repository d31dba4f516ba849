/*
 * Builds and parses a version 1 data file delete request: the 5-byte header, a data file type
 * byte, then the ASCII file name. The sending constructor sets the properties and serializes them
 * into RawData, and ReadData takes them back from offset 5.
 */
namespace Melledor.StreamingServer.CommsMessages.VB20
{
    using System.IO;
    using System.Net;
    using System.Text;

    internal class Comms_DataFileDeleteReqVB20MsgV1 : Comms_VB20Msg
    {
        private const byte MESSAGE_VERSION = 1;

        public Comms_DataFileDeleteReqVB20MsgV1(byte[] data) 
            : base(data)
        {
        }

        public Comms_DataFileDeleteReqVB20MsgV1(DataFileType dataFileType, string dataFilename, ushort messageId) 
            : base(null)
        {
            DataFileType = dataFileType;
            DataFileName = dataFilename;

            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            writer.Write((byte)0x32);
            writer.Write((byte)VB20Type.DataFileDelete);
            writer.Write((byte)MESSAGE_VERSION);
            // The ID is written big-endian through a short cast.
            writer.Write((ushort)IPAddress.HostToNetworkOrder((short)messageId));
            writer.Write((byte)dataFileType);
            // The name has no length prefix or terminator, so it must be the last field; the
            // reader treats all remaining bytes as the name.
            writer.Write(Encoding.ASCII.GetBytes(dataFilename));
            RawData = stream.ToArray();
        }

        public DataFileType DataFileType { get; private set; }
        public string DataFileName { get; private set; }

        protected override void ReadData()
        {
            BinaryReader reader = new BinaryReader(new MemoryStream(RawData, 5, RawData.Length - 5));

            DataFileType = (DataFileType)reader.ReadByte();
            // An empty remainder gives an empty file name.
            DataFileName = Encoding.ASCII.GetString(reader.ReadBytes((int)(reader.BaseStream.Length - reader.BaseStream.Position)));
        }

        public override string ToString()
        {
            return string.Format("Comms_DataFileDeleteReqVB20MsgV1: ID={0} DataFileType={1}  DataFileName={2}",
                ID, DataFileType, DataFileName);
        }
    }
}
