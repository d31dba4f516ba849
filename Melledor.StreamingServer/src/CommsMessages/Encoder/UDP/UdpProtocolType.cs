/*
 * Byte UDP protocol states: Supported is 0 and the default, StatusOK is 1 and MissingPackets is 2.
 */
namespace Melledor.StreamingServer.CommsMessages.Encoder.UDP
{
	public enum UdpProtocolType : byte
	{
		Supported = 0, StatusOK = 1, MissingPackets = 2
	}
}
