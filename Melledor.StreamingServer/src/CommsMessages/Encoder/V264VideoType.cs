/*
 * Byte video types from 1 to 3, so 0, the default, has no name.
 */
namespace Melledor.StreamingServer.CommsMessages.Encoder
{
    public enum V264VideoType : byte
    {
        VideoTypeSI = 1,
        VideoTypePlay = 2,
        VideoTypePlayH265 = 3
    };
}
