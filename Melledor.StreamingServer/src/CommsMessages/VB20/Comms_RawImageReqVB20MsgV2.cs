/*
 * Parses a raw image request that carries a stream name before the frame id, the corner points and
 * the size. The body after the 5-byte header is a big-endian 4-byte name length, the ASCII name,
 * then seven big-endian unsigned 16-bit fields. There is no building constructor, so this type is
 * only read.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace Melledor.StreamingServer.CommsMessages.VB20
{
    internal class Comms_RawImageReqVB20MsgV2 : Comms_VB20Msg, ISupportStreamName
    {
        public Comms_RawImageReqVB20MsgV2(Byte[] data)
            : base(data)
        {
        }

        public String StreamName { get; private set; }
        public UInt16 FrameID { get; private set; }
        public UInt16 X1 { get; private set; }
        public UInt16 Y1 { get; private set; }
        public UInt16 X2 { get; private set; }
        public UInt16 Y2 { get; private set; }
        public UInt16 Width { get; private set; }
        public UInt16 Height { get; private set; }

        protected override void ReadData()
        {
            BinaryReader br = new BinaryReader(new MemoryStream(RawData, 5, RawData.Length - 5));
            // A zero or negative length gives an empty name and reads no bytes, so the frame id
            // starts right after the length.
            Int32 stringLen = IPAddress.NetworkToHostOrder(br.ReadInt32());
            StreamName = stringLen > 0 ? Encoding.ASCII.GetString(br.ReadBytes(stringLen)) : String.Empty;
            // Each Int16 is swapped from network order and cast to UInt16, so values above 32767
            // come back unsigned.
            FrameID = (UInt16)IPAddress.NetworkToHostOrder(br.ReadInt16());
            X1 = (UInt16)IPAddress.NetworkToHostOrder(br.ReadInt16());
            Y1 = (UInt16)IPAddress.NetworkToHostOrder(br.ReadInt16());
            X2 = (UInt16)IPAddress.NetworkToHostOrder(br.ReadInt16());
            Y2 = (UInt16)IPAddress.NetworkToHostOrder(br.ReadInt16());
            Width = (UInt16)IPAddress.NetworkToHostOrder(br.ReadInt16());
            Height = (UInt16)IPAddress.NetworkToHostOrder(br.ReadInt16());
        }

        public override string ToString()
        {
            return String.Format("Comms_RawImageReqVB20MsgV2: ID={0} Stream={1} FrameID={2} {{{3},{4}}} {{{5},{6}}} {7}x{8}",
                ID, StreamName, FrameID, X1, Y1, X2, Y2, Width, Height);
        }
    }
}
