/*
 * Video recording on/off command in its first form. The constructor writes the five-byte header
 * with type code 27 and one flag byte, and On is read straight from RawData instead of being
 * parsed into a field.
 */
using System;
using System.IO;
using System.Net;

namespace Melledor.StreamingServer.CommsMessages.VB20
{
    class Comms_SetVideoRecordingVB20MsgV1 : Comms_VB20Msg
    {
        private const byte MESSAGE_VERSION = 1;

        #region Constructors

        public Comms_SetVideoRecordingVB20MsgV1(byte[] data) : base(data) { }

        public Comms_SetVideoRecordingVB20MsgV1(bool on, UInt16 id):base(null)
        {
            MemoryStream outStream = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(outStream);
            bw.Write((byte)50);
            bw.Write((byte)27); // Message Type Code
            bw.Write(MESSAGE_VERSION);
            bw.Write((ushort)IPAddress.HostToNetworkOrder((short)id));
            bw.Write((byte)(on? 1: 0));
            RawData = outStream.ToArray();
        }

        #endregion

        #region Public properties

        /// <summary>
        /// This is worked out again on each access from offset 5, and only 1 means on. A buffer
        /// shorter than six bytes makes the indexer throw.
        /// </summary>
        public bool On { get { return (RawData[5] == 1); } }

        #endregion

        #region Public methods

        public override string ToString()
        {
            return $"{nameof(Comms_SetVideoRecordingVB20MsgV1)}: ID={ID}, {nameof(On)}={On}";  
        }

        #endregion
    }
}
