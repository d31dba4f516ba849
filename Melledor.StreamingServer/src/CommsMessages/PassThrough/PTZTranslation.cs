/*
 * Byte PTZ protocol translations numbered 0 to 10, with None as 0 and the default.
 */
namespace Melledor.StreamingServer.CommsMessages.PassThrough
{
    public enum PtzTranslation : byte { None = 0, Overview = 1, PelcoD = 2, PelcoP = 3, Visca = 4, ForwardVision = 5, Apec = 6, Canon = 7, Sonic = 8, Dstl = 9, CanonME = 10 }
}
