namespace Melledor.StreamingServer.CommsMessages.PassThrough
{
    /// <summary>
    /// Pass-through messages are just generic messages for the purpose of making the server release tag talk to the version tagged encoder.
    /// This class is the generic pass-through message that the release tagged giving server uses to communicate with the encoder.
    /// The class containts the data needed to differentiate between pass-through messages.
    /// </summary>
    internal class Comms_PassthroughMsg : Comms_CommsMsg
    {
        /// <summary>
        /// Every pass-through message starts with three header bytes: a marker byte (written as 254
        /// by every builder here), the pass-through type at index 1 and the message version at
        /// index 2. Payload reading always begins at this offset, so changing it shifts every field
        /// in every subclass.
        /// </summary>
        public const int RAW_DATA_OFFSET_INTO_PASSTHROUGH_DATA = 3;

        #region Constructor
        /// <summary>
        /// Constructor creates the generic message, 
        /// signifying the sender of the message, the version, and the data.
        /// </summary>
        /// <param name="data">Byte of data where the generic message only uses the data to determine the type, version, sender, etc.
        /// The specific message is contained in the generic message.</param>
        public Comms_PassthroughMsg(System.Byte[] data)
            : base(data)
        { }
        #endregion
        #region Properties
        /// <summary>
        /// Type of the specific pass-through message.
        /// </summary>
        public PassthroughType PassthroughType { get { return (PassthroughType)this.RawData[1]; } }
        /// <summary>
        /// The version of the specific pass-through message.
        /// </summary>
        public byte Version { get { return this.RawData[2]; } }
        #endregion
    }
}
