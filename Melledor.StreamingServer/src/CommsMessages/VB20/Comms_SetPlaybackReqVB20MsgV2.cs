/*
 * Decodes a playback request for a named stream. Its layout is the same mode-dependent one as the
 * first version, preceded by a big-endian, length-prefixed ASCII stream name. Only a parsing
 * constructor exists.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace Melledor.StreamingServer.CommsMessages.VB20
{
    class Comms_SetPlaybackReqVB20MsgV2 : Comms_VB20Msg, ISupportStreamName
    {
        #region Constructors

        public Comms_SetPlaybackReqVB20MsgV2(byte[] data) : base(data) { }

        #endregion

        #region Public properties

        public string StreamName { get; private set; }

        public PlaybackMode PlaybackMode { get; private set; }

        public short Year { get; private set; }

        public byte Month { get; private set; }

        public byte Day { get; private set; }

        public byte Hour { get; private set; }

        public byte Minute { get; private set; }

        public byte Second { get; private set; }

        public byte ChannelId { get; private set; }

        public byte SpeedNumerator { get; private set; }

        public byte SpeedDenominator { get; private set; }

        #endregion

        #region Protected methods

        protected override void ReadData()
        {
            var br = new BinaryReader(new MemoryStream(RawData, 5, RawData.Length - 5));
            var streamLength = IPAddress.NetworkToHostOrder(br.ReadInt32());
            // A zero or negative length gives an empty name and uses no bytes, so the mode byte is
            // read right after the length.
            StreamName = streamLength > 0 ? Encoding.ASCII.GetString(br.ReadBytes(streamLength)) : string.Empty;
            PlaybackMode = (PlaybackMode)br.ReadByte();

            // Time fields are read only for On. Any other mode leaves the bytes after it unread
            // and fills in the defaults below.
            if (PlaybackMode == PlaybackMode.On)
            {
                Year = IPAddress.NetworkToHostOrder(br.ReadInt16());
                Month = br.ReadByte();
                Day = br.ReadByte();
                Hour = br.ReadByte();
                Minute = br.ReadByte();
                Second = br.ReadByte();
                // Channel, numerator and denominator are each optional. They default to 0, 1 and 1
                // when the buffer ends before them.
                ChannelId = (byte)(br.BaseStream.Position < br.BaseStream.Length ? br.ReadByte() : 0);
                SpeedNumerator = (byte)(br.BaseStream.Position < br.BaseStream.Length ? br.ReadByte() : 1);
                SpeedDenominator = (byte)(br.BaseStream.Position < br.BaseStream.Length ? br.ReadByte() : 1);
            }
            else
            {
                // DateTime.MinValue gives year 1, month 1, day 1 and zero time, so ToString shows
                // 01/01/0001 00:00:00.
                Year = (short)DateTime.MinValue.Year;
                Month = (byte)DateTime.MinValue.Month;
                Day = (byte)DateTime.MinValue.Day;
                Hour = (byte)DateTime.MinValue.Hour;
                Minute = (byte)DateTime.MinValue.Minute;
                Second = (byte)DateTime.MinValue.Second;
                ChannelId = 0;
                SpeedNumerator = 1;
                SpeedDenominator = 1;
            }
        }

        /// <summary>
        /// Speed prints as a fraction, such as 1/2, built from the two stored bytes.
        /// </summary>
        public override string ToString()
        {
            return $"{nameof(Comms_SetPlaybackReqVB20MsgV2)}: Stream={StreamName}, {nameof(PlaybackMode)}={PlaybackMode}, DateTime={Day:00}/{Month:00}/{Year:0000} {Hour:00}:{Minute:00}:{Second:00} ChannelId={ChannelId} Speed={SpeedNumerator}/{SpeedDenominator}";
        }
        #endregion
    }
}
