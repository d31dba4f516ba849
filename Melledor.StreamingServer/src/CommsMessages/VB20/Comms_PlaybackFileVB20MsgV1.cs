/*
 * Decodes a playback file message whose body, after the 5-byte header, is a one-byte filename
 * length followed by that many ASCII bytes. It has no building constructor, so it is only read.
 */
using System;
using System.IO;
using System.Text;

namespace Melledor.StreamingServer.CommsMessages.VB20
{
    internal class Comms_PlaybackFileVB20MsgV1 : Comms_VB20Msg
    {
        public Comms_PlaybackFileVB20MsgV1(Byte[] data)
            : base(data)
        {
        }

        public String Filename { get; private set; }

        protected override void ReadData()
        {
            BinaryReader br = new BinaryReader(new MemoryStream(RawData, 5, RawData.Length - 5));
            Byte fnSize = br.ReadByte();
            // A zero length gives an empty filename, and one length byte allows at most 255 bytes
            // of name.
            Filename = (fnSize > 0) ? Encoding.ASCII.GetString(br.ReadBytes((Int32)fnSize)) : String.Empty;
        }

        public override string ToString()
        {
            return String.Format("Comms_PlaybackFileVB20MsgV1: ID={0}, Filename={1}", ID, Filename);
        }
    }
}
