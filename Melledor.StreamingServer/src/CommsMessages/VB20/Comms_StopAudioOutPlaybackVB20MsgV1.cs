/*
 * Stop-audio-output command with no payload. The builder writes only the five-byte header with
 * type code 23 and the big-endian message id, and there is no ReadData override.
 */
using System;
using System.IO;
using System.Net;

namespace Melledor.StreamingServer.CommsMessages.VB20
{
    class Comms_StopAudioOutPlaybackVB20MsgV1 : Comms_VB20Msg
    {
        private const byte MESSAGE_VERSION = 1;

        #region Constructors

        public Comms_StopAudioOutPlaybackVB20MsgV1(byte[] data) : base(data)
        {
        }

        public Comms_StopAudioOutPlaybackVB20MsgV1(UInt16 id) : base(null)
        {
            MemoryStream outStream = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(outStream);
            bw.Write((byte)50);
            bw.Write((byte)23); // Message Type Code
            bw.Write(MESSAGE_VERSION);
            // The id goes through a short round trip, so 0x0102 is written as bytes 01 02 and ids
            // above 32767 keep their bits.
            bw.Write((ushort)IPAddress.HostToNetworkOrder((short)id));
            RawData = outStream.ToArray();
        }

        #endregion

        #region Public methods

        public override string ToString()
        {
            return $"{nameof(Comms_StopAudioOutPlaybackVB20MsgV1)}: ID={ID}";
        }

        #endregion
    }
}
