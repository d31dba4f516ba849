/*
 * Encodes and decodes a VMD playback request: a mode byte and, for On, a big-endian 16-bit year,
 * five single-byte date and time parts, and a channel byte. The constructor writes the whole
 * layout with type code 32 whatever the mode. ReadData reads the time only when the mode is On and
 * otherwise assigns fixed defaults. Unlike the general playback request, it has no speed fraction.
 */
using System;
using System.IO;
using System.Net;

namespace Melledor.StreamingServer.CommsMessages.VB20
{
    class Comms_SetVMDPlaybackReqVB20MsgV1 : Comms_VB20Msg
    {
        #region Constructors

        private const byte MESSAGE_VERSION = 1;

        public Comms_SetVMDPlaybackReqVB20MsgV1(byte[] data) : base(data) { }

        public Comms_SetVMDPlaybackReqVB20MsgV1(PlaybackMode playbackMode, short year, byte month, byte day, byte hour, byte minute, byte second, byte channelId, UInt16 messageId) : base(null)
        {
            PlaybackMode = playbackMode;
            Year = year;
            Month = month;
            Day = day;
            Hour = hour;
            Minute = minute;
            Second = second;
            ChannelId = channelId;

            MemoryStream outStream = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(outStream);
            bw.Write((byte)50);
            bw.Write((byte)32); // Message Type Code
            bw.Write(MESSAGE_VERSION);
            // The message id is written big-endian, so 0x1234 becomes bytes 12 34.
            bw.Write((ushort)IPAddress.HostToNetworkOrder((short)messageId));
            bw.Write((byte)playbackMode);
            // HostToNetworkOrder(short) keeps the year two bytes wide and big-endian, matching
            // ReadInt16 in ReadData.
            bw.Write(IPAddress.HostToNetworkOrder(year));
            bw.Write(month);
            bw.Write(day);
            bw.Write(hour);
            bw.Write(minute);
            bw.Write(second);
            bw.Write(channelId);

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

        #endregion

        #region Protected methods

        protected override void  ReadData()
        {
            BinaryReader sr = new BinaryReader(new MemoryStream(RawData, 5, RawData.Length - 5));

            PlaybackMode = (PlaybackMode)sr.ReadByte();

            // Bytes after the mode are used only for On; other modes skip them entirely.
            if (PlaybackMode == PlaybackMode.On)
            {
                Year = IPAddress.NetworkToHostOrder(sr.ReadInt16());
                Month = sr.ReadByte();
                Day = sr.ReadByte();
                Hour = sr.ReadByte();
                Minute = sr.ReadByte();
                Second = sr.ReadByte();
                // The channel byte is optional. If the message ends after the seconds, ChannelId
                // is 0.
                ChannelId = (byte)(sr.BaseStream.Position < sr.BaseStream.Length ? sr.ReadByte() : 0);
            }
            else
            {
                // Modes other than On take the parts of DateTime.MinValue: year 1, month 1, day 1
                // and 00:00:00, with channel 0.
                Year = (short)DateTime.MinValue.Year;
                Month = (byte)DateTime.MinValue.Month;
                Day = (byte)DateTime.MinValue.Day;
                Hour = (byte)DateTime.MinValue.Hour;
                Minute = (byte)DateTime.MinValue.Minute;
                Second = (byte)DateTime.MinValue.Second;
                ChannelId = 0;
            }
        }

        public override string ToString()
        {
            // Fields are zero-padded with the day first, so a Year of 7 prints as 0007.
            return $"SetVMDPlaybackReqVB20MsgV1: {nameof(PlaybackMode)}={PlaybackMode} DateTime={Day:00}/{Month:00}/{Year:0000} {Hour:00}:{Minute:00}:{Second:00} ChannelId={ChannelId}";
        }
        #endregion
    }
}
