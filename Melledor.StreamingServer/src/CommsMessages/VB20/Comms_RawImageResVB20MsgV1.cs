/*
 * Parses a raw image response: the frame id, corner points and size, then a pixel format byte, a
 * success byte, and any remaining bytes as image data. There is no building constructor or
 * ToString override, so it is only decoded.
 */
using System;
using System.IO;
using System.Net;

namespace Melledor.StreamingServer.CommsMessages.VB20
{
    internal class Comms_RawImageResVB20MsgV1 : Comms_VB20Msg
    {
        public Comms_RawImageResVB20MsgV1(Byte[] data)
            : base(data)
        {
        }

        public UInt16 FrameID { get; private set; }
        public UInt16 X1 { get; private set; }
        public UInt16 Y1 { get; private set; }
        public UInt16 X2 { get; private set; }
        public UInt16 Y2 { get; private set; }
        public UInt16 Width { get; private set; }
        public UInt16 Height { get; private set; }
        public Byte Success { get; private set; }
        public Byte PixelFormat { get; private set; }
        public Byte[] Data { get; private set; }

        protected override void ReadData()
        {
            BinaryReader br = new BinaryReader(new MemoryStream(RawData, 5, RawData.Length - 5));
            FrameID = (UInt16)IPAddress.NetworkToHostOrder(br.ReadInt16());
            X1 = (UInt16)IPAddress.NetworkToHostOrder(br.ReadInt16());
            Y1 = (UInt16)IPAddress.NetworkToHostOrder(br.ReadInt16());
            X2 = (UInt16)IPAddress.NetworkToHostOrder(br.ReadInt16());
            Y2 = (UInt16)IPAddress.NetworkToHostOrder(br.ReadInt16());
            Width = (UInt16)IPAddress.NetworkToHostOrder(br.ReadInt16());
            Height = (UInt16)IPAddress.NetworkToHostOrder(br.ReadInt16());
            // PixelFormat comes before Success in the byte stream.
            PixelFormat = br.ReadByte();
            Success = br.ReadByte();
            // All bytes after the success byte become Data; when none remain, Data is null rather
            // than an empty array, so callers must check for null.
            Data = (br.BaseStream.Length - br.BaseStream.Position > 0) ? br.ReadBytes((Int32)(br.BaseStream.Length - br.BaseStream.Position)) : null;
        }
    }
}
