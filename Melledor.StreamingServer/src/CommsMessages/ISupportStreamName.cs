namespace Melledor.StreamingServer.CommsMessages
{
    /// <summary>
    /// The interface is to be implemented by all CommsMessages which require to get the encoder GUID that they are associated with
    /// </summary>
	public interface ISupportStreamName
	{
        /// <summary>
        /// Represents the GUID of the stream the message is heading to. Should always reflect a known encoder GUID
        /// </summary>
        string StreamName {
			// No setter is declared, so the target stream cannot be reassigned through this
			// interface.
			get;
		}
	}
}
