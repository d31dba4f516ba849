/*
 * Parses one string from the payload after the type byte: a big-endian four-byte length, then that
 * many ASCII bytes. If fewer bytes remain, ReadBytes returns a shorter array, so Info comes out
 * truncated.
 */
using System.Text;
using System.IO;
using System.Net;

namespace Melledor.StreamingServer.CommsMessages.Client
{
    class Comms_PlayerInfoMsg : Comms_CommsMsg
    {
        public Comms_PlayerInfoMsg(byte[] data) : base(data) { }

        public string Info { get; private set; }

        protected override void ReadData()
        {
            var mem = new MemoryStream(RawData, 1, RawData.Length - 1);
            var br = new BinaryReader(mem);
            int len = IPAddress.NetworkToHostOrder(br.ReadInt32());
            Info = Encoding.ASCII.GetString(br.ReadBytes(len));
        }

        public override string ToString()
        {
            return string.Format("Comms_PlayerInfoMsg: Info={0}", Info);
        }
    }
}
