/*
 * Encoder error codes: INVALID_LICENSE is the only member, at 1, so 0 has no name.
 */
namespace Melledor.StreamingServer.CommsMessages.Encoder
{
    public enum ErrorCode { INVALID_LICENSE = 1 };
}
