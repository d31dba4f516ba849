using System;
using System.IO;

namespace Melledor.StreamingServer.CommsMessages.PassThrough
{
    /// <summary>
    /// Input change request message V1.
    /// </summary>
    internal class Comms_InputChangeReqPtMsgV1 : Comms_PassthroughMsg
    {
        private const byte MESSAGE_VERSION = 1;

        #region Constructors
        /// <summary>
        /// Constructor used when reading the raw data.
        /// </summary>
        /// <param name="data"></param>
        public Comms_InputChangeReqPtMsgV1(System.Byte[] data)
            : base(data)
        {
        }

        /// <summary>
        /// Constructor used when creating the message.
        /// </summary>
        /// <param name="inputId"></param>
        public Comms_InputChangeReqPtMsgV1(byte inputId)
            : base(null)
        {
            // Gives a four-byte message: 254, type 6, version, input id.
            System.IO.MemoryStream ms = new System.IO.MemoryStream();
            System.IO.BinaryWriter w = new System.IO.BinaryWriter(ms);
            w.Write((byte)254);
            w.Write((byte)6);
            w.Write(MESSAGE_VERSION);
            w.Write(inputId);

            this.RawData = ms.ToArray();
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Represents the new input we want to switch to.
        /// </summary>
        public byte InputId { get; private set; }
        #endregion

        #region Protected Methods
        /// <summary>
        /// The input id is always the single byte at index 3, directly after the header.
        /// </summary>
        protected override void ReadData()
        {
            // The whole payload is this one byte, so no stream reader is needed.
            this.InputId = this.RawData[3];
        }
        #endregion

        #region ToString override
        /// <summary>
        /// ToString override.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return string.Format(string.Format("Comms_InputChangeReqPtMsgV1: InputID={0}", this.InputId));
        }
        #endregion
    }
}
