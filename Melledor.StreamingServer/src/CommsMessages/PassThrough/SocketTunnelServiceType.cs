/*
 * Internal tunnel service kinds: GenericSocket is 0, Browser is 1 and SSH is 2.
 */
namespace Melledor.StreamingServer.CommsMessages.PassThrough
{
    internal enum SocketTunnelServiceType : int
    {
        GenericSocket = 0,
        Browser,
        SSH
    }
}
