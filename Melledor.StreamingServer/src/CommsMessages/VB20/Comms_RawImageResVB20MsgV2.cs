/*
 * Builds and parses a raw image response that puts a stream name ahead of the image fields. After
 * the 5-byte header come a big-endian 4-byte name length, the ASCII name and seven big-endian
 * unsigned 16-bit fields. A pixel format byte, a success byte and the image bytes follow, the
 * image bytes with no length prefix. Because the image bytes are simply everything left, they must
 * stay the final field in both the constructor and ReadData.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace Melledor.StreamingServer.CommsMessages.VB20
{
    internal class Comms_RawImageResVB20MsgV2 : Comms_VB20Msg, ISupportStreamName
    {
        const Byte MESSAGE_VERSION = 2;

        public Comms_RawImageResVB20MsgV2(Byte[] data)
            : base(data)
        {
        }

        /// <summary>
        /// Stores every argument in the matching property and then serialises them into RawData;
        /// data may be null or empty.
        /// </summary>
        public Comms_RawImageResVB20MsgV2(String streamName, UInt16 frameId, UInt16 x1, UInt16 y1, UInt16 x2, UInt16 y2, UInt16 width, UInt16 height,
                                                            Byte pixelFormat, Byte success, Byte[] data, UInt16 messageId)
            : base(null)
        {
            StreamName = streamName;
            FrameID = frameId;
            X1 = x1;
            Y1 = y1;
            X2 = x2;
            Y2 = y2;
            Width = width;
            Height = height;
            Success = success;
            PixelFormat = pixelFormat;
            Data = data;

            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);
            bw.Write((Byte)50);     // VideoBlock message
            bw.Write((Byte)35);     // RawImageReq message - Command ID
            bw.Write((Byte)2);      // VBVersion 2
            // The message id is written big-endian through an Int16 cast that keeps the bit
            // pattern.
            bw.Write((UInt16)IPAddress.HostToNetworkOrder((Int16)messageId));
            if (String.IsNullOrEmpty(streamName))
            {
                // Four zero bytes stand for an absent or empty stream name.
                bw.Write(IPAddress.HostToNetworkOrder(0));
            }
            else
            {
                bw.Write(IPAddress.HostToNetworkOrder(streamName.Length));
                bw.Write(Encoding.ASCII.GetBytes(streamName));
            }
            // The image fields follow in the fixed order frame id, X1, Y1, X2, Y2, width, height,
            // each as 2 big-endian bytes.
            bw.Write((UInt16)IPAddress.HostToNetworkOrder((Int16)frameId));
            bw.Write((UInt16)IPAddress.HostToNetworkOrder((Int16)x1));
            bw.Write((UInt16)IPAddress.HostToNetworkOrder((Int16)y1));
            bw.Write((UInt16)IPAddress.HostToNetworkOrder((Int16)x2));
            bw.Write((UInt16)IPAddress.HostToNetworkOrder((Int16)y2));
            bw.Write((UInt16)IPAddress.HostToNetworkOrder((Int16)width));
            bw.Write((UInt16)IPAddress.HostToNetworkOrder((Int16)height));
            // Pixel format is written before success, which is the order ReadData expects.
            bw.Write(pixelFormat);
            bw.Write(success);
            // Null or empty data adds no bytes, and ReadData turns that back into a null Data.
            if(data != null && data.Length > 0)
                bw.Write(data);
            // With a 4-character stream name and 1000 image bytes, RawData is 5 + 4 + 4 + 14 + 2 +
            // 1000 = 1029 bytes long.
            RawData = ms.ToArray();
        }

        public String StreamName { get; private set; }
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
            Int32 stringLen = IPAddress.NetworkToHostOrder(br.ReadInt32());
            StreamName = stringLen > 0 ? Encoding.ASCII.GetString(br.ReadBytes(stringLen)) : String.Empty;
            FrameID = (UInt16)IPAddress.NetworkToHostOrder(br.ReadInt16());
            X1 = (UInt16)IPAddress.NetworkToHostOrder(br.ReadInt16());
            Y1 = (UInt16)IPAddress.NetworkToHostOrder(br.ReadInt16());
            X2 = (UInt16)IPAddress.NetworkToHostOrder(br.ReadInt16());
            Y2 = (UInt16)IPAddress.NetworkToHostOrder(br.ReadInt16());
            Width = (UInt16)IPAddress.NetworkToHostOrder(br.ReadInt16());
            Height = (UInt16)IPAddress.NetworkToHostOrder(br.ReadInt16());
            PixelFormat = br.ReadByte();
            Success = br.ReadByte();
            // Everything after the success byte is image data, and when no bytes are left Data is
            // null.
            Data = (br.BaseStream.Length - br.BaseStream.Position > 0) ? br.ReadBytes((Int32)(br.BaseStream.Length - br.BaseStream.Position)) : null;
        }
    }
}
