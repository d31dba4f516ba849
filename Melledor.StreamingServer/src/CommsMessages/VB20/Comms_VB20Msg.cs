using System;
using System.IO;
using System.Net;

namespace Melledor.StreamingServer.CommsMessages.VB20
{
    /// <summary>
    /// Base of the VB20 messages. Header: [50][VB20Type][version][ID u16 big-endian], payload from
    /// offset 5.
    /// </summary>
    internal class Comms_VB20Msg : Comms_CommsMsg
    {
        public Comms_VB20Msg(byte[] data)
            : base(data)
        {
        }

        public VB20Type VB20Type { get { return (VB20Type)RawData[1]; } }

        public byte Version { get { return RawData[2]; } }

        /// <summary>
        /// The message ID that pairs a request with its response; setting it rewrites bytes 3 and 4.
        /// </summary>
        public ushort ID
        {
            get { return (ushort)IPAddress.NetworkToHostOrder(BitConverter.ToInt16(RawData, 3)); }
            set
            {
                RawData[3] = (byte)(value >> 8);
                RawData[4] = (byte)value;
            }
        }

        /// <summary>
        /// Writer positioned after a new header; the message is taken with ToBytes.
        /// </summary>
        protected static BinaryWriter WriteHeader(VB20Type type, byte version, ushort id)
        {
            BinaryWriter writer = new BinaryWriter(new MemoryStream());
            writer.Write((byte)50);
            writer.Write((byte)type);
            writer.Write(version);
            writer.Write((ushort)IPAddress.HostToNetworkOrder((short)id));
            return writer;
        }

        protected static byte[] ToBytes(BinaryWriter writer)
        {
            return ((MemoryStream)writer.BaseStream).ToArray();
        }

        /// <summary>
        /// Reader over the payload after the 5-byte header.
        /// </summary>
        protected BinaryReader PayloadReader()
        {
            return new BinaryReader(new MemoryStream(RawData, 5, RawData.Length - 5));
        }

        /// <summary>
        /// [int16 big-endian year][month][day][hour][minute][second].
        /// </summary>
        protected static DateTime ReadDateTime(BinaryReader reader)
        {
            return new DateTime(IPAddress.NetworkToHostOrder(reader.ReadInt16()), reader.ReadByte(), reader.ReadByte(),
                reader.ReadByte(), reader.ReadByte(), reader.ReadByte());
        }

        protected static void WriteDateTime(BinaryWriter writer, DateTime value)
        {
            writer.Write(IPAddress.HostToNetworkOrder((short)value.Year));
            writer.Write((byte)value.Month);
            writer.Write((byte)value.Day);
            writer.Write((byte)value.Hour);
            writer.Write((byte)value.Minute);
            writer.Write((byte)value.Second);
        }

        public override string ToString()
        {
            return string.Format("Comms_VB20Msg: Type={0}, Version={1}, ID={2}", VB20Type, Version, ID);
        }
    }

    internal static class Comms_VB20MsgV1
    {
        public const byte MESSAGE_VERSION = 1;
    }

    internal static class Comms_VB20MsgV2
    {
        public const byte MESSAGE_VERSION = 2;
    }

    internal static class Comms_VB20MsgV3
    {
        public const byte MESSAGE_VERSION = 3;
    }

    internal static class Comms_VB20MsgV4
    {
        public const byte MESSAGE_VERSION = 4;
    }
}
