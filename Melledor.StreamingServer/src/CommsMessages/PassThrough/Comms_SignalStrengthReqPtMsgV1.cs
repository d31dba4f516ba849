using System.IO;

namespace Melledor.StreamingServer.CommsMessages.PassThrough
{
    /// <summary>
    /// Signal strength request pass-through message. Requests the encoder's current signal strength.
    /// </summary>
    internal class Comms_SignalStrengthReqPtMsgV1 : Comms_PassthroughMsg
    {
        private const byte MESSAGE_VERSION = 1;

        #region Constructors
        /// <summary>
        /// Constructor used when reading the raw data.
        /// </summary>
        /// <param name="data"></param>
        public Comms_SignalStrengthReqPtMsgV1(System.Byte[] data)
            : base(data)
        {
        }

        /// <summary>
        /// Constructor used when creating the message.
        /// </summary>
        public Comms_SignalStrengthReqPtMsgV1()
            : base(null)
        {
            // A header-only request: 254, type 2, version 1, with no payload.
            System.IO.MemoryStream ms = new System.IO.MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);

            w.Write((byte)254);
            w.Write((byte)2);
            w.Write(MESSAGE_VERSION);
            this.RawData = ms.ToArray();
        }
        #endregion
        #region ToString override
        /// <summary>
        /// ToString override.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return "Comms_SignalStrengthReqPtMsgV1";
        }
        #endregion
    }
}
