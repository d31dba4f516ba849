namespace Melledor.StreamingServer
{
    /// <summary>
    /// A message that can be sent to an encoder or a player.
    /// </summary>
    internal interface ICommsMessage
    {
    }
}
