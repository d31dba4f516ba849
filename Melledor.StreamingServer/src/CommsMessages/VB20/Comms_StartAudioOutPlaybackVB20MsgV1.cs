/*
 * Start-audio-output command. The constructor encodes a loop flag and a file name after a header
 * with type code 21, and ReadData decodes the same two fields from received bytes. The file name
 * has no length of its own and fills the rest of the message.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace Melledor.StreamingServer.CommsMessages.VB20
{
    class Comms_StartAudioOutPlaybackVB20MsgV1 : Comms_VB20Msg
    {
        private const byte MESSAGE_VERSION = 1;

        #region Constructors

        public Comms_StartAudioOutPlaybackVB20MsgV1(byte[] data) : base(data)
        {
        }

        public Comms_StartAudioOutPlaybackVB20MsgV1(string audioFileName, bool loop, ushort messageId):base(null)
        {
            AudioFileName = audioFileName;
            Loop = loop;
            MemoryStream outStream = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(outStream);
            bw.Write((byte)50);
            bw.Write((byte)21); // Message Type Code
            bw.Write(MESSAGE_VERSION);
            bw.Write((ushort)IPAddress.HostToNetworkOrder((short)messageId));
            // Loop is written as 1 or 0, but the reader accepts any non-zero byte as true.
            bw.Write((byte)(loop? 1 : 0));
            // A null audioFileName makes GetBytes throw. An empty one gives a six-byte message:
            // the five-byte header plus the loop byte.
            bw.Write(System.Text.Encoding.ASCII.GetBytes(audioFileName));
            RawData = outStream.ToArray();
        }
        #endregion

        #region Public properties
        public string AudioFileName { get; private set; }

        public bool Loop { get; private set; }

        #endregion

        #region Protected methods

        protected override void ReadData()
        {
            BinaryReader sr = new BinaryReader(new MemoryStream(RawData, 5, RawData.Length - 5));
            Loop = sr.ReadByte() != 0;
            // Every byte left after the loop flag is taken as the name, so an empty remainder
            // decodes to an empty string.
            AudioFileName = Encoding.ASCII.GetString(sr.ReadBytes((int)(sr.BaseStream.Length - sr.BaseStream.Position)));
        }

        public override string ToString()
        {
            return $"{nameof(Comms_StartAudioOutPlaybackVB20MsgV1)}: ID={ID}, {nameof(Loop)}={Loop} {nameof(AudioFileName)}={AudioFileName}";
        }

        #endregion
    }
}
