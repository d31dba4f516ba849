/*
 * Parses a version 2 data file count request: after the 5-byte header come a big-endian 32-bit
 * name length, the ASCII stream name and a data file type byte.
 */
namespace Melledor.StreamingServer.CommsMessages.VB20
{
    using System.IO;
    using System.Net;
    using System.Text;

    internal class Comms_DataFileCountReqVB20MsgV2 : Comms_VB20Msg, ISupportStreamName
    {
        public Comms_DataFileCountReqVB20MsgV2(byte[] data) 
            : base(data)
        {
        }

        public string StreamName { get; private set; }
        public DataFileType DataFileType { get; private set; }

        protected override void ReadData()
        {
            BinaryReader reader = new BinaryReader(new MemoryStream(RawData, 5, RawData.Length - 5));

            int streamNameLength = IPAddress.NetworkToHostOrder(reader.ReadInt32());
            // A non-positive length gives an empty name and consumes no bytes, so the type byte
            // then follows the length directly.
            StreamName = streamNameLength > 0 ? Encoding.ASCII.GetString(reader.ReadBytes(streamNameLength))
                                              : string.Empty;

            // The position of the type byte shifts with the name length.
            DataFileType = (DataFileType)reader.ReadByte();
        }

        public override string ToString()
        {
            return string.Format("Comms_DataFileCountReqVB20MsgV2: ID={0} Stream={1} DataFileType={2}",
                ID, StreamName, DataFileType);
        }
    }
}
