/*
 * Parses one part of an SI init transfer: type byte, sequence number byte, sequence count byte,
 * then a 32-bit big-endian length and that many data bytes.
 */
using System;
using System.Net;
using System.Text;
using System.IO;

namespace Melledor.StreamingServer.CommsMessages.Encoder
{
    internal class Comms_SIInitMsg : Comms_CommsMsg
    {
        public Comms_SIInitMsg(byte[] data)
            : base(data)
        {
        }

        public Int32 SeqNo { get; private set; }

        public Int32 SeqCount { get; private set; }

        public byte[] Data { get; private set; }

        protected override void ReadData()
        {
            var r = new BinaryReader(new MemoryStream(RawData, 1, RawData.Length - 1));

            // SeqNo and SeqCount come from single bytes, so both stay in 0 to 255 despite their
            // Int32 type.
            SeqNo = r.ReadByte();
            SeqCount = r.ReadByte();
            int dataLen = IPAddress.NetworkToHostOrder(r.ReadInt32());
            // The header leaves the reader at position 6. With a 10-byte buffer the stream holds 9
            // bytes, so lengths 0 to 3 pass, and a negative or larger length throws
            // InvalidDataException.
            if (dataLen < 0 || dataLen > r.BaseStream.Length - r.BaseStream.Position)
            {
                throw new InvalidDataException(string.Format("Invalid SI init data length {0}", dataLen));
            }
            Data = new byte[dataLen];
            r.Read(Data, 0, dataLen);
        }

        public override string ToString()
        {
            return string.Format("Comms_SIInitMsg: SeqNo={0}, SeqCount={1}, DataLen={2}", SeqNo, SeqCount, Data.Length);
        }
    }
}
