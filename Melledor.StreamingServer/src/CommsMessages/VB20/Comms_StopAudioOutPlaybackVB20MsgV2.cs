/*
 * Parses a stop-audio-output request whose only payload is a big-endian, length-prefixed ASCII
 * stream name.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace Melledor.StreamingServer.CommsMessages.VB20
{
    class Comms_StopAudioOutPlaybackVB20MsgV2 : Comms_VB20Msg, ISupportStreamName
    {
        #region Constructors

        public Comms_StopAudioOutPlaybackVB20MsgV2(byte[] data) : base(data)
        {
        }

        #endregion

        #region Public properties
        public string StreamName { get; private set; }

        #endregion

        #region Protected methods

        protected override void ReadData()
        {
            var br = new BinaryReader(new MemoryStream(RawData, 5, RawData.Length - 5));
            var streamLength = IPAddress.NetworkToHostOrder(br.ReadInt32());
            // Math.Min caps the read at the bytes left, so a length larger than the payload gives
            // only the name bytes present. A zero or negative length gives an empty name.
            StreamName = streamLength > 0 ? Encoding.ASCII.GetString(br.ReadBytes((int)Math.Min(streamLength, br.BaseStream.Length - br.BaseStream.Position))) : string.Empty;
        }
        public override string ToString()
        {
            return $"{nameof(Comms_StopAudioOutPlaybackVB20MsgV2)}: ID={ID} Stream={StreamName}";
        }

        #endregion
    }
}
