/*
 * Encodes and decodes a playback request that picks a start time, a channel and a speed fraction.
 * The constructor always writes the full layout: mode byte, big-endian 16-bit year, five
 * single-byte date and time parts, channel, speed numerator and speed denominator. ReadData reads
 * the date and later fields only when the mode is On; for other modes it puts fixed defaults in
 * their place, so any time bytes a sender includes are ignored.
 */
using System;
using System.IO;
using System.Net;

namespace Melledor.StreamingServer.CommsMessages.VB20
{
    class Comms_SetPlaybackReqVB20MsgV1 : Comms_VB20Msg
    {
        #region Constructors

        private const byte MESSAGE_VERSION = 1;

        public Comms_SetPlaybackReqVB20MsgV1(byte[] data) : base(data) { }
        public Comms_SetPlaybackReqVB20MsgV1(PlaybackMode playbackMode, short year, byte month, byte day, byte hour, byte minute, byte second, byte channelId, byte speedNumerator, byte speedDenominator, UInt16 messageId) : base(null)
        {
            PlaybackMode = playbackMode;
            Year = year;
            Month = month;
            Day = day;
            Hour = hour;
            Minute = minute;
            Second = second;
            ChannelId = channelId;
            SpeedNumerator = speedNumerator;
            SpeedDenominator = speedDenominator;

            MemoryStream outStream = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(outStream);
            bw.Write((byte)50);
            bw.Write((byte)26); // Message Type Code
            bw.Write(MESSAGE_VERSION);
            bw.Write((ushort)IPAddress.HostToNetworkOrder((short)messageId));
            bw.Write((byte)playbackMode);
            // The year uses the short overload of HostToNetworkOrder, so 0x0102 goes out as bytes
            // 01 02.
            bw.Write(IPAddress.HostToNetworkOrder(year));
            bw.Write(month);
            bw.Write(day);
            bw.Write(hour);
            bw.Write(minute);
            bw.Write(second);
            bw.Write(channelId);
            bw.Write(speedNumerator);
            bw.Write(speedDenominator);

            RawData = outStream.ToArray();
        }

        #endregion

        #region Public properties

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

        protected override void  ReadData()
        {
            BinaryReader sr = new BinaryReader(new MemoryStream(RawData, 5, RawData.Length - 5));

            PlaybackMode = (PlaybackMode)sr.ReadByte();

            // Fields after the mode are read only in the On case. The year is two bytes wide, and
            // the five parts after it are one byte each.
            if (PlaybackMode == PlaybackMode.On)
            {
                Year = IPAddress.NetworkToHostOrder(sr.ReadInt16());
                Month = sr.ReadByte();
                Day = sr.ReadByte();
                Hour = sr.ReadByte();
                Minute = sr.ReadByte();
                Second = sr.ReadByte();
                // Each trailing byte is checked on its own. A message that ends after the seconds
                // gives channel 0 and speed 1/1. One that ends after the channel keeps that
                // channel and gives speed 1/1.
                ChannelId = (byte)(sr.BaseStream.Position < sr.BaseStream.Length ? sr.ReadByte() : 0);
                SpeedNumerator = (byte)(sr.BaseStream.Position < sr.BaseStream.Length ? sr.ReadByte() : 1);
                SpeedDenominator = (byte)(sr.BaseStream.Position < sr.BaseStream.Length ? sr.ReadByte() : 1);
            }
            else
            {
                // Modes other than On take the parts of DateTime.MinValue: year 1, month 1, day 1
                // and 00:00:00. They also get channel 0 and speed 1/1, the same defaults used when
                // trailing bytes are missing.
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

        public override string ToString()
        {
            // The output is zero-padded with the day first, so the defaults for a non-On mode
            // print as 01/01/0001 00:00:00.
            return $"{nameof(Comms_SetPlaybackReqVB20MsgV1)}: {nameof(PlaybackMode)}={PlaybackMode} DateTime={Day:00}/{Month:00}/{Year:0000} {Hour:00}:{Minute:00}:{Second:00} ChannelId={ChannelId} Speed={SpeedNumerator}/{SpeedDenominator}";
        }
        #endregion
    }
}
