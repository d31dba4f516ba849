/*
 * Preset operation and action values occupy distinct bits, so one of each combines without
 * overlap: 0x10 | 0x02 = 0x12.
 */
namespace Melledor.StreamingServer.CommsMessages.PassThrough
{
    public enum enPresetOperations : int
    {
        enPresets = 0x10,
        enTours = 0x20
    }
    public enum enPresetActions : int
    {
        enGet = 0x01,
        enGoto = 0x02,
        enSet = 0x04,
        enDel = 0x08
    }

}
