/*
 * Parses a start-audio-output request for a named stream: a big-endian Int32 name length, the
 * ASCII name, a loop byte, then the file name filling the rest.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace Melledor.StreamingServer.CommsMessages.VB20
{
    class Comms_StartAudioOutPlaybackVB20MsgV2 : Comms_VB20Msg, ISupportStreamName
    {
        #region Constructors

        public Comms_StartAudioOutPlaybackVB20MsgV2(byte[] data) : base(data) { }

        #endregion

        #region Public properties

        public string StreamName { get; private set; }

        public string AudioFileName { get; private set; }

        public bool Loop { get; private set; }

        #endregion

        #region Protected methods

        protected override void ReadData()
        {
            var br = new BinaryReader(new MemoryStream(RawData, 5, RawData.Length - 5));
            var streamLength = IPAddress.NetworkToHostOrder(br.ReadInt32());
            // The name read is capped at the bytes remaining. A length that is too large takes the
            // rest of the buffer, and the loop read that follows then throws EndOfStreamException.
            StreamName = streamLength > 0 ? Encoding.ASCII.GetString(br.ReadBytes((int)Math.Min(streamLength, br.BaseStream.Length - br.BaseStream.Position))) : string.Empty;
            // Any non-zero byte means loop, matching the first version's reader.
            Loop = br.ReadByte() != 0;
            AudioFileName = Encoding.ASCII.GetString(br.ReadBytes((int)(br.BaseStream.Length - br.BaseStream.Position)));
        }

        public override string ToString()
        {
            return $"{nameof(Comms_StartAudioOutPlaybackVB20MsgV2)}: {nameof(ID)}={ID} Stream={StreamName} {nameof(Loop)}={Loop} {nameof(AudioFileName)}={AudioFileName}";
        }

        #endregion
    }
}
