/*
 * Builds or parses a media packet message: type byte, stream id byte, 32-bit timestamp, 32-bit
 * payload length, then the payload, with both integers big-endian. The building constructor sets
 * the properties and writes the buffer. ReadData fills the same properties from a received buffer
 * and rejects a length that does not fit the bytes that remain.
 */
using System;
using System.Net;
using System.Text;
using System.IO;

namespace Melledor.StreamingServer.CommsMessages.Encoder
{
    internal class Comms_PacketDataMsg : Comms_CommsMsg
    {
        public Comms_PacketDataMsg(byte[] data)
            : base(data)
        {
        }

        public Comms_PacketDataMsg(byte streamId, uint timestamp, byte[] data)
            : base(null)
        {
            StreamId = streamId;
            Data = data;
            TimeStamp = timestamp;

            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);

            // For stream 2 with a 3-byte payload, the buffer is 1 + 1 + 4 + 4 + 3 = 13 bytes.
            w.Write((byte)EncoderMsgType.PACKET_DATA_MSG);
            w.Write(streamId);
            // The unsigned timestamp is cast to int only to reuse the int byte swap; the bits are
            // kept, and ReadData casts back to uint.
            w.Write(IPAddress.HostToNetworkOrder((int)timestamp));

            // A null or empty payload is sent as a zero length with no bytes after it.
            if (data != null && !data.Length.Equals(0))
            {
                w.Write(IPAddress.HostToNetworkOrder(data.Length));
                w.Write(data);
            }
            else
            {
                w.Write(IPAddress.HostToNetworkOrder(0));
            }

            RawData = ms.ToArray();
        }

        public byte StreamId { get; private set; }

        public byte[] Data { get; private set; }

        public UInt32 TimeStamp { get; private set; }

        protected override void ReadData()
        {
            BinaryReader r = new BinaryReader(new MemoryStream(RawData, 1, RawData.Length - 1));

            StreamId = r.ReadByte();
            TimeStamp = (UInt32)IPAddress.NetworkToHostOrder(r.ReadInt32());

            int dataLen = IPAddress.NetworkToHostOrder(r.ReadInt32());
            // After the 9 header bytes, the reader sits at position 9 of a stream that starts at
            // buffer byte 1. With a 13-byte buffer 3 bytes remain, so a length of 3 is accepted
            // while 4 or any negative value throws InvalidDataException.
            if (dataLen < 0 || dataLen > r.BaseStream.Length - r.BaseStream.Position)
            {
                throw new InvalidDataException(string.Format("Invalid packet data length {0}", dataLen));
            }
            Data = new byte[dataLen];
            r.Read(Data, 0, dataLen);
        }

        public override string ToString()
        {
            // Len is padded to width 5. Payload byte 4 is shown in hex as Type only when the
            // payload has more than 4 bytes.
            return string.Format("Comms_PacketDataMsg: Id={0}, Ts={1}, Len={2,5}{3}",
                StreamId,
                TimeStamp,
                Data.Length,
                Data.Length > 4 ? string.Format(", Type=0x{0:X}", Data[4]) : string.Empty
                );
        }
    }
}
