/*
 * Parses an XML text message: after the type byte, a 32-bit big-endian length and that many ASCII
 * bytes.
 */
using System;
using System.Net;
using System.Text;
using System.IO;

namespace Melledor.StreamingServer.CommsMessages.Encoder
{
    internal class Comms_XmlMsg : Comms_CommsMsg
    {
        public Comms_XmlMsg(byte[] data)
            : base(data)
        {
        }

        public string XmlString { get; private set; }

        protected override void ReadData()
        {
            var r = new BinaryReader(new MemoryStream(RawData, 1, RawData.Length - 1));
            int dataLen = IPAddress.NetworkToHostOrder(r.ReadInt32());
            // Clamping the length to the bytes left means a length larger than the buffer gives
            // truncated text instead of an exception. Non-ASCII bytes decode as '?'.
            XmlString = Encoding.ASCII.GetString(r.ReadBytes((int)Math.Min(dataLen, r.BaseStream.Length - r.BaseStream.Position)));
        }

        public override string ToString()
        {
            return string.Format("Comms_XmlMsg: XmlString={0}", XmlString);
        }
    }
}
