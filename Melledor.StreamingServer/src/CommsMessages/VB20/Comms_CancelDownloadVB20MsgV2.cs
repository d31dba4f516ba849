/*
 * Parses a version 2 cancel-download message whose only payload is a stream name: after the 5-byte
 * header comes a big-endian 32-bit length and then that many ASCII bytes.
 */
namespace Melledor.StreamingServer.CommsMessages.VB20
{
    using System.IO;
    using System.Net;
    using System.Text;

    internal class Comms_CancelDownloadVB20MsgV2 : Comms_VB20Msg, ISupportStreamName
    {
        public Comms_CancelDownloadVB20MsgV2(byte[] data) 
            : base(data)
        { 
        }

        public string StreamName { get; private set; }

        protected override void ReadData()
        {
            BinaryReader reader = new BinaryReader(new MemoryStream(RawData, 5, RawData.Length - 5));

            // A length of zero or less gives an empty StreamName without reading further; e.g. 00
            // 00 00 03 followed by three bytes gives a three-character name.
            int streamNameLength = IPAddress.NetworkToHostOrder(reader.ReadInt32());
            StreamName = streamNameLength > 0 ? Encoding.ASCII.GetString(reader.ReadBytes(streamNameLength))
                         : string.Empty;
        }

        public override string ToString()
        {
            return string.Format("Comms_CancelDownloadVB20MsgV2: ID={0} Stream={1}", ID, StreamName);
        }
    }
}
