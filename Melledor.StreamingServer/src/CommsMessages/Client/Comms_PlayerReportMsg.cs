/*
 * Parses two 32-bit timestamps from the payload after the type byte. Each is read as a big-endian
 * int and cast to uint. In the default unchecked context, values with the top bit set therefore
 * appear as large unsigned numbers.
 */
using System.IO;
using System.Net;

namespace Melledor.StreamingServer.CommsMessages.Client
{
    class Comms_PlayerReportMsg : Comms_CommsMsg
    {
        public Comms_PlayerReportMsg(byte[] data) : base(data) { }

        public uint LastRecvTimestamp { get; private set; }
        public uint LastPlayedTimestamp { get; private set; }

        protected override void ReadData()
        {
            var mem = new MemoryStream(RawData, 1, RawData.Length - 1);
            var br = new BinaryReader(mem);
            LastRecvTimestamp = (uint)IPAddress.NetworkToHostOrder(br.ReadInt32());
            LastPlayedTimestamp = (uint)IPAddress.NetworkToHostOrder(br.ReadInt32());
        }

        public override string ToString()
        {
            return string.Format("Comms_PlayerReportMsg: LastRecvTimestamp={0}, LastPlayedTimestamp={1}", LastRecvTimestamp, LastPlayedTimestamp);
        }
    }
}
