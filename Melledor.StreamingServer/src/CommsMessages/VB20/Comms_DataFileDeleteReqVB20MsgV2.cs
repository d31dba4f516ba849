/*
 * Parses a version 2 data file delete request: after the 5-byte header come a big-endian 32-bit
 * stream name length, the ASCII stream name, a data file type byte and the file name, which fills
 * the rest of the message.
 */
namespace Melledor.StreamingServer.CommsMessages.VB20
{
    using System.IO;
    using System.Net;
    using System.Text;

    internal class Comms_DataFileDeleteReqVB20MsgV2 : Comms_VB20Msg, ISupportStreamName
    {
        public Comms_DataFileDeleteReqVB20MsgV2(byte[] data) 
            : base(data)
        {
        }

        public string StreamName { get; private set; }
        public DataFileType DataFileType { get; private set; }
        public string DataFileName { get; private set; }

        protected override void ReadData()
        {
            BinaryReader reader = new BinaryReader(new MemoryStream(RawData, 5, RawData.Length - 5));

            int streamNameLength = IPAddress.NetworkToHostOrder(reader.ReadInt32());
            // A length of zero or less yields an empty StreamName and reads nothing, so the type
            // byte follows at once.
            StreamName = streamNameLength > 0 ? Encoding.ASCII.GetString(reader.ReadBytes(streamNameLength))
                         : string.Empty;

            DataFileType = (DataFileType)reader.ReadByte();
            // The file name has no prefix, so it takes every byte left after the type.
            DataFileName = Encoding.ASCII.GetString(reader.ReadBytes((int)(reader.BaseStream.Length - reader.BaseStream.Position)));
        }

        public override string ToString()
        {
            return string.Format("Comms_DataFileDeleteReqVB20MsgV2: ID={0} Stream={1} DataFileType={2}  DataFileName={3}",
                ID, StreamName, DataFileType, DataFileName);
        }
    }
}
