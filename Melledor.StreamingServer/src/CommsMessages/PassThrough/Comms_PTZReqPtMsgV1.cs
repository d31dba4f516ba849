using System.Collections.Generic;
using System.IO;

namespace Melledor.StreamingServer.CommsMessages.PassThrough
{
    /// <summary>
    /// PTZ specific pass through message. Sends the PTZ command to the encoder which triggers the action to zoom, focus, pan-tilt, etc.
    /// </summary>
    internal class Comms_PTZReqPtMsgV1 : Comms_PassthroughMsg
    {
        private const byte MESSAGE_VERSION = 1;

        #region Constructors
        /// <summary>
        /// Constructor used when reading the raw data.
        /// </summary>
        /// <param name="data"></param>
        public Comms_PTZReqPtMsgV1(System.Byte[] data)
            : base(data)
        {
        }

        /// <summary>
        /// Constructor used when creating the message.
        /// </summary>
        /// <param name="ptzBytes"></param>
        public Comms_PTZReqPtMsgV1(List<byte> ptzBytes)
            : base(null)
        {
            // Type 4 carries raw PTZ bytes with no length prefix. The properties below expect at
            // least three of them: a command and two arguments.
            System.IO.MemoryStream ms = new System.IO.MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);

            w.Write((byte)254);
            w.Write((byte)4);
            w.Write(MESSAGE_VERSION);
            w.Write(ptzBytes.ToArray());

            this.RawData = ms.ToArray();
        }
        #endregion
        #region Public Properties
        /// <summary>
        /// The PTZ command id.
        /// </summary>
        public PTZRequestMessageCommand Command { get { return (PTZRequestMessageCommand)this.RawData[3]; } }

        /// <summary>
        /// PTZ command argument 1
        /// </summary>
        public byte Argument1 { get { return this.RawData[4]; } }

        /// <summary>
        /// PTZ command argument 2
        /// </summary>
        public byte Argument2 { get { return this.RawData[5]; } }
        #endregion
        #region ToString override
        /// <summary>
        /// ToString override.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return string.Format(string.Format("Comms_PTZReqPtMsgV1: Command={0}, Arg1={1}, Arg2={2}", this.Command, this.Argument1, this.Argument2));
        }
        #endregion
    }
}
