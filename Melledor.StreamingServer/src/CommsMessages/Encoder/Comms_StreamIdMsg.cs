/*
 * Parses a stream id message made of one or two length-prefixed ASCII strings. First come a 32-bit
 * big-endian length and the stream id, then optionally another length and the Misc text.
 */
using System;
using System.Net;
using System.Text;
using System.IO;

namespace Melledor.StreamingServer.CommsMessages.Encoder
{
    internal class Comms_StreamIdMsg : Comms_CommsMsg
    {
        public Comms_StreamIdMsg(byte[] data)
            : base(data)
        {
        }

        public string StreamId { get; private set; }

        public string Misc { get; private set; } = "";

        protected override void ReadData()
        {
            var r = new BinaryReader(new MemoryStream(RawData, 1, RawData.Length - 1));

            var idLen = IPAddress.NetworkToHostOrder(r.ReadInt32());
            // The length is clamped to the bytes left, so an overlong length yields a shorter id
            // instead of reading past the end.
            StreamId = Encoding.ASCII.GetString(r.ReadBytes((int)Math.Min(idLen, r.BaseStream.Length - r.BaseStream.Position)));
            // Misc is read only when at least two bytes remain. For type, 00 00 00 03, 'A', 'B',
            // 'C', the reader ends at position 7 of 7, so Misc stays empty.
            if (r.BaseStream.Position < r.BaseStream.Length - 1) // must be reading a new encoder
            {
                idLen = IPAddress.NetworkToHostOrder(r.ReadInt32());
                Misc = Encoding.ASCII.GetString(r.ReadBytes((int)Math.Min(idLen, r.BaseStream.Length - r.BaseStream.Position)));
            }
        }

        public override string ToString()
        {
            return string.Format("Comms_StreamIdMsg: StreamId={0} Misc={1}", StreamId, Misc);
        }
    }
}
