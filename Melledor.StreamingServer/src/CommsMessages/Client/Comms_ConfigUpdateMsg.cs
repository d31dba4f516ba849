/*
 * Carries one XML string. The string constructor writes the type byte, a big-endian length and the
 * ASCII bytes into RawData. ReadData reads the length and the text back after the type byte.
 */
using System.Text;
using System.IO;
using System.Net;

namespace Melledor.StreamingServer.CommsMessages.Client
{
    class Comms_ConfigUpdateMsg : Comms_CommsMsg
    {
        public Comms_ConfigUpdateMsg(byte[] data) : base(data) { }
        public Comms_ConfigUpdateMsg(string xml) : base(null)
        {
            Xml = xml;
            MemoryStream mem = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(mem);
            bw.Write((byte)ClientMsgType.CONFIG_UPDATE_MSG);
            // Null and empty both go out as length zero, so ReadData then yields an empty string,
            // not null.
            if (string.IsNullOrEmpty(xml)) {
                bw.Write(IPAddress.HostToNetworkOrder(0));
            } else {
                bw.Write(IPAddress.HostToNetworkOrder(xml.Length));
                bw.Write(Encoding.ASCII.GetBytes(xml));
            }
            RawData = mem.ToArray();
        }

        public string Xml { get; private set; }

        protected override void ReadData()
        {
            var mem = new MemoryStream(RawData, 1, RawData.Length - 1);
            var br = new BinaryReader(mem);
            Xml = Encoding.ASCII.GetString(br.ReadBytes(IPAddress.NetworkToHostOrder(br.ReadInt32())));
        }

        public override string ToString()
        {
            return string.Format("Comms_ConfigUpdateMsg: Xml={0}", Xml);
        }
    }

}
