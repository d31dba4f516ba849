/*
 * Turns Jpg recording on or off, built either from received bytes or from a flag and a message id.
 * The encoded message is the five-byte header with type code 5, followed by one flag byte.
 */
using System;
using System.IO;
using System.Net;

namespace Melledor.StreamingServer.CommsMessages.VB20
{
    class Comms_SetJpgRecordingVB20MsgV1 : Comms_VB20Msg
    {
        private const byte MESSAGE_VERSION = 1;

        #region Constructors

        public Comms_SetJpgRecordingVB20MsgV1(byte[] data) : base(data) { }

        public Comms_SetJpgRecordingVB20MsgV1(bool on, UInt16 id):base(null)
        {
            On = on;
            MemoryStream outStream = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(outStream);
            bw.Write((byte)50);
            bw.Write((byte)5); // Message Type Code
            bw.Write(MESSAGE_VERSION);
            // The message id is written big-endian. The short cast keeps the bit pattern, so
            // values above 32767 survive.
            bw.Write((ushort)IPAddress.HostToNetworkOrder((short)id));
            bw.Write((byte)(on ? 1 : 0));
            RawData = outStream.ToArray();
        }

        #endregion

        #region Public properties

        public bool On { get; private set; }

        #endregion

        #region Public methods

        protected override void ReadData()
        {
            BinaryReader sr = new BinaryReader(new MemoryStream(RawData, 5, RawData.Length - 5));

            // Only 1 means on; any other byte reads as off.
            On = (sr.ReadByte() == 1);
        }

        public override string ToString()
        {
            return $"{nameof(Comms_SetJpgRecordingVB20MsgV1)}: ID={ID}, {nameof(On)}={On}";
        }

        #endregion
    }
}
