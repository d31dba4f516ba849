/*
 * Base for UDP protocol messages: byte 0 is the message type and byte 1 the sub-type, so subclass
 * payloads start at byte 2.
 */
namespace Melledor.StreamingServer.CommsMessages.Encoder.UDP
{
    class Comms_UdpProtocolMsg : Comms_CommsMsg
    {
        public const int RAW_DATA_OFFSET_INTO_UDP_PROTOCOL_DATA = 2;

        public Comms_UdpProtocolMsg(byte[] data) : base(data) { }

        public UdpProtocolType UdpProtocolType
        {
            get { return (UdpProtocolType)RawData[1]; }
        }
    }
}
