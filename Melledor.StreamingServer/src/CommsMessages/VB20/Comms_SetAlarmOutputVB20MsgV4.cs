/*
 * Parses a set alarm output message that carries a stream name, then an output id byte, an on/off
 * byte and a three-byte big-endian duration. It is only decoded, and the duration is clamped to
 * 86400 as in the other alarm output messages.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace Melledor.StreamingServer.CommsMessages.VB20
{
    internal class Comms_SetAlarmOutputVB20MsgV4 : Comms_VB20Msg, ISupportStreamName
    {
        public Comms_SetAlarmOutputVB20MsgV4(Byte[] data)
            : base(data)
        {
        }

        public String StreamName { get; private set; }
        public Byte OutputId { get; private set; }
        public Boolean On { get; private set; }
        public UInt32 Seconds { get; private set; }

        protected override void ReadData()
        {
            BinaryReader br = new BinaryReader(new MemoryStream(RawData, 5, RawData.Length - 5));
            Int32 stringLen = IPAddress.NetworkToHostOrder(br.ReadInt32());
            // A zero or negative length yields an empty name, and the output id then follows the
            // length directly.
            StreamName = stringLen > 0 ? Encoding.ASCII.GetString(br.ReadBytes(stringLen)) : String.Empty;
            OutputId = br.ReadByte();
            // Only a byte of exactly 1 means on.
            On = br.ReadByte() == 1;
            Seconds = Math.Min(86400, ((UInt32)br.ReadByte() << 16) | ((UInt32)br.ReadByte() << 8) | br.ReadByte());
        }

        public override string ToString()
        {
            return String.Format("Comms_SetAlarmOutputVB20MsgV4: ID={0} Stream={1} OutputId={2} On={3} Seconds={4}",
                ID, StreamName, OutputId, On, Seconds);
        }
    }
}
