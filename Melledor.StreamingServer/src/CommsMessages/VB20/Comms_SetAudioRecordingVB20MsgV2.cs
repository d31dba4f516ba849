/*
 * Parses a set audio recording message that names a stream before its on/off byte. The name is a
 * big-endian 4-byte length followed by ASCII bytes. It has no building constructor.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace Melledor.StreamingServer.CommsMessages.VB20
{
    internal class Comms_SetAudioRecordingVB20MsgV2 : Comms_VB20Msg, ISupportStreamName
    {
        public Comms_SetAudioRecordingVB20MsgV2(Byte[] data)
            : base(data)
        {
        }

        public String StreamName { get; private set; }
        public Boolean On { get; private set; }

        protected override void ReadData()
        {
            BinaryReader br = new BinaryReader(new MemoryStream(RawData, 5, RawData.Length - 5));
            Int32 stringLen = IPAddress.NetworkToHostOrder(br.ReadInt32());
            // With a zero or negative length no name bytes are read, so the on/off byte follows
            // the length directly.
            StreamName = stringLen > 0 ? Encoding.ASCII.GetString(br.ReadBytes(stringLen)) : String.Empty;
            On = br.ReadByte() == 1;
        }

        public override string ToString()
        {
            return String.Format("Comms_SetAudioRecordingVB20MsgV2: ID={0}, Stream={1}, On={2}", ID, StreamName, On);
        }
    }
}
