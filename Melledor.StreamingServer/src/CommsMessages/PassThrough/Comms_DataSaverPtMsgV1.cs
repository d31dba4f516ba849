namespace Melledor.StreamingServer.CommsMessages.PassThrough
{
    /// <summary>
    /// This message notifies that the data saver should be 'enabled' or 'disabled'.
    /// When the data saver is enabled, the encoder stops pumping data and waits for the server to tell it to begin pumping again,
    /// through a signal strength request... Meanwhile...
    /// When the server wants to collect more data (e.g. GUI requests the current signal strength) the server asks the encoder to begin pumping again...
    /// When the data saver is disabled, the encoder continues to pump data continuously all the time. 
    /// </summary>
    internal class Comms_DataSaverPtMsgV1 : Comms_PassthroughMsg
    {
        #region Constructor(s)
        /// <summary>
        /// Constructor - used when reading the raw data.
        /// </summary>
        /// <param name="data"></param>
        public Comms_DataSaverPtMsgV1(System.Byte[] data)
            : base(data)
        {
        }
        #endregion
        #region Public Properties
        /// <summary>
        /// When true, instructs the encoder to start the data saver;
        /// when false, instructs the encoder to stop the data saving and just pump data continuously.
        /// </summary>
        public bool Enabled
        {
            get
            {
                // Byte 3 is the first payload byte after the three-byte header; any non-zero value
                // counts as enabled.
                return this.RawData[3] != 0;
            }
        }
        #endregion
        /// <summary>
        /// ToString override.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // The outer string.Format receives an already formatted string, so a brace inside it
            // would be read as a format item.
            return string.Format(string.Format("Comms_DataSaverPtMsgV1: Enabled={0}", this.Enabled));
        }
    }
}
