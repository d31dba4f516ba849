/*
 * Encodes and decodes a network status message that carries an optional stream name and a
 * free-form status text. The building constructor writes a 5-byte header: a group byte, a command
 * byte, a version byte and a big-endian 2-byte message id. After the header come a big-endian
 * 4-byte stream name length, the ASCII name, and then the status text with no length prefix.
 * ReadData walks the same layout from offset 5, so the status text runs to the end of the buffer
 * and must stay the last field.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace Melledor.StreamingServer.CommsMessages.VB20
{
    internal class Comms_NetworkStatusVB20MsgV2 : Comms_VB20Msg, ISupportStreamName
    {
        const Byte MESSAGE_VERSION = 2;

        public Comms_NetworkStatusVB20MsgV2(Byte[] data)
            : base(data)
        {
        }

        public Comms_NetworkStatusVB20MsgV2(String streamName, String status, UInt16 messageId)
             : base(null)
        {
            StreamName = streamName;
            Status = status;

            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);
            bw.Write((Byte)50);     // VideoBlock message
            bw.Write((Byte)33);     // NetworkStatus message - Command ID
            bw.Write((Byte)2);      // VBVersion 2
            // The Int16 casts keep the bit pattern, so ids above 32767 survive; 0x1234 is written
            // as bytes 0x12, 0x34.
            bw.Write((UInt16)IPAddress.HostToNetworkOrder((Int16)messageId));
            if (String.IsNullOrEmpty(streamName))
            {
                // The int overload writes four zero bytes, which ReadData reads back as an empty
                // name.
                bw.Write(IPAddress.HostToNetworkOrder(0));
            }
            else
            {
                // This is the character count, and with ASCII one character is one byte, so "cam1"
                // gives 00 00 00 04 followed by four name bytes.
                bw.Write(IPAddress.HostToNetworkOrder(streamName.Length));
                bw.Write(Encoding.ASCII.GetBytes(streamName));
            }
            // status must not be null, since Encoding.ASCII.GetBytes throws on null.
            bw.Write(Encoding.ASCII.GetBytes(status));
            RawData = ms.ToArray();
        }

        public String StreamName { get; private set; }

        public String Status { get; private set; }


        protected override void ReadData()
        {
            // Skips the 5 header bytes that the constructor writes.
            BinaryReader br = new BinaryReader(new MemoryStream(RawData, 5, RawData.Length - 5));
            Int32 stringLen = IPAddress.NetworkToHostOrder(br.ReadInt32());
            // A zero or negative length yields an empty name and consumes no bytes.
            StreamName = stringLen > 0 ? Encoding.ASCII.GetString(br.ReadBytes(stringLen)) : String.Empty;
            // Everything left after the name is the status text.
            Status = Encoding.ASCII.GetString(br.ReadBytes((Int32)(br.BaseStream.Length - br.BaseStream.Position)));
        }

        public override string ToString()
        {
            return String.Format("Comms_NetworkStatusVB20MsgV2: ID={0}, Stream={1}, Status={2}", ID, StreamName, Status);
        }
    }
}
