/*
 * Byte push-to-talk states, where OK is 0 and therefore the default value.
 */
namespace Melledor.StreamingServer.CommsMessages.PTT
{
    public enum PTTStatus : byte { OK = 0, Busy = 1, Free = 2, Unavailable = 3 };
}
