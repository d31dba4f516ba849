namespace Melledor.StreamingServer.V264
{
    /// <summary>
    /// How a player joining a stream without entry points gets its first frame (stored as an int
    /// in the stream's &lt;live&gt;&lt;sibehaviour&gt; element).
    /// </summary>
    internal enum SIBehaviour
    {
        /// <summary> Start at any buffered frame; ask the encoder for an SI only when the buffer is empty. </summary>
        AlwaysCheckBuffer = 0,
        /// <summary> Always ask the encoder for an SI and wait for it. </summary>
        DontCheckBuffer = 1,
        /// <summary> As DontCheckBuffer while the encoder streams on demand (SI interval 0), else as AlwaysCheckBuffer. </summary>
        DontCheckBufferWhenOnDemand = 2
    }
}
