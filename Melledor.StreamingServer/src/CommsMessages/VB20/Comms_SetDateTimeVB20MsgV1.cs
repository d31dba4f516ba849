/*
 * Carries a set-date-time command in both directions: the long constructor encodes the given
 * fields into RawData, and ReadData decodes them from a received buffer. The payload is an NTP
 * flag, six single-byte date and time parts, a protocol version byte, and an ASCII encoder id with
 * a one-byte length prefix. The last two fields are optional when reading, so shorter messages
 * that omit them still parse.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace Melledor.StreamingServer.CommsMessages.VB20
{
    class Comms_SetDateTimeVB20MsgV1 : Comms_VB20Msg 
    {
        private const byte MESSAGE_VERSION = 1;

        #region Constructors

        public Comms_SetDateTimeVB20MsgV1(byte[] data) : base (data)
        {
        }

        /// <summary>
        /// The properties are set first and the same values are then serialised. RawData is built
        /// only here, so a later value given to the public EncoderId setter does not change the
        /// bytes.
        /// </summary>
        public Comms_SetDateTimeVB20MsgV1(bool useNTP, byte year, byte month, byte day, byte hour, byte minute, byte second, string encoderId, ushort messageId, byte protocolVersion = 0) : base(null)
        {
            UseNTP = useNTP;
            Year = year;
            Month = month;
            Day = day;
            Hour = hour;
            Minute = minute;
            Second = second;
            ProtocolVersion = protocolVersion;
            EncoderId = encoderId;
            MemoryStream outStream = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(outStream);
            bw.Write((byte)50);
            bw.Write((byte)17); // Message Type Code
            bw.Write(MESSAGE_VERSION);
            // The id is written big-endian through a short cast that keeps its bit pattern: 40000
            // (0x9C40) goes out as bytes 9C 40.
            bw.Write((ushort)IPAddress.HostToNetworkOrder((short)messageId));
            bw.Write((byte)(useNTP ? 1 : 0));
            bw.Write(year);
            bw.Write(month);
            bw.Write(day);
            bw.Write(hour);
            bw.Write(minute);
            bw.Write(second);
            bw.Write(protocolVersion);

            // A null encoderId makes GetBytes throw. An empty one writes a single zero length byte
            // and no text.
            byte[] encoderIdBytes = System.Text.Encoding.ASCII.GetBytes(encoderId);
            bw.Write((byte)encoderIdBytes.Length);
            bw.Write(encoderIdBytes);

            RawData = outStream.ToArray();
        }

        #endregion

        #region Public properties

        public string EncoderId { get; set; }

        public bool UseNTP { get; private set; }

        public byte Year { get; private set; }

        public byte Month { get; private set; }

        public byte Day { get; private set; }

        public byte Hour { get; private set; }

        public byte Minute { get; private set; }

        public byte Second { get; private set; }

        public byte ProtocolVersion { get; private set; }

        #endregion

        #region Public methods
        
        protected override void ReadData()
        {
            BinaryReader sr = new BinaryReader(new MemoryStream(RawData, 5, RawData.Length - 5));

            // This is set before the reads so the property is empty, not stale, when the encoder
            // id is absent and the catch below swallows the read failure.
            EncoderId = "";
            UseNTP = sr.ReadByte() == 1;
            Year = sr.ReadByte();
            Month = sr.ReadByte();
            Day = sr.ReadByte();
            Hour = sr.ReadByte();
            Minute = sr.ReadByte();
            Second = sr.ReadByte();
            try
            {
            ProtocolVersion = sr.ReadByte();
            }
            catch { /* this byte is not necessarily sent, so ignore if not sent*/ }

            try
            {
            byte EncoderIdLength = sr.ReadByte();
            byte[] EncoderIdBytes = sr.ReadBytes(EncoderIdLength);
            EncoderId = System.Text.Encoding.ASCII.GetString(EncoderIdBytes, 0, EncoderIdBytes.Length);
            }
            catch { /* incase of empty string, don't throw an exception (left like this for backward compatibility) */ }
        }

        public override string ToString()
        {
            return $"{nameof(Comms_SetDateTimeVB20MsgV1)}: ID={ID}, {nameof(UseNTP)}={UseNTP} DateTime={Day}/{Month}/{Year} {Hour}:{Minute}:{Second} {EncoderId}";
        }

        #endregion
    }
}
