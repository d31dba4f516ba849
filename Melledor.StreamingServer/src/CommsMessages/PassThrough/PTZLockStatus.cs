/*
 * Int-backed PTZ lock request kinds and lock states, where getLock and notAvailable are the 0
 * defaults.
 */
namespace Melledor.StreamingServer.CommsMessages.PassThrough
{
    public enum enLockRequestType : int
    {
        getLock = 0,
        unlock = 1
    }

    public enum enPtzLockStatus : int
    {
        notAvailable = 0,
        notLocked = 1,
        locked = 2,
        busy = 3
    }

}
