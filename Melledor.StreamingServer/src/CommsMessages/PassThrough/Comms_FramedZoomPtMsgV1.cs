namespace Melledor.StreamingServer.CommsMessages.PassThrough
{
    /// <summary>
    /// Framed zoom specific pass through message. Tells the encoder to turn on or off framed zoom.
    /// </summary>
    internal class Comms_FramedZoomPtMsgV1 : Comms_PassthroughMsg
    {
        #region Constructors
        /// <summary>
        /// Constructor used when reading the raw data.
        /// </summary>
        /// <param name="data"></param>
        public Comms_FramedZoomPtMsgV1(System.Byte[] data)
            : base(data) { }
        #endregion
        #region ToString override
        /// <summary>
        /// ToString override.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // There is no payload accessor here; only the header fields from the base are exposed.
            return "Comms_FramedZoomPtMsgV1";
        }
        #endregion
    }
}
