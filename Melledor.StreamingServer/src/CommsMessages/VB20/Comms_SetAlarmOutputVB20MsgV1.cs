/*
 * Builds and parses a set alarm output message holding an on/off byte and a duration in seconds
 * packed into three big-endian bytes. Both the constructor and ReadData clamp the duration to at
 * most 86400.
 */
using System;
using System.IO;
using System.Net;

namespace Melledor.StreamingServer.CommsMessages.VB20
{
    internal class Comms_SetAlarmOutputVB20MsgV1 : Comms_VB20Msg
    {
        const Byte MESSAGE_VERSION = 1;

        public Comms_SetAlarmOutputVB20MsgV1(Byte[] data)
            : base(data)
        {
        }

        public Comms_SetAlarmOutputVB20MsgV1(Boolean on, UInt32 seconds, UInt16 messageId)
            : base(null)
        {
            On = on;
            // Clamping keeps the value within the three bytes written below; for example, 100000
            // becomes 86400.
            Seconds = Math.Min(86400, seconds);

            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);
            bw.Write((Byte)50);		        // VideoBlock message
            bw.Write((Byte)2);		        // SetAlarmOutput message - Command ID
            bw.Write((Byte)1);		        // Message version
            bw.Write((ushort)IPAddress.HostToNetworkOrder((Int16)messageId));
            bw.Write((Byte)(On ? 1 : 0));
            // On a little-endian host GetBytes puts the low byte first, so writing indexes 2, 1, 0
            // gives big-endian order; 86400 is sent as 0x01, 0x51, 0x80, and the top byte is
            // dropped.
            Byte[] secondBytes = BitConverter.GetBytes(Seconds);
            bw.Write(secondBytes[2]);
            bw.Write(secondBytes[1]);
            bw.Write(secondBytes[0]);
            RawData = ms.ToArray();
        }

        public Boolean On { get; private set; }
        public UInt32 Seconds { get; private set; }

        protected override void ReadData()
        {
            BinaryReader br = new BinaryReader(new MemoryStream(RawData, 5, RawData.Length - 5));
            // Only a byte value of exactly 1 means on, and any other value reads as off.
            On = br.ReadByte() == 1;
            // Reassembles the three bytes big-endian, so 0x01, 0x51, 0x80 gives 86400; larger
            // values, up to 16777215, are clamped to 86400.
            Seconds = Math.Min(86400, ((UInt32)br.ReadByte() << 16) | ((UInt32)br.ReadByte() << 8) | br.ReadByte());
        }

        public override string ToString()
        {
            return String.Format("Comms_SetAlarmOutputVB20MsgV1: ID={0} On={1} Seconds={2}", ID, On, Seconds);
        }
    }
}
