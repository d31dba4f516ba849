/*
 * Builds and reads a version 1 data file count request, which carries only a data file type byte
 * after the 5-byte header.
 */
namespace Melledor.StreamingServer.CommsMessages.VB20
{
    using System.IO;

    internal class Comms_DataFileCountReqVB20MsgV1 : Comms_VB20Msg
    {
        private const byte MESSAGE_VERSION = 1;

        public Comms_DataFileCountReqVB20MsgV1(byte[] data) 
            : base(data)
        {
        }

        public Comms_DataFileCountReqVB20MsgV1(DataFileType dataFileType) 
            : base(null)
        {
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            writer.Write((byte)0x32);
            writer.Write((byte)VB20Type.DataFileCount);
            writer.Write((byte)MESSAGE_VERSION);
            // The ID field is fixed at 65535; since every bit is set, byte order makes no
            // difference.
            writer.Write((ushort)65535);
            writer.Write((byte)dataFileType);
            RawData = stream.ToArray();
        }

        /// <summary>
        /// The type is the byte at offset 5, read from RawData on each access.
        /// </summary>
        public DataFileType DataFileType { get { return (DataFileType)RawData[5]; } }

        public override string ToString()
        {
            return string.Format("Comms_DataFileCountReqVB20MsgV1: ID={0} DataFileType={1}",
                ID, DataFileType);
        }
    }
}
