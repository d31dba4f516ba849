/*
 * Builds and parses a set audio recording message whose body is a single on/off byte after the
 * 5-byte header. The constructor writes 1 or 0 and ReadData treats only 1 as on. A message built
 * here therefore has 6 bytes.
 */
using System;
using System.IO;
using System.Net;

namespace Melledor.StreamingServer.CommsMessages.VB20
{
    internal class Comms_SetAudioRecordingVB20MsgV1 : Comms_VB20Msg
    {
        const Byte MESSAGE_VERSION = 1;

        public Comms_SetAudioRecordingVB20MsgV1(Byte[] data)
            : base(data)
        {
        }

        public Comms_SetAudioRecordingVB20MsgV1(Boolean on, UInt16 id)
             : base(null)
        {
            On = on;

            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);
            bw.Write((Byte)50);     // VideoBlock message
            bw.Write((Byte)3);      // SetAudioRecording message - Command ID
            bw.Write((Byte)1);      // Message version
            bw.Write((UInt16)IPAddress.HostToNetworkOrder((Int16)id));
            // True writes 1 and false writes 0.
            bw.Write((Byte)(on ? 1 : 0));
            RawData = ms.ToArray();
        }

        public Boolean On { get; private set; }

        protected override void ReadData()
        {
            BinaryReader br = new BinaryReader(new MemoryStream(RawData, 5, RawData.Length - 5));
            // Any byte other than 1, including 2 or 255, reads as off.
            On = br.ReadByte() == 1;
        }

        public override string ToString()
        {
            return String.Format("Comms_SetAudioRecordingVB20MsgV1: ID={0}, On={1}", ID, On);
        }
    }
}
