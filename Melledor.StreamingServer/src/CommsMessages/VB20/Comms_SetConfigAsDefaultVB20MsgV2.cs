/*
 * Parses a set config as default message aimed at a named stream. After the 5-byte header it holds
 * a big-endian 4-byte name length and the ASCII name. It is decode only.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace Melledor.StreamingServer.CommsMessages.VB20
{
    internal class Comms_SetConfigAsDefaultVB20MsgV2 : Comms_VB20Msg, ISupportStreamName
    {
        public Comms_SetConfigAsDefaultVB20MsgV2(Byte[] data)
            : base(data)
        {
        }

        public String StreamName { get; private set; }

        protected override void ReadData()
        {
            BinaryReader br = new BinaryReader(new MemoryStream(RawData, 5, RawData.Length - 5));
            Int32 stringLen = IPAddress.NetworkToHostOrder(br.ReadInt32());
            // A zero or negative length gives an empty name rather than null.
            StreamName = stringLen > 0 ? Encoding.ASCII.GetString(br.ReadBytes(stringLen)) : String.Empty;
        }

        public override string ToString()
        {
            return String.Format("Comms_SetConfigAsDefaultVB20MsgV2: ID={0} Stream={1}",
                ID, StreamName);
        }
    }
}
