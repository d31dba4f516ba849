/*
 * Builds or parses a UDP missing-packets report of seven bytes. The layout is the encoder message
 * type byte, the protocol sub-type byte, a channel byte, a two-byte timestamp, a sequence byte and
 * the count of missing packets. The constructor writes RawData in that order. ReadData reads the
 * fields back starting after the two type bytes.
 */
using System.IO;

namespace Melledor.StreamingServer.CommsMessages.Encoder.UDP
{
    class Comms_UdpMissingPacketsMsg : Comms_UdpProtocolMsg
    {
        public Comms_UdpMissingPacketsMsg(byte[] data) : base(data) { }

        /// <summary>
        /// The parameters list the sequence before the timestamp, but the timestamp comes first on
        /// the wire, and ReadData follows the wire order.
        /// </summary>
        public Comms_UdpMissingPacketsMsg(byte channelNo, byte sequenceReceived, ushort timestampReceived, byte missingPackets)
            : base(null)
        {
            ChannelNo = channelNo;
            TimestampReceived = timestampReceived;
            SequenceReceived = sequenceReceived;
            MissingPackets = missingPackets;

            MemoryStream mem = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(mem);
            bw.Write((byte)EncoderMsgType.UDP_PROTOCOL_MSG);
            bw.Write((byte)UdpProtocolType.MissingPackets);
            bw.Write(channelNo);
            // BinaryWriter writes this timestamp little-endian, not in network order as the client
            // message fields are. ReadUInt16 in ReadData reads it back the same way.
            bw.Write(timestampReceived);
            bw.Write(sequenceReceived);
            bw.Write(missingPackets);
            RawData = mem.ToArray();
        }

        public byte ChannelNo { get; private set; }
        public ushort TimestampReceived { get; private set; }
        public byte SequenceReceived { get; private set; }
        public byte MissingPackets { get; private set; }

        protected override void ReadData()
        {
            var mem = new MemoryStream(RawData, Comms_UdpProtocolMsg.RAW_DATA_OFFSET_INTO_UDP_PROTOCOL_DATA, RawData.Length - Comms_UdpProtocolMsg.RAW_DATA_OFFSET_INTO_UDP_PROTOCOL_DATA);
            var br = new BinaryReader(mem);
            ChannelNo = br.ReadByte();
            TimestampReceived = br.ReadUInt16();
            SequenceReceived = br.ReadByte();
            MissingPackets = br.ReadByte();
        }

        public override string ToString()
        {
            return string.Format("Comms_UdpMissingPacketsMsg: ChannelNo={0}, TimestampReceived={1}, SequenceReceived={2}, MissingPackets={3}", 
                ChannelNo, 
                TimestampReceived, 
                SequenceReceived, 
                MissingPackets);
        }
    }
}
