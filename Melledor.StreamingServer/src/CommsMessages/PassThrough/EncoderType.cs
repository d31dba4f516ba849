/*
 * Byte encoder kinds 0 to 2, with Unknown set apart at 255.
 */
namespace Melledor.StreamingServer.CommsMessages.PassThrough
{
    public enum EncoderType : byte
    {
        Melledor = 0,
        VB20 = 1,
        Android = 2,
        Unknown = 255
    }
}
