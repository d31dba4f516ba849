using System;
using System.IO;

namespace Melledor.StreamingServer.CommsMessages.PassThrough
{
    /// <summary>
    /// Profile index change request pass through message. Requests a profile change.
    /// </summary>
    internal class Comms_ProfileChangeReqPtMsgV1 : Comms_PassthroughMsg
    {
        private const byte MESSAGE_VERSION = 1;

        #region Constructors
        /// <summary>
        /// Constructor used when reading the raw data.
        /// </summary>
        /// <param name="data"></param>
        public Comms_ProfileChangeReqPtMsgV1(System.Byte[] data)
            : base(data)
        {
        }

        /// <summary>
        /// Constructor used when creating the message.
        /// </summary>
        /// <param name="profileIndex"></param>
        public Comms_ProfileChangeReqPtMsgV1(byte profileIndex)
            : base(null)
        {

            // Gives a four-byte message: 254, type 5, version, profile index.
            System.IO.MemoryStream ms = new System.IO.MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);

            w.Write((byte)254);
            w.Write((byte)5);
            w.Write(MESSAGE_VERSION);
            w.Write(profileIndex);

            this.RawData = ms.ToArray();
        }
        #endregion
        #region Public Properties
        /// <summary>
        /// The id of the profile we want to switch to.
        /// </summary>
        public byte ProfileIndex { get { return this.RawData[3]; } }
        #endregion

        #region ToString override
        /// <summary>
        /// ToString override.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return string.Format(string.Format("Comms_ProfileChangeReqPtMsgV1: ProfileIndex={0}", this.ProfileIndex));
        }
        #endregion
    }
}
