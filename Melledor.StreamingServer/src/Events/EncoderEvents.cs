namespace Melledor.StreamingServer.Events
{
    /// <summary>
    /// The per-stream encoder event settings handed to a stream when it is created. It holds no
    /// settings yet, so it is not written to the configuration.
    /// </summary>
    internal class EncoderEvents
    {
    }
}
