/*
 * Packs a list of byte arrays as a one-byte count followed by each array's big-endian four-byte
 * length and raw bytes. ReadData rebuilds InitData in the same order after the type byte.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace Melledor.StreamingServer.CommsMessages.Client
{
    class Comms_SIInitMsg : Comms_CommsMsg
    {
        public Comms_SIInitMsg(byte[] data) : base(data) { }
        public Comms_SIInitMsg(byte[][] initData) : base(null)
        {
            InitData = initData;

            MemoryStream mem = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(mem);
            bw.Write((byte)ClientMsgType.SI_INIT_MSG);
            // The count is a single byte, so the layout holds up to 255 arrays. Every element must
            // be non-null because its Length is read.
            bw.Write((byte)InitData.Length);
            foreach (var data in InitData) {
                bw.Write(IPAddress.HostToNetworkOrder(data.Length));
                bw.Write(data);
            }
            RawData = mem.ToArray();
        }

        public byte[][] InitData { get; private set; }

        protected override void ReadData()
        {
            var mem = new MemoryStream(RawData, 1, RawData.Length - 1);
            var br = new BinaryReader(mem);

            byte count = br.ReadByte();
            var arrs = new List<byte[]>();
            for (byte i = 0; i < count; i++) {
                int len = IPAddress.NetworkToHostOrder(br.ReadInt32());
                byte[] data = br.ReadBytes(len);
                arrs.Add(data);
            }

            InitData = arrs.ToArray();
        }

        /// <summary>
        /// Lists the count, then each array's size. For example, arrays of 12 and 4 bytes give
        /// "Comms_SIInitMsg: Count=2, 12 bytes, 4 bytes". InitData must already be set.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("Comms_SIInitMsg: Count=");
            sb.Append (InitData.Length);
            foreach (var data in InitData) {
                sb.AppendFormat(", {0} bytes", data.Length);
            }
            return sb.ToString();
        }
    }
}
