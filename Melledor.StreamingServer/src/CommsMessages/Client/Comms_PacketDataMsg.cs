/*
 * Builds and parses the packet data message sent to players: [type byte][stream id][int32
 * big-endian timestamp][int32 big-endian length][payload], so a 10-byte payload gives 20 bytes of
 * RawData.
 */
using System;
using System.IO;
using System.Net;

namespace Melledor.StreamingServer.CommsMessages.Client
{
    class Comms_PacketDataMsg : Comms_CommsMsg
    {
        public Comms_PacketDataMsg(byte[] data) : base(data) { }

        public Comms_PacketDataMsg(byte streamId, uint timestamp, byte[] data)
			: base(null)
        {
            StreamId = streamId;
            // data must not be null, since its Length is written as the length prefix.
            Data = data;
            TimeStamp = timestamp;

            MemoryStream mem = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(mem);
            bw.Write((byte)ClientMsgType.PACKET_DATA_MSG);
            bw.Write(StreamId);
            // The cast to int keeps the bit pattern, so a timestamp above int.MaxValue survives
            // the swap and the uint cast in ReadData.
            bw.Write(IPAddress.HostToNetworkOrder((int)TimeStamp));
            bw.Write(IPAddress.HostToNetworkOrder(Data.Length));
            bw.Write(Data);
            RawData = mem.ToArray();
        }

        public byte StreamId { get; private set; }
        public byte[] Data { get; private set; }
        public uint TimeStamp { get; private set; }

        protected override void ReadData()
        {
            var mem = new MemoryStream(RawData, 1, RawData.Length - 1);            
            var br = new BinaryReader(mem);
            StreamId = br.ReadByte();
            TimeStamp = (uint)IPAddress.NetworkToHostOrder(br.ReadInt32());
            int len = IPAddress.NetworkToHostOrder(br.ReadInt32());
            // The stream starts after the type byte, so with 20 bytes of RawData its length is 19
            // and Position is 9 here, allowing len up to 10; a negative or larger length throws
            // instead of allocating or reading short.
            if (len < 0 || len > br.BaseStream.Length - br.BaseStream.Position)
                throw new InvalidDataException("Packet data length out of range");
            Data = new byte[len];
            br.Read(Data, 0, len);
        }

        public override string ToString()
        {
            return string.Format("Comms_PacketDataMsg: Id={0}, Ts={1}, Len={2,5}{3}", StreamId, TimeStamp, Data.Length, Data.Length > 4 ? string.Format ( ", Type=0x{0:X}" , Data[4] ) : string.Empty );
        }
    }
}
