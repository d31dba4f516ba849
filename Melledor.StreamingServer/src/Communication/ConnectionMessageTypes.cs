namespace Melledor.StreamingServer.Communication
{
    /// <summary>
    /// The command of a socket tunnel message.
    /// </summary>
    internal enum ConnectionMessageTypes
    {
        connected = 0,
        disconnect = 1,
        message = 2
    }
}
