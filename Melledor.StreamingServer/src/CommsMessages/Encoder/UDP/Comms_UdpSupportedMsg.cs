/*
 * Builds or parses the message announcing UDP support, and defines the per-channel status entry
 * used by the UDP status report. The message has two header bytes (18 and version 0), then the
 * encoder's UDP port and a session id as big-endian 16-bit values, then a key length byte and the
 * key bytes. The building constructor sets the properties and writes the buffer; ReadData reverses
 * that layout.
 */
using System;
using System.IO;
using System.Net;
namespace Melledor.StreamingServer.CommsMessages.Encoder.UDP
{
    // only sent if the payload supports udp
    internal class Comms_UdpSupportedMsg : Comms_UdpProtocolMsg
    {
        public Comms_UdpSupportedMsg(byte[] data)
            : base(data)
        {
        }

        public Comms_UdpSupportedMsg(UInt16 port, UInt16 sessionId, byte[] encryptionkey)
            : base(null)
        {
            Port = port;
            SessionId = sessionId;
            Encryptionkey = encryptionkey;

            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);

            w.Write((byte)18);// passthrough
            w.Write((byte)0); // version

            // Casting to Int16 keeps the bits: port 50000 becomes -15536 and is sent as C3 50.
            // ReadData's casts then turn it back into 50000.
            w.Write(IPAddress.HostToNetworkOrder((Int16)port)); // udp port on end point (encoder)
            w.Write(IPAddress.HostToNetworkOrder((Int16)sessionId));
            // A null key is written as length 0. The key must be at most 255 bytes for its length
            // to fit the single byte.
            if (encryptionkey != null)
            {
                w.Write((byte)encryptionkey.Length);
                w.Write(encryptionkey);
            }
            else
            {
                w.Write((byte)0);
            }

            RawData = ms.ToArray();
        }

        public UInt16 Port { get; private set; }

        public UInt16 SessionId { get; private set; }

        public byte[] Encryptionkey { get; private set; }

        protected override void ReadData()
        {
            var r = new BinaryReader(new MemoryStream(RawData, 2, RawData.Length - 2));

            // ReadUInt16 reads little-endian, so on a little-endian host the value is
            // reinterpreted as Int16 and byte-swapped to recover the big-endian field.
            Port = (UInt16)IPAddress.NetworkToHostOrder((Int16)(r.ReadUInt16()));

            SessionId = (UInt16)IPAddress.NetworkToHostOrder((Int16)(r.ReadUInt16()));
            var keyLen = r.ReadByte();
            // A zero length gives null rather than an empty array, so an empty key written by the
            // constructor reads back as null.
            Encryptionkey = (keyLen > 0 ? r.ReadBytes(keyLen) : null);
        }

        public override string ToString()
        {
            return string.Format("Comms_UdpSupportedMsg: Port={0}, SessionId={1}, KeyLen={2}",
                Port, SessionId, Encryptionkey != null ? Encryptionkey.Length : 0);
        }
    }

    /// <summary>
    /// One channel's entry in a UDP status report, set once through the constructor and read-only
    /// afterwards.
    /// </summary>
    public class UdpChannelStatus
    {
        public UdpChannelStatus(byte channelNo, ushort timestamp, byte sequenceNo)
        {
            ChannelNo = channelNo;
            Timestamp = timestamp;
            SequenceNo = sequenceNo;
        }

        public byte ChannelNo { get; private set; }

        public ushort Timestamp { get; private set; }

        public byte SequenceNo { get; private set; }

        public override string ToString()
        {
            // Prints the timestamp and sequence number joined by a dash.
            return string.Format("CHANNEL={0}, TS-SEQ={1}-{2}", ChannelNo, Timestamp, SequenceNo);
        }
    }

}
