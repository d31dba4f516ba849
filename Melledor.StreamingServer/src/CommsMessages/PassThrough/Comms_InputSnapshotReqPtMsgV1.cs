namespace Melledor.StreamingServer.CommsMessages.PassThrough
{
    /// <summary>
    ///  Input specific snapshot pass through message. Gets the encoder to capture a snapshot from a given input and send us the framegrab.
    /// </summary>
    internal class Comms_InputSnapshotReqPtMsgV1 : Comms_PassthroughMsg
    {
        #region Constructors
        /// <summary>
        /// Constructor used when reading the raw data.
        /// </summary>
        /// <param name="data"></param>
        public Comms_InputSnapshotReqPtMsgV1(System.Byte[] data)
            : base(data)
        {
        }
        #endregion
        #region Public Properties
        /// <summary>
        /// The id of the input from which we want a framegrab.
        /// </summary>
        public byte InputId { get { return this.RawData[3]; } }
        #endregion

        #region ToString override
        /// <summary>
        /// ToString override.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return string.Format(string.Format("Comms_InputSnapshotReqPtMsgV1: InputId={0}", this.InputId));
        }
        #endregion
    }
}
