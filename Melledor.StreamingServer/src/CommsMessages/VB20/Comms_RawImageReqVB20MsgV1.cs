/*
 * Builds and parses a raw image request made of a frame id, two corner points, and a width and
 * height, all unsigned 16-bit values. After the 5-byte header the constructor writes seven
 * big-endian 2-byte fields in a fixed order, which makes a 19-byte message. ReadData reads the
 * fields back in that same order.
 */
using System;
using System.IO;
using System.Net;

namespace Melledor.StreamingServer.CommsMessages.VB20
{
    internal class Comms_RawImageReqVB20MsgV1 : Comms_VB20Msg
    {
        const Byte MESSAGE_VERSION = 1;

        public Comms_RawImageReqVB20MsgV1(Byte[] data)
            : base(data)
        {
        }

        /// <summary>
        /// Stores each value in its property and also serialises it into RawData.
        /// </summary>
        public Comms_RawImageReqVB20MsgV1(UInt16 frameId, UInt16 x1, UInt16 y1, UInt16 x2, UInt16 y2, UInt16 width, UInt16 height, UInt16 messageId)
            : base(null)
        {
            FrameID = frameId;
            X1 = x1;
            Y1 = y1;
            X2 = x2;
            Y2 = y2;
            Width = width;
            Height = height;

            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);
            bw.Write((Byte)50);             // VideoBlock message
            bw.Write((Byte)35);             // RawImageReq message - Command ID
            bw.Write((Byte)1);             // Version 1
            // Each UInt16 goes through an Int16 cast so that HostToNetworkOrder can swap it; the
            // cast keeps the bits, so 40000 is sent as bytes 0x9C, 0x40.
            bw.Write((UInt16)IPAddress.HostToNetworkOrder((Int16)messageId));
            // Fields follow in the order frame id, X1, Y1, X2, Y2, width, height, and ReadData
            // depends on exactly this order.
            bw.Write((UInt16)IPAddress.HostToNetworkOrder((Int16)frameId));
            bw.Write((UInt16)IPAddress.HostToNetworkOrder((Int16)x1));
            bw.Write((UInt16)IPAddress.HostToNetworkOrder((Int16)y1));
            bw.Write((UInt16)IPAddress.HostToNetworkOrder((Int16)x2));
            bw.Write((UInt16)IPAddress.HostToNetworkOrder((Int16)y2));
            bw.Write((UInt16)IPAddress.HostToNetworkOrder((Int16)width));
            bw.Write((UInt16)IPAddress.HostToNetworkOrder((Int16)height));

            RawData = ms.ToArray();
        }

        public UInt16 FrameID { get; private set; }
        public UInt16 X1 { get; private set; }
        public UInt16 Y1 { get; private set; }
        public UInt16 X2 { get; private set; }
        public UInt16 Y2 { get; private set; }
        public UInt16 Width { get; private set; }
        public UInt16 Height { get; private set; }

        protected override void ReadData()
        {
            // Offset 5 skips the header; each field is read as a big-endian Int16 and cast back to
            // UInt16, which restores values above 32767.
            BinaryReader br = new BinaryReader(new MemoryStream(RawData, 5, RawData.Length - 5));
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
            // Doubled braces print literal braces, so the points appear as {X1,Y1} {X2,Y2}, for
            // example "{0,0} {639,479} 640x480".
            return String.Format("Comms_RawImageReqVB20MsgV1: ID={0} FrameID={1} {{{2},{3}}} {{{4},{5}}} {6}x{7}",
                ID, FrameID, X1, Y1, X2, Y2, Width, Height);
        }
    }
}
