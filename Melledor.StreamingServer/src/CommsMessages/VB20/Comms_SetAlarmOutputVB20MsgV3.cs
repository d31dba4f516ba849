/*
 * Builds and parses a set alarm output message that selects an output by a one-byte id, then
 * carries an on/off byte and a three-byte big-endian duration. Both the constructor and ReadData
 * cap the duration at 86400. The constructor takes its version byte from MESSAGE_VERSION.
 */
using System;
using System.IO;
using System.Net;

namespace Melledor.StreamingServer.CommsMessages.VB20
{
    internal class Comms_SetAlarmOutputVB20MsgV3 : Comms_VB20Msg
    {
        const Byte MESSAGE_VERSION = 3;

        public Comms_SetAlarmOutputVB20MsgV3(Byte[] data)
            : base(data)
        {
        }

        public Comms_SetAlarmOutputVB20MsgV3(Byte outputId, Boolean on, UInt32 seconds, UInt16 messageId)
            : base(null)
        {
            OutputId = outputId;
            On = on;
            // A request for 90000 seconds is stored and sent as 86400.
            Seconds = Math.Min(86400, seconds);

            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);
            bw.Write((Byte)50);		        // VideoBlock message
            bw.Write((Byte)2);		        // SetAlarmOutput message - Command ID
            bw.Write((Byte)MESSAGE_VERSION);// Message version
            bw.Write((ushort)IPAddress.HostToNetworkOrder((Int16)messageId));
            // The output id byte comes before the on/off byte, which is the order ReadData reads
            // them in.
            bw.Write(OutputId);
            bw.Write((Byte)(On ? 1 : 0));
            // Indexes 2, 1, 0 of the little-endian GetBytes result give the three bytes most
            // significant first; index 3 is always zero after clamping.
            Byte[] secondBytes = BitConverter.GetBytes(Seconds);
            bw.Write(secondBytes[2]);
            bw.Write(secondBytes[1]);
            bw.Write(secondBytes[0]);
            RawData = ms.ToArray();
        }

        public Byte OutputId { get; private set; }
        public Boolean On { get; private set; }
        public UInt32 Seconds { get; private set; }

        protected override void ReadData()
        {
            BinaryReader br = new BinaryReader(new MemoryStream(RawData, 5, RawData.Length - 5));
            OutputId = br.ReadByte();
            On = br.ReadByte() == 1;
            // Bytes 0x00, 0x0E, 0x10 read as 3600.
            Seconds = Math.Min(86400, ((UInt32)br.ReadByte() << 16) | ((UInt32)br.ReadByte() << 8) | br.ReadByte());
        }

        public override string ToString()
        {
            return String.Format("Comms_SetAlarmOutputVB20MsgV3: ID={0} OutputId={1} On={2} Seconds={3}", ID, OutputId, On, Seconds);
        }
    }
}
