/*
 * Parses a Jpg recording on/off request for a named stream: a big-endian Int32 name length, the
 * ASCII name, then the flag byte.
 */
using System.IO;
using System.Net;
using System.Text;

namespace Melledor.StreamingServer.CommsMessages.VB20
{
    class Comms_SetJpgRecordingVB20MsgV2 : Comms_VB20Msg, ISupportStreamName
    {
        #region Constructors

        public Comms_SetJpgRecordingVB20MsgV2(byte[] data) : base(data) { }

        #endregion

        #region Public properties

        public string StreamName { get; private set; }

        public bool On { get; private set; }

        #endregion

        #region Public methods

        protected override void ReadData()
        {
            var br = new BinaryReader(new MemoryStream(RawData, 5, RawData.Length - 5));
            var streamLength = IPAddress.NetworkToHostOrder(br.ReadInt32());
            // If the declared length is larger than the bytes left, ReadBytes returns fewer bytes
            // and the flag read that follows throws EndOfStreamException.
            StreamName = streamLength > 0 ? Encoding.ASCII.GetString(br.ReadBytes(streamLength)) : string.Empty;
            On = br.ReadByte() == 1;
        }

        public override string ToString()
        {
            return $"{nameof(Comms_SetJpgRecordingVB20MsgV2)}: ID={ID}, Stream={StreamName}, {nameof(On)}={On}";
        }

        #endregion
    }
}
