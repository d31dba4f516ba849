/*
 * Builds and parses the pass-through message that carries a stream name and an encoder type. The
 * writing constructor stores both properties and serializes them into RawData behind a three-byte
 * header. ReadData reverses this, starting at RAW_DATA_OFFSET_INTO_PASSTHROUGH_DATA, so both sides
 * must keep the same field order: a big-endian name length, the ASCII name, then one encoder-type
 * byte.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace Melledor.StreamingServer.CommsMessages.PassThrough
{
    /// <summary>
    /// Sent by the encoder to notify the server of the encoder type it is using
    /// </summary>
    internal class Comms_EncoderTypePtMsgV1 : Comms_PassthroughMsg
    {
        private const byte MESSAGE_VERSION = 1;

        #region Constructor(s)
        public Comms_EncoderTypePtMsgV1(System.Byte[] data)
            : base(data)
        {
        }

        public Comms_EncoderTypePtMsgV1(string streamName, EncoderType encoderType)
            : base(null)
        {
            this.StreamName = streamName;
            this.EncoderType = encoderType;

            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);

            // Header bytes: 254, then the pass-through type that PassthroughType reads back at
            // index 1, then the version that Version reads at index 2, so the body starts at
            // offset 3.
            w.Write((byte)254);
            w.Write((byte)10);
            w.Write(MESSAGE_VERSION);

            if (string.IsNullOrEmpty(streamName))
            {
                // A null or empty name is sent as length 0 (four zero bytes) with no text, and
                // ReadData turns it back into string.Empty rather than null.
                w.Write(IPAddress.HostToNetworkOrder(0));
            }
            else
            {
                // HostToNetworkOrder makes BinaryWriter's little-endian Int32 come out big-endian
                // on a little-endian host, so a 5-character name is prefixed with 00 00 00 05.
                w.Write(IPAddress.HostToNetworkOrder(streamName.Length));
                w.Write(Encoding.ASCII.GetBytes(streamName));
            }

            // The enum is narrowed to a single byte, which ReadData casts back after the name.
            w.Write((byte)encoderType);

            this.RawData = ms.ToArray();
        }
        #endregion

        #region Public Properties
        public string StreamName { get; private set; }
        public EncoderType EncoderType { get; private set; }
        #endregion

        #region Protected Methods
        protected override void ReadData()
        {
            BinaryReader reader = new BinaryReader(new MemoryStream(this.RawData, RAW_DATA_OFFSET_INTO_PASSTHROUGH_DATA, this.RawData.Length - RAW_DATA_OFFSET_INTO_PASSTHROUGH_DATA));

            // Read name
            int length = IPAddress.NetworkToHostOrder(reader.ReadInt32());
            this.StreamName = length > 0 ? Encoding.ASCII.GetString(reader.ReadBytes(length)) : string.Empty;

            // Read encoder type
            this.EncoderType = (EncoderType)reader.ReadByte();
        }
        #endregion

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder("Comms_EncoderTypePtMsgV1");
            sb.AppendFormat(": Version({0})", this.Version);
            sb.AppendFormat(", Stream({0})", string.IsNullOrEmpty(this.StreamName) ? string.Empty : this.StreamName);
            sb.AppendFormat(", EncoderType({0})", this.EncoderType);

            return sb.ToString();
        }
    }
}
