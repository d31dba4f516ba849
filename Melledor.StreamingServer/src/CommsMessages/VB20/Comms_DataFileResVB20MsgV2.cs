/*
 * Builds and parses one packet of a data file response. After the five-byte header (version 2 and
 * a big-endian message id) comes a validity byte. Only when that byte is 1 do three big-endian
 * 32-bit values follow, for bytes per packet, packet count and packet number, and then the packet
 * data to the end. The constructor and ReadData branch on the same flag, so an invalid response is
 * the header plus one zero byte, and reading it sets every number to 0 and the data to an empty
 * array.
 */
using System;
using System.IO;
using System.Net;

namespace Melledor.StreamingServer.CommsMessages.VB20
{
    class Comms_DataFileResVB20MsgV2 : Comms_VB20Msg
    {
        const byte MESSAGE_VERSION = 2;
        
        public Comms_DataFileResVB20MsgV2(byte[] data) : base(data) { }

        public Comms_DataFileResVB20MsgV2(bool filenameValid, UInt32 bytesPerPacket, UInt32 packetCount, UInt32 packetNumber, byte[] dataBytes, UInt16 messageId)
            : base(null)
        {
            this.FilenameValid = filenameValid;
            this.BytesPerPacket = bytesPerPacket;
            this.PacketCount = packetCount;
            this.PacketNumber = packetNumber;
            this.DataBytes = dataBytes;
            MemoryStream m = new MemoryStream();
            BinaryWriter w = new BinaryWriter(m);
            w.Write((byte)50);
            w.Write((byte)10);    // comms_DataFileResVB20MsgV2 (melledor)
            w.Write(MESSAGE_VERSION);
            w.Write((UInt16)IPAddress.HostToNetworkOrder((Int16)messageId));
            w.Write((byte)(filenameValid ? 1 : 0));
            if (this.FilenameValid)
            {
                // NetworkToHostOrder does the same byte swap as HostToNetworkOrder, so these
                // values go out big-endian and ReadData reverses the swap. A value of 1 is written
                // as 00 00 00 01.
                w.Write(IPAddress.NetworkToHostOrder((Int32)bytesPerPacket));
                w.Write(IPAddress.NetworkToHostOrder((Int32)packetCount));
                w.Write(IPAddress.NetworkToHostOrder((Int32)packetNumber));
                // dataBytes is written, and so must be non-null, only when the name is valid.
                // Otherwise it is kept in the property but not sent.
                w.Write(dataBytes);
            }
            RawData = m.ToArray();
        }

        public bool FilenameValid { get; private set; }
        public UInt32 BytesPerPacket { get; private set; }
        public UInt32 PacketCount { get; private set; }
        public UInt32 PacketNumber { get; private set; }    // Packet Sequence Number
        public byte[] DataBytes { get; private set; }   // Packet Data

        protected override void ReadData() 
        {
            BinaryReader r = new BinaryReader(new MemoryStream(RawData, 5, (RawData.Length-5)));
            FilenameValid = r.ReadByte() == 1;
            if (FilenameValid)
            {
                // Values above Int32.MaxValue keep their bits through the Int32 cast and come back
                // intact through this UInt32 cast.
                BytesPerPacket = (UInt32)IPAddress.NetworkToHostOrder(r.ReadInt32());
                PacketCount = (UInt32)IPAddress.NetworkToHostOrder(r.ReadInt32());
                PacketNumber = (UInt32)IPAddress.NetworkToHostOrder(r.ReadInt32());
                // The data length is not sent. It is whatever follows the 12 counter bytes.
                DataBytes = r.ReadBytes((int)(r.BaseStream.Length - r.BaseStream.Position));    // Read to end of Stream
            }
            else
            {
                BytesPerPacket = 0;
                PacketCount = 0;
                PacketNumber = 0;
                // An empty array rather than null, so DataBytes.Length is 0 after an invalid
                // response.
                DataBytes = new byte[0];
            }
        }

        public override string ToString()
        {
            return string.Format("Comms_DataFileResVB20MsgV2: ID={0} FilenameValid={1} BytesPerPacket={2} PacketCount={3} PacketNumber={4} DataBytes={5}",
                                    ID, FilenameValid, BytesPerPacket, PacketCount, PacketNumber, DataBytes != null ? DataBytes.Length : 0);
        }
    }
}
