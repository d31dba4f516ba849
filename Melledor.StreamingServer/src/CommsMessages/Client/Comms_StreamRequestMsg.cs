/*
 * Parses a stream request from the payload after the type byte. It holds one flag byte, then the
 * source as a big-endian four-byte length and ASCII bytes.
 */
using System.IO;
using System.Net;
using System.Text;

namespace Melledor.StreamingServer.CommsMessages.Client
{
    class Comms_StreamRequestMsg : Comms_CommsMsg
    {
        public Comms_StreamRequestMsg(byte[] data) : base(data) { }

        public bool RequireStartStreaming { get; private set; }
        public string Source { get; private set; }

        protected override void ReadData()
        {
            var mem = new MemoryStream(RawData, 1, RawData.Length - 1);
            var br = new BinaryReader(mem);
            // Only a byte of exactly 1 sets the flag; 0 or any other value leaves it false.
            RequireStartStreaming = br.ReadByte() == 1;
            int len = IPAddress.NetworkToHostOrder(br.ReadInt32());
            Source = Encoding.ASCII.GetString(br.ReadBytes(len));
        }

        public override string ToString()
        {
            return string.Format("Comms_StreamRequestMsg: Source={0}, RequireStartStreaming={1}", Source, RequireStartStreaming);
        }
    }
}
