/*
 * Builds and parses one packet of a data file response for a named stream. The layout is the
 * five-byte header with version 4, the big-endian length and ASCII stream name, and a validity
 * byte. Only when that byte is 1 do three big-endian 32-bit counters follow (bytes per packet,
 * packet count, packet number), then the packet data to the end of the message. The constructor
 * and ReadData branch on the same flag, so an invalid response ends right after the validity byte
 * and reads back as zeros and an empty data array.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace Melledor.StreamingServer.CommsMessages.VB20
{
    class Comms_DataFileResVB20MsgV4 : Comms_VB20Msg, ISupportStreamName
    {
        const byte MESSAGE_VERSION = 4;
        
        public Comms_DataFileResVB20MsgV4(byte[] data) : base(data) { }

        public Comms_DataFileResVB20MsgV4(string streamName, bool filenameValid, UInt32 bytesPerPacket, UInt32 packetCount, UInt32 packetNumber, byte[] dataBytes, UInt16 messageId)
            : base(null)
        {
            StreamName = streamName;
            this.FilenameValid = filenameValid;
            this.BytesPerPacket = bytesPerPacket;
            this.PacketCount = packetCount;
            this.PacketNumber = packetNumber;
            this.DataBytes = dataBytes;
            MemoryStream m = new MemoryStream();
            BinaryWriter w = new BinaryWriter(m);
            w.Write((byte)50);
            w.Write((byte)10);    // comms_DataFileResVB20MsgV4 (melledor)
            w.Write(MESSAGE_VERSION);
            w.Write((UInt16)IPAddress.HostToNetworkOrder((Int16)messageId));
            // A null or empty name is sent as length 0 and comes back as string.Empty.
            if (string.IsNullOrEmpty(streamName))
            {
                w.Write(IPAddress.HostToNetworkOrder((Int32)0));
            }
            else
            {
                w.Write(IPAddress.HostToNetworkOrder((Int32)streamName.Length));
                w.Write(Encoding.ASCII.GetBytes(streamName));
            }
            w.Write((byte)(filenameValid ? 1 : 0));
            // When filenameValid is false, the counters and dataBytes are kept in the properties
            // but not written, so a reader sees them as 0 and empty.
            if (this.FilenameValid)
            {
                // NetworkToHostOrder does the same swap as HostToNetworkOrder, so the counters are
                // sent big-endian. A packet count of 3 goes out as 00 00 00 03.
                w.Write(IPAddress.NetworkToHostOrder((Int32)bytesPerPacket));
                w.Write(IPAddress.NetworkToHostOrder((Int32)packetCount));
                w.Write(IPAddress.NetworkToHostOrder((Int32)packetNumber));
                w.Write(dataBytes);
            }
            RawData = m.ToArray();
        }

        public string StreamName { get; private set; }
        public bool FilenameValid { get; private set; }
        public UInt32 BytesPerPacket { get; private set; }
        public UInt32 PacketCount { get; private set; }
        public UInt32 PacketNumber { get; private set; }    // Packet Sequence Number
        public byte[] DataBytes { get; private set; }   // Packet Data

        protected override void ReadData() 
        {
            BinaryReader r = new BinaryReader(new MemoryStream(RawData, 5, (RawData.Length-5)));
            Int32 streamNameLen = IPAddress.NetworkToHostOrder(r.ReadInt32());
            StreamName = streamNameLen > 0 ? Encoding.ASCII.GetString(r.ReadBytes(streamNameLen)) : string.Empty;
            FilenameValid = r.ReadByte() == 1;
            if (FilenameValid)
            {
                BytesPerPacket = (UInt32)IPAddress.NetworkToHostOrder(r.ReadInt32());
                PacketCount = (UInt32)IPAddress.NetworkToHostOrder(r.ReadInt32());
                PacketNumber = (UInt32)IPAddress.NetworkToHostOrder(r.ReadInt32());
                // The data has no length field. It is everything after the name, the flag and the
                // 12 counter bytes.
                DataBytes = r.ReadBytes((int)(r.BaseStream.Length - r.BaseStream.Position));    // Read to end of Stream
            }
            else
            {
                BytesPerPacket = 0;
                PacketCount = 0;
                PacketNumber = 0;
                DataBytes = new byte[0];
            }
        }
    }
}
