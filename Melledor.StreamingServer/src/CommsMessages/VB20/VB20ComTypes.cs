/*
 * Decodes and encodes fixed-layout binary messages, one class per command and layout version.
 * Every message starts with a five-byte header kept in RawData: a constant byte, the command type,
 * the version and a two-byte message ID. Received bytes go to the base type, and each ReadData
 * override reads the payload from offset 5 into properties. Outgoing messages come from
 * constructors that pass null to the base and build RawData with a BinaryWriter. Multi-byte
 * integers are big-endian on the wire, and most V2 layouts put a four-byte length-prefixed ASCII
 * stream name right after the header. HistoricEventInformationV1 is separate: it round-trips one
 * event as a pipe-delimited text line.
 */
using System;
using System.Linq;
using System.Text;

namespace Melledor.StreamingServer.CommsMessages.VB20
{
    /// <summary>
    /// Parses a payload made of one flag byte followed by ASCII text that runs to the end of the
    /// buffer.
    /// </summary>
    class Comms_DateTimeResVB20MsgV1 : Comms_VB20Msg
    {
        public Comms_DateTimeResVB20MsgV1(byte[] data)
            : base(data)
        {
        }

        public Boolean NTPServerUsed { get; private set; }
        public String DateString { get; private set; }

        protected override void ReadData()
        {
            // The MemoryStream views RawData from index 5, so Position 0 is the first payload byte
            // and Length is the payload size. A RawData shorter than five bytes makes the count
            // negative, and this constructor throws.
            var Reader = new System.IO.BinaryReader(new System.IO.MemoryStream(RawData, 5, RawData.Length - 5));
            // Any non-zero byte counts as true, not just 1.
            NTPServerUsed = (Reader.ReadByte() != 0);
            System.Text.ASCIIEncoding AEnc = new System.Text.ASCIIEncoding();
            // Length minus Position is every byte left, so DateString takes the whole tail with no
            // terminator or length prefix. An empty tail gives an empty string.
            DateString = AEnc.GetString(Reader.ReadBytes((Int32)(Reader.BaseStream.Length - Reader.BaseStream.Position)));
        }

        public override string ToString()
        {
            return String.Format("Comms_DateTimeResVB20MsgV1: ID={0}, NTPServerUsed={1}, DateString={2}", ID, NTPServerUsed, DateString);
        }

    }

    /// <summary>
    /// Same payload as V1, but with a length-prefixed stream name ahead of the flag byte.
    /// </summary>
    internal class Comms_DateTimeResVB20MsgV2 : Comms_VB20Msg, ISupportStreamName
    {
        public Comms_DateTimeResVB20MsgV2(byte[] data)
            : base(data)
        {
        }

        public Boolean NTPServerUsed { get; private set; }
        public String DateString { get; private set; }

        public String StreamName { get; private set; }


        
        protected override void ReadData()
        {
            var Reader = new System.IO.BinaryReader(new System.IO.MemoryStream(RawData, 5, RawData.Length - 5));
            // BinaryReader reads little-endian, so on a little-endian host NetworkToHostOrder
            // turns the big-endian wire value into the real count. For example, bytes 00 00 00 05
            // followed by "CAM01" give length 5 and StreamName "CAM01".
            int length = System.Net.IPAddress.NetworkToHostOrder(Reader.ReadInt32());
            // A zero or negative length gives an empty name without consuming more bytes. A length
            // past the end makes ReadBytes return only what is left, and the next ReadByte then
            // throws EndOfStreamException.
            StreamName = length > 0 ? System.Text.Encoding.ASCII.GetString(Reader.ReadBytes(length)) : string.Empty;

            NTPServerUsed = (Reader.ReadByte() != 0);
            System.Text.ASCIIEncoding AEnc = new System.Text.ASCIIEncoding();
            DateString = AEnc.GetString(Reader.ReadBytes((Int32)(Reader.BaseStream.Length - Reader.BaseStream.Position)));
        }

        public override string ToString()
        {
            return String.Format("Comms_DateTimeResVB20MsgV2: ID={0}, Stream={1}, NTPServerUsed={2}, DateString={3}", ID, StreamName, NTPServerUsed, DateString);
        }

    }
    /// <summary>
    /// Payload: a seven-byte timestamp, a length-prefixed filter string, then a length-prefixed
    /// stream name.
    /// </summary>
    internal class Comms_DeleteTriggeredEventsVB20MsgV1 : Comms_VB20Msg, ISupportStreamName
    {
        public Comms_DeleteTriggeredEventsVB20MsgV1(byte[] data)
            : base(data)
        {
        }


        public DateTime EventsOlder { get; private set; }
        public String FilterString { get; private set; }
        public String StreamName { get; private set; }


        protected override void ReadData()
        {
            var Reader = new System.IO.BinaryReader(new System.IO.MemoryStream(RawData, 5, RawData.Length - 5));
            // Seven bytes are read: a big-endian two-byte year, then single bytes for month, day,
            // hour, minute and second. The DateTime constructor throws ArgumentOutOfRangeException
            // for an out-of-range part such as month 0, so a malformed payload fails here before
            // either string is read. The result has Kind Unspecified.
            EventsOlder = new DateTime(System.Net.IPAddress.NetworkToHostOrder(Reader.ReadInt16()),
                                        (int)Reader.ReadByte(),
                                        (int)Reader.ReadByte(),
                                        (int)Reader.ReadByte(),
                                        (int)Reader.ReadByte(),
                                        (int)Reader.ReadByte());

            // Unlike most V2 classes here, the stream name comes last, after the filter. Both
            // strings use the same four-byte big-endian length prefix.
            int length = System.Net.IPAddress.NetworkToHostOrder(Reader.ReadInt32());
            FilterString = length > 0 ? System.Text.Encoding.ASCII.GetString(Reader.ReadBytes(length)) : string.Empty;

            length = System.Net.IPAddress.NetworkToHostOrder(Reader.ReadInt32());
            StreamName = length > 0 ? System.Text.Encoding.ASCII.GetString(Reader.ReadBytes(length)) : string.Empty;
        }
    }

    /// <summary>
    /// V1 eject has no payload, so there is no ReadData override and only the header fields apply.
    /// </summary>
    internal class Comms_EjectCardVB20MsgV1 : Comms_VB20Msg
    {
        private const byte MESSAGE_VERSION = 1;

        public Comms_EjectCardVB20MsgV1(byte[] data)
            : base(data)
        {
        }

        /// <summary>
        /// Builds a header-only message of exactly five bytes. It passes null to the base because
        /// there are no received bytes to hand over.
        /// </summary>
        public Comms_EjectCardVB20MsgV1(ushort id) : base(null)
        {
            var ms = new System.IO.MemoryStream();
            var writer = new System.IO.BinaryWriter(ms);
            writer.Write((byte)50); // Constant “32”
            writer.Write((byte)7); // Command type “7” for Eject card
            writer.Write(MESSAGE_VERSION); // Message version “1”
            // The ID is cast to Int16 first, which keeps the bits. For example, 40000 becomes
            // -25536 (0x9C40). The swap and BinaryWriter's little-endian write then put 9C, then
            // 40 on the wire, high byte first.
            writer.Write((ushort)System.Net.IPAddress.HostToNetworkOrder((Int16)id)); // Communications Message ID to identify request
            // RawData is assigned only once the buffer is complete, and ToArray copies exactly the
            // bytes written.
            RawData = ms.ToArray();
        }

        public override string ToString()
        {
            return String.Format("Comms_EjectCardVB20MsgV1: ID={0}", ID);
        }

    }

    /// <summary>
    /// The V2 eject payload is only the length-prefixed stream name.
    /// </summary>
    internal class Comms_EjectCardVB20MsgV2 : Comms_VB20Msg, ISupportStreamName
    {

        public Comms_EjectCardVB20MsgV2(byte[] data)
            : base(data)
        {
        }

        public String StreamName { get; private set; }

        protected override void ReadData()
        {
            // Any bytes after the stream name are ignored.
            var Reader = new System.IO.BinaryReader(new System.IO.MemoryStream(RawData, 5, RawData.Length - 5));
            int length = System.Net.IPAddress.NetworkToHostOrder(Reader.ReadInt32());
            StreamName = length > 0 ? System.Text.Encoding.ASCII.GetString(Reader.ReadBytes(length)) : string.Empty;
        }

        public override string ToString()
        {
            return string.Format("Comms_EjectCardVB20MsgV2: ID={0} Stream={1}", ID, StreamName);
        }

    }

    /// <summary>
    /// V1 freeze request: the payload is a single byte at index 5.
    /// </summary>
    internal class Comms_FreezeBufferReqVB20MsgV1 : Comms_VB20Msg
    {
        private const byte MESSAGE_VERSION = 1;

        public Comms_FreezeBufferReqVB20MsgV1(byte[] data)
            : base(data)
        {
        }

        public Comms_FreezeBufferReqVB20MsgV1(byte value,
                                              ushort messageId) : base(null)
        {
            var ms = new System.IO.MemoryStream();
            var writer = new System.IO.BinaryWriter(ms);
            writer.Write((byte)50); // Constant “32”
            writer.Write((byte)34); // Command type “34” for Freeze Buffer
            writer.Write(MESSAGE_VERSION); // Message version “1”
            writer.Write((ushort)System.Net.IPAddress.HostToNetworkOrder((Int16)messageId)); // Communications Message ID to identify request
            // Lands at index 5, right after the header, which is where the Value property reads it
            // back.
            writer.Write((byte)value);
            RawData = ms.ToArray();
        }


        public byte Value
        {
            // Read straight from RawData, so this works for both received and locally built
            // messages. It throws IndexOutOfRangeException if the message holds only the header.
            get { return RawData[5]; }
        }

        public override string ToString()
        {
            return string.Format("Comms_FreezeBufferReqVB20MsgV1: ID={0} Value={1}", ID, Value);
        }

    }

    /// <summary>
    /// V2 freeze request: the stream name comes first, then the value byte.
    /// </summary>
    internal class Comms_FreezeBufferReqVB20MsgV2 : Comms_VB20Msg, ISupportStreamName
    {

        public Comms_FreezeBufferReqVB20MsgV2(byte[] data)
            : base(data)
        {
        }

        public String StreamName { get; private set; }
        /// <summary>
        /// Set only by ReadData, since this class has no building constructor.
        /// </summary>
        public byte Value { get; private set; }

        protected override void ReadData()
        {
            var Reader = new System.IO.BinaryReader(new System.IO.MemoryStream(RawData, 5, RawData.Length - 5));
            int length = System.Net.IPAddress.NetworkToHostOrder(Reader.ReadInt32());
            StreamName = length > 0 ? System.Text.Encoding.ASCII.GetString(Reader.ReadBytes(length)) : string.Empty;

            this.Value = Reader.ReadByte();
        }
    }

    /// <summary>
    /// V1 freeze response: the same single payload byte as the V1 request, read directly from
    /// RawData.
    /// </summary>
    internal class Comms_FreezeBufferResVB20MsgV1 : Comms_VB20Msg
    {
        public Comms_FreezeBufferResVB20MsgV1(byte[] data)
            : base(data)
        {
        }

        public byte Value
        {
            get { return RawData[5]; }
        }

        public override string ToString()
        {
            return string.Format("Comms_FreezeBufferResVB20MsgV1: ID={0} Value={1}", ID, Value);
        }
    }

    /// <summary>
    /// V2 freeze response, which can be built from values or parsed from bytes; both paths use the
    /// same layout.
    /// </summary>
    internal class Comms_FreezeBufferResVB20MsgV2 : Comms_VB20Msg, ISupportStreamName
    {
        private const byte MESSAGE_VERSION = 2;

        public Comms_FreezeBufferResVB20MsgV2(byte[] data)
            : base(data)
        {
        }

        public Comms_FreezeBufferResVB20MsgV2(string streamName,
                                              byte value,
                                              ushort messageId) : base(null)
        {
            // Properties are set directly because this constructor builds RawData rather than
            // parsing it.
            this.StreamName = streamName;
            this.Value = value;

            var ms = new System.IO.MemoryStream();
            var writer = new System.IO.BinaryWriter(ms);
            writer.Write((byte)50); // Constant “32”
            writer.Write((byte)34); // Command type “34” for Freeze Buffer
            writer.Write(MESSAGE_VERSION); // Message version “2”
            writer.Write((ushort)System.Net.IPAddress.HostToNetworkOrder((Int16)messageId)); // Communications Message ID to identify request

            // Null and empty both produce a zero length with no name bytes. ReadData decodes that
            // back as string.Empty, never null.
            if (string.IsNullOrEmpty(streamName))
            {
                writer.Write(System.Net.IPAddress.HostToNetworkOrder((int)0));
            }
            else
            {
                // The prefix is the character count. ASCII encoding writes one byte per character,
                // so it matches the byte count. With the default .NET ASCII encoding, non-ASCII
                // characters become '?' but still take one byte.
                writer.Write(System.Net.IPAddress.HostToNetworkOrder((int)streamName.Length));

                // Convert the string, that is stored as UTF-16 internally by .NET, to ASCII
                writer.Write(System.Text.ASCIIEncoding.ASCII.GetBytes(streamName));
            }

            // Follows the name directly, so its offset depends on the name length. That is why V2
            // reads it through the reader rather than at a fixed index.
            writer.Write((byte)value);
            RawData = ms.ToArray();
        }


        public String StreamName { get; private set; }
        public byte Value { get; private set; }

        protected override void ReadData()
        {
            var Reader = new System.IO.BinaryReader(new System.IO.MemoryStream(RawData, 5, RawData.Length - 5));
            int length = System.Net.IPAddress.NetworkToHostOrder(Reader.ReadInt32());
            StreamName = length > 0 ? System.Text.Encoding.ASCII.GetString(Reader.ReadBytes(length)) : string.Empty;

            // Read after the name, mirroring the constructor's write order.
            this.Value = Reader.ReadByte();
        }

        public override string ToString()
        {
            return string.Format("Comms_FreezeBufferResVB20MsgV2: ID={0}  Stream={1} Value={2}", ID, this.StreamName, Value);
        }
    }
   
    /// <summary>
    /// V1 config file request: the payload is a single config-type byte at index 5.
    /// </summary>
    internal class Comms_GetConfigFileReqVB20MsgV1 : Comms_VB20Msg
    {
        private const byte MESSAGE_VERSION = 1;

        public Comms_GetConfigFileReqVB20MsgV1(byte[] data)
            : base(data)
        {
        }

        public Comms_GetConfigFileReqVB20MsgV1(ConfigFileType configFileType) : base (null)
        {
            var ms = new System.IO.MemoryStream();
            var writer = new System.IO.BinaryWriter(ms);
            writer.Write((byte)50); // Constant “32”
            writer.Write((byte)15); // Command type “15” for Get Config File
            writer.Write(MESSAGE_VERSION); // Message version “1”
            // 0xFFFF has the same bytes in either byte order, so no swap is needed here.
            writer.Write((ushort)UInt16.MaxValue); // MessageId not currently used
            writer.Write((byte)configFileType);
            RawData = ms.ToArray();
        }

        public ConfigFileType ConfigFileType
        {
            // The cast is unchecked, so any byte yields an enum value even if that value is not
            // defined.
            get { return (ConfigFileType)RawData[5]; }
        }

        public override string ToString()
        {
            return string.Format("Comms_GetConfigFileReqVB20MsgV1: ID={0} ConfigFileType={1}", ID, ConfigFileType);
        }

    }
    /// <summary>
    /// V2 config request: the stream name comes first, then the config-type byte.
    /// </summary>
    internal class Comms_GetConfigFileReqVB20MsgV2 : Comms_VB20Msg, ISupportStreamName
    {
        public Comms_GetConfigFileReqVB20MsgV2(byte[] data)
            : base(data)
        {
        }

        public String StreamName { get; private set; }
        public ConfigFileType ConfigFileType { get; private set; }

        protected override void ReadData()
        {
            var Reader = new System.IO.BinaryReader(new System.IO.MemoryStream(RawData, 5, RawData.Length - 5));
            int length = System.Net.IPAddress.NetworkToHostOrder(Reader.ReadInt32());
            StreamName = length > 0 ? System.Text.Encoding.ASCII.GetString(Reader.ReadBytes(length)) : string.Empty;

            this.ConfigFileType = (ConfigFileType)Reader.ReadByte();
        }

        public override string ToString()
        {
            return string.Format("Comms_GetConfigFileReqVB20MsgV2: ID={0} Stream={1} ConfigFileType={2}", ID, StreamName, ConfigFileType);
        }

    }

    /// <summary>
    /// V1 config file response: one type byte, a 32-byte checksum, then the config bytes filling
    /// the rest of the message.
    /// </summary>
    internal class Comms_GetConfigFileResVB20MsgV1 : Comms_VB20Msg
    {
        private const byte MESSAGE_VERSION = 1;

        public Comms_GetConfigFileResVB20MsgV1(byte[] data)
            : base(data)
        {
        }

        public Comms_GetConfigFileResVB20MsgV1(ConfigFileType configFileType,
                                               byte[] checksumBytes,
                                               byte[] configBytes,
                                               ushort messageId) : base(null)
        {
            this.ConfigFileType = configFileType;
            this.ConfigBytes = configBytes;
            this.ChecksumBytes = checksumBytes;

            var ms = new System.IO.MemoryStream();
            var writer = new System.IO.BinaryWriter(ms);
            writer.Write((byte)50); // Constant “32”
            writer.Write((byte)15); // Command type “15” for Get Config File
            writer.Write(MESSAGE_VERSION); // Message version “1”
            writer.Write((ushort)System.Net.IPAddress.HostToNetworkOrder((Int16)messageId)); // Communications Message ID to identify request
            writer.Write((byte)configFileType);
            // ReadData takes exactly 32 bytes here, so checksumBytes must be 32 bytes long to
            // decode the same way. A null array makes BinaryWriter throw ArgumentNullException.
            writer.Write(checksumBytes);
            // There is no length prefix, so the config bytes must stay last; the reader takes
            // everything that remains.
            writer.Write(configBytes);
            RawData = ms.ToArray();
        }

        public ConfigFileType ConfigFileType { get; private set; }
        public Byte[] ConfigBytes { get; private set; }
        public Byte[] ChecksumBytes { get; private set; }


        protected override void ReadData()
        {
            var Reader = new System.IO.BinaryReader(new System.IO.MemoryStream(RawData, 5, RawData.Length - 5));
            this.ConfigFileType = (ConfigFileType)Reader.ReadByte();
            // If fewer than 32 bytes remain, ReadBytes returns a shorter array and ConfigBytes
            // ends up empty.
            this.ChecksumBytes = Reader.ReadBytes(32);
            // Takes every byte left after the checksum; an empty array if nothing remains.
            this.ConfigBytes = Reader.ReadBytes((int)(Reader.BaseStream.Length - Reader.BaseStream.Position));
        }

        public override string ToString()
        {
            // Logs only the config length, not its content, and shows 0 when ConfigBytes was never
            // set.
            return string.Format("Comms_GetConfigFileResVB20MsgV1: ID={0} ConfigFileType={1} ConfigBytes={2}", ID, this.ConfigFileType, ConfigBytes != null ? ConfigBytes.Length : 0);
        }

    }
    /// <summary>
    /// Same as V1, with the length-prefixed stream name inserted before the type byte.
    /// </summary>
    internal class Comms_GetConfigFileResVB20MsgV2 : Comms_VB20Msg, ISupportStreamName
    {
        private const byte MESSAGE_VERSION = 2;

        public Comms_GetConfigFileResVB20MsgV2(byte[] data)
            : base(data)
        {
        }

        public Comms_GetConfigFileResVB20MsgV2(string streamName,
                                               ConfigFileType configFileType,
                                               byte[] checksumBytes,
                                               byte[] configBytes,
                                               ushort messageId) : base(null)
        {
            this.StreamName = streamName;
            this.ConfigFileType = configFileType;
            this.ConfigBytes = configBytes;
            this.ChecksumBytes = checksumBytes;

            var ms = new System.IO.MemoryStream();
            var writer = new System.IO.BinaryWriter(ms);
            writer.Write((byte)50); // Constant “32”
            writer.Write((byte)15); // Command type “15” for Get Config File
            writer.Write(MESSAGE_VERSION); // Message version “2”
            writer.Write((ushort)System.Net.IPAddress.HostToNetworkOrder((Int16)messageId)); // Communications Message ID to identify request

            if (string.IsNullOrEmpty(streamName))
            {
                writer.Write(System.Net.IPAddress.HostToNetworkOrder((int)0));
            }
            else
            {
                writer.Write(System.Net.IPAddress.HostToNetworkOrder((int)streamName.Length));

                // Convert the string, that is stored as UTF-16 internally by .NET, to ASCII
                writer.Write(System.Text.ASCIIEncoding.ASCII.GetBytes(streamName));
            }

            // Type, checksum and config follow the name in the same order as V1, so the 32-byte
            // checksum rule applies here as well.
            writer.Write((byte)configFileType);
            writer.Write(checksumBytes);
            writer.Write(configBytes);
            RawData = ms.ToArray();
        }


        public String StreamName { get; private set; }
        public ConfigFileType ConfigFileType { get; private set; }
        public Byte[] ConfigBytes { get; private set; }
        byte[] ChecksumBytes { get; set; }


        protected override void ReadData()
        {
            var Reader = new System.IO.BinaryReader(new System.IO.MemoryStream(RawData, 5, RawData.Length - 5));
            int length = System.Net.IPAddress.NetworkToHostOrder(Reader.ReadInt32());
            StreamName = length > 0 ? System.Text.Encoding.ASCII.GetString(Reader.ReadBytes(length)) : string.Empty;

            this.ConfigFileType = (ConfigFileType)Reader.ReadByte();
            this.ChecksumBytes = Reader.ReadBytes(32);
            // Takes every byte left after the name, type and checksum.
            this.ConfigBytes = Reader.ReadBytes((int)(Reader.BaseStream.Length - Reader.BaseStream.Position));
        }

        public override string ToString()
        {
            return string.Format("Comms_GetConfigFileResVB20MsgV2: ID={0} Stream={1} ConfigFileType={2} ConfigBytes={3}",
                                 ID, this.StreamName, this.ConfigFileType, ConfigBytes != null ? ConfigBytes.Length : 0);
        }

    }

    /// <summary>
    /// V1 GPS status: the whole payload is ASCII text with no length prefix.
    /// </summary>
    internal class Comms_GPSStatusVB20MsgV1 : Comms_VB20Msg
    {
        public Comms_GPSStatusVB20MsgV1(byte[] data)
            : base(data)
        {
        }

        public String Status { get; private set; }

        protected override void ReadData()
        {
            var Reader = new System.IO.BinaryReader(new System.IO.MemoryStream(RawData, 5, RawData.Length - 5));
            System.Text.ASCIIEncoding AEnc = new System.Text.ASCIIEncoding();
            Status = AEnc.GetString(Reader.ReadBytes((Int32)(Reader.BaseStream.Length - Reader.BaseStream.Position)));
        }

    }
    /// <summary>
    /// V2 GPS status: a length-prefixed stream name, then status text running to the end.
    /// </summary>
    internal class Comms_GPSStatusVB20MsgV2 : Comms_VB20Msg, ISupportStreamName
    {
        private const byte MESSAGE_VERSION = 2;

        public Comms_GPSStatusVB20MsgV2(byte[] data)
            : base(data)
        {
        }

        public Comms_GPSStatusVB20MsgV2(string streamName,
                                       string status,
                                       ushort messageId) : base(null)
        {
            this.StreamName = streamName;
            this.Status = status;

            var ms = new System.IO.MemoryStream();
            var writer = new System.IO.BinaryWriter(ms);
            writer.Write((byte)50); // Constant “32”
            writer.Write((byte)11); // Command type “11” for GPS Status
            writer.Write(MESSAGE_VERSION); // Message version “2”
            writer.Write((ushort)System.Net.IPAddress.HostToNetworkOrder((Int16)messageId)); // Communications Message ID to identify request

            if (string.IsNullOrEmpty(streamName))
            {
                writer.Write(System.Net.IPAddress.HostToNetworkOrder((int)0));
            }
            else
            {
                writer.Write(System.Net.IPAddress.HostToNetworkOrder((int)streamName.Length));

                // Convert the string, that is stored as UTF-16 internally by .NET, to ASCII
                writer.Write(System.Text.ASCIIEncoding.ASCII.GetBytes(streamName));
            }

            // Status has no length prefix, so it must be the final field; ReadData takes
            // everything after the name. A null status makes GetBytes throw ArgumentNullException.
            writer.Write(ASCIIEncoding.ASCII.GetBytes(status));
            RawData = ms.ToArray();
        }


        public String StreamName { get; private set; }
        public String Status { get; private set; }


        protected override void ReadData()
        {
            var Reader = new System.IO.BinaryReader(new System.IO.MemoryStream(RawData, 5, RawData.Length - 5));
            int length = System.Net.IPAddress.NetworkToHostOrder(Reader.ReadInt32());
            StreamName = length > 0 ? System.Text.Encoding.ASCII.GetString(Reader.ReadBytes(length)) : string.Empty;

            System.Text.ASCIIEncoding AEnc = new System.Text.ASCIIEncoding();
            Status = AEnc.GetString(Reader.ReadBytes((Int32)(Reader.BaseStream.Length - Reader.BaseStream.Position)));
        }

        public override string ToString()
        {
            // Trim removes surrounding whitespace for the log line only; the Status property keeps
            // it.
            return string.Format("Comms_GPSStatusVB20MsgV2: ID={0}, Stream={1}, Status={2}", ID, this.StreamName, this.Status.Trim());
        }
    }
    /// <summary>
    /// Payload: start and end timestamps of seven bytes each, then length-prefixed filter and
    /// stream name strings.
    /// </summary>
    internal class Comms_HistoricEventsReqVB20MsgV1 : Comms_VB20Msg, ISupportStreamName
    {
        public Comms_HistoricEventsReqVB20MsgV1(byte[] data)
            : base(data)
        {
        }


        public DateTime StartOfRequest { get; private set; }
        public DateTime EndOfRequest { get; private set; }
        public String FilterString { get; private set; }
        public String StreamName { get; private set; }


        protected override void ReadData()
        {
            var Reader = new System.IO.BinaryReader(new System.IO.MemoryStream(RawData, 5, RawData.Length - 5));
            StartOfRequest = new DateTime(System.Net.IPAddress.NetworkToHostOrder(Reader.ReadInt16()),
                                        (int)Reader.ReadByte(),
                                        (int)Reader.ReadByte(),
                                        (int)Reader.ReadByte(),
                                        (int)Reader.ReadByte(),
                                        (int)Reader.ReadByte());

            // Same seven-byte layout, read immediately after the start timestamp. No check is made
            // that the end comes after the start.
            EndOfRequest = new DateTime(System.Net.IPAddress.NetworkToHostOrder(Reader.ReadInt16()),
                                        (int)Reader.ReadByte(),
                                        (int)Reader.ReadByte(),
                                        (int)Reader.ReadByte(),
                                        (int)Reader.ReadByte(),
                                        (int)Reader.ReadByte());
            int length = System.Net.IPAddress.NetworkToHostOrder(Reader.ReadInt32());
            FilterString = length > 0 ? System.Text.Encoding.ASCII.GetString(Reader.ReadBytes(length)) : string.Empty;

            length = System.Net.IPAddress.NetworkToHostOrder(Reader.ReadInt32());
            StreamName = length > 0 ? System.Text.Encoding.ASCII.GetString(Reader.ReadBytes(length)) : string.Empty;
        }
    }


    /// <summary>
    /// Holds one event and converts it to and from a single pipe-separated text line.
    /// </summary>
    public class HistoricEventInformationV1
    {
        /// <summary>
        /// The text fields start as empty strings, so the getters return non-null values even
        /// before any setter runs.
        /// </summary>
        String _source = "";
        String _info = "";
        String _infoData = "";
        int _dlsOffset = 0;
        /// <summary>
        /// The UTC offset and daylight-saving offset have no public setters; only ParseTextData
        /// changes them.
        /// </summary>
        TimeSpan _localOffsetToUTC = new TimeSpan(0, 0, 0);

        /// <summary>
        /// Used both to write and to ParseExact the timestamp, so the two must stay the same
        /// pattern.
        /// </summary>
        const String DATE_TIME_FORMAT = "yyyyMMdd-HHmmss";

        public DateTime EventTime { get; set; }
        public Melledor.StreamingServer.CommsMessages.VB20.TriggeredEventTypes EventType { get; set; }
        public String Source
        {
            get { return _source; }
            // Removes '|' because it separates fields in GetTextData; a pipe left in Source would
            // shift every later field on parse. A null value throws NullReferenceException.
            set { this._source = value.Replace("|", ""); }
        }
        public String Info
        {
            get { return _info; }
            set { this._info = value.Replace("|", ""); }
        }
        public String InfoData
        {
            get { return _infoData; }
            set { _infoData = value.Replace("|", ""); }
        }
        public TimeSpan LocalOffsetToUTC
        {
            get { return _localOffsetToUTC; }
        }
        public int DayLightSavingOffset
        {
            get { return _dlsOffset; }
        }
        public String InfoDataDisplay
        {
            // Used for display only; the stored InfoData keeps its form-feeds.
            get { return InfoData.Replace("\f", "   "); }    // 12 (0x0C) is a form-feed character, so swap it with something meaningful for the diagnostics list.
        }
     
        public String EventData
        {
            // Display text only, with labels; it is not in the layout that ParseTextData reads.
            get { return String.Format("{0}  Source: {1}  Value: {2}  Data: {3}", EventType.ToString(), Source, Info, InfoData); }
        }

        public String FullEventString
        {
            // Uses a different date pattern from DATE_TIME_FORMAT, so this string cannot be fed
            // back to ParseTextData.
            get { return String.Format("{0} {1}", EventTime.ToString("dd-MM-yyyy_HH-mm-ss"), EventData); }
        }


        public String GetTextData()
        {
            // Produces "<yyyyMMdd-HHmmss>|<type number>|<source>|<info>|<infodata>|<h>:<m>,<dls>".
            // EventType is written as an integer so ParseTextData can int.TryParse it back. An
            // offset of minus 5 h 30 min has Hours -5 and Minutes -30, giving "-5:-30".
            String text = String.Format("{0}|{1}|{2}|{3}|{4}|{5},{6}",
                                                EventTime.ToString(DATE_TIME_FORMAT),
                                                ((int)EventType).ToString(),
                                                Source,
                                                Info,
                                                InfoData,
                                                String.Format("{0}:{1}", LocalOffsetToUTC.Hours, LocalOffsetToUTC.Minutes),  // Avoid using TimeSpan.ToString().  Some begin with "-", so if we split the string by ":" we get unexpected values.
                                                DayLightSavingOffset);
            return text;
        }

        /// <summary>
        /// Resets the fields, then fills them field by field from a line. Any exception stops
        /// parsing silently, and the fields already parsed are kept.
        /// </summary>
        public void ParseTextData(String text)
        {
            // Resetting first means an empty, short or failing line does not keep values from a
            // previous parse.
            EventTime = DateTime.MinValue;
            EventType = TriggeredEventTypes.Unknown;
            Source = "";
            Info = "";
            _localOffsetToUTC = new TimeSpan(0, 0, 0);
            _dlsOffset = 0;
            try
            {
                // If text is null or empty, do nothing.
                if (text == null || text.Length == 0)
                {
                    return;
                }

                // Strips CR and LF so a line read with its terminator still parses, most of all
                // the trailing daylight-saving number.
                text = text.Replace("\n", "");
                text = text.Replace("\r", "");

                // Split always returns at least one element, so the event-time step below always
                // runs for non-empty text.
                String[] bits = text.Split('|');

                // Event Time
                if (bits.Length > 0)
                {
                    System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.InvariantCulture;
                    // ParseExact throws on any deviation from the pattern. The catch then leaves
                    // EventTime at MinValue and every later field at its reset value.
                    EventTime = DateTime.ParseExact(bits[0], DATE_TIME_FORMAT, culture);
                }

                // Event Type
                if (bits.Length > 1)
                {
                    int iType = 0;
                    // A non-numeric type keeps Unknown. A numeric one is cast without checking
                    // that it is a defined member.
                    if (int.TryParse(bits[1], out iType))
                    {
                        EventType = (TriggeredEventTypes)iType;
                    }
                }

                // Source
                if (bits.Length > 2)
                {
                    Source = bits[2];
                }

                // Event Info
                if (bits.Length > 3)
                {
                    Info = bits[3];
                }

                // Event Info Data
                if (bits.Length > 4)
                {
                    InfoData = bits[4];
                }

                //System Timezone
                if (bits.Length > 5)
                {
                    // For example, "-5:-30,1" splits into "-5:-30" for the offset and "1" for the
                    // daylight-saving value.
                    String[] timezoneInfo = bits[5].Split(',');
                    if (timezoneInfo.Length > 0)
                    {
                        // "-5:-30" becomes TimeSpan(-5, -30, 0), which is minus 5.5 hours.
                        _localOffsetToUTC = ParseTimeOffset(timezoneInfo[0]);
                    }
                    if (timezoneInfo.Length > 1)
                    {
                        // If parsing fails, TryParse writes 0 into the field.
                        int.TryParse(timezoneInfo[1], out _dlsOffset);
                    }
                }
                // If the timezone was not present, derive it from the event time's offset to UTC.
                else
                {
                    // Applies to lines with five or fewer fields. EventTime from ParseExact has
                    // Kind Unspecified, and ToUniversalTime treats that as local time. The
                    // difference is therefore this machine's UTC offset at that moment, for
                    // example one hour on a UTC+1 host.
                    _localOffsetToUTC = EventTime - EventTime.ToUniversalTime();
                }
            }
            catch (Exception)
            {

            }
        }

        // Valid input format is {-/+}hh:mm
        private TimeSpan ParseTimeOffset(String input)
        {
            // Each component is parsed with its own sign. "-5:-30" gives minus 5.5 hours, but
            // "-05:30" would give -5 h + 30 min = minus 4.5 hours. GetTextData writes the first
            // form.
            String[] components = input.Split(':');
            if (components.Length == 0)
            {
                return new TimeSpan(0, 0, 0);
            }
            else if (components.Length == 1)
            {
                int hours = 0;
                // A single component is taken as hours. "+2" parses to 2 hours, and unparsable
                // text gives 0.
                int.TryParse(components[0], out hours);
                return new TimeSpan(hours, 0, 0);
            }
            else
            {
                int hours = 0;
                int.TryParse(components[0], out hours);

                int minutes = 0;
                // Any components after the second are ignored. An unparsable minutes part counts
                // as 0.
                int.TryParse(components[1], out minutes);
                return new TimeSpan(hours, minutes, 0);
            }
        }

    }

    /// <summary>
    /// Reads only the length-prefixed stream name; any bytes after it are not parsed here.
    /// </summary>
    internal class Comms_HistoricEventsResVB20MsgV1 : Comms_VB20Msg, ISupportStreamName
    {
        public Comms_HistoricEventsResVB20MsgV1(byte[] data)
            : base(data)
        {
        }

        public string StreamName { get; private set; }

        protected override void ReadData()
        {
            var Reader = new System.IO.BinaryReader(new System.IO.MemoryStream(RawData, 5, RawData.Length - 5));
            int length = System.Net.IPAddress.NetworkToHostOrder(Reader.ReadInt32());
            this.StreamName = length > 0 ? System.Text.Encoding.ASCII.GetString(Reader.ReadBytes(length)) : string.Empty;
        }
    }

    /// <summary>
    /// V1 IP address: the whole payload is ASCII text.
    /// </summary>
    internal class Comms_IPAddressVB20MsgV1 : Comms_VB20Msg
    {
        public Comms_IPAddressVB20MsgV1(byte[] data)
            : base(data)
        {
        }

        public String Address { get; private set; }

        protected override void ReadData()
        {
            var Reader = new System.IO.BinaryReader(new System.IO.MemoryStream(RawData, 5, RawData.Length - 5));
            System.Text.ASCIIEncoding AEnc = new System.Text.ASCIIEncoding();
            Address = AEnc.GetString(Reader.ReadBytes((Int32)(Reader.BaseStream.Length - Reader.BaseStream.Position)));
        }

        public override string ToString()
        {
            return String.Format("Comms_IPAddressVB20MsgV1: ID={0}, Address={1}", ID, Address);
        }

    }

    /// <summary>
    /// V2 IP address: a length-prefixed stream name, then address text running to the end of the
    /// message.
    /// </summary>
    internal class Comms_IPAddressVB20MsgV2 : Comms_VB20Msg, ISupportStreamName
    {
        private const byte MESSAGE_VERSION = 2;

        public Comms_IPAddressVB20MsgV2(byte[] data)
            : base(data)
        {
        }

        public Comms_IPAddressVB20MsgV2(string streamName,
                                       string address,
                                       ushort messageId) : base(null)
        {
            this.StreamName = streamName;
            this.Address = address;

            var ms = new System.IO.MemoryStream();
            var writer = new System.IO.BinaryWriter(ms);
            writer.Write((byte)50); // Constant “32”
            writer.Write((byte)37); // Command type “37” for IP Address
            writer.Write(MESSAGE_VERSION); // Message version “2”
            writer.Write((ushort)System.Net.IPAddress.HostToNetworkOrder((Int16)messageId)); // Communications Message ID to identify request

            if (string.IsNullOrEmpty(streamName))
            {
                writer.Write(System.Net.IPAddress.HostToNetworkOrder((int)0));
            }
            else
            {
                writer.Write(System.Net.IPAddress.HostToNetworkOrder((int)streamName.Length));

                // Convert the string, that is stored as UTF-16 internally by .NET, to ASCII
                writer.Write(System.Text.ASCIIEncoding.ASCII.GetBytes(streamName));
            }

            // The address has no length prefix and must stay last; a null address makes GetBytes
            // throw.
            writer.Write(ASCIIEncoding.ASCII.GetBytes(address));
            RawData = ms.ToArray();
        }


        public String StreamName { get; private set; }
        public String Address { get; private set; }


        protected override void ReadData()
        {
            var Reader = new System.IO.BinaryReader(new System.IO.MemoryStream(RawData, 5, RawData.Length - 5));
            int length = System.Net.IPAddress.NetworkToHostOrder(Reader.ReadInt32());
            StreamName = length > 0 ? System.Text.Encoding.ASCII.GetString(Reader.ReadBytes(length)) : string.Empty;

            System.Text.ASCIIEncoding AEnc = new System.Text.ASCIIEncoding();
            Address = AEnc.GetString(Reader.ReadBytes((Int32)(Reader.BaseStream.Length - Reader.BaseStream.Position)));
        }

        public override string ToString()
        {
            return String.Format("Comms_IPAddressVB20MsgV2: ID={0}, Stream={1}, Address={2}", ID, this.StreamName, this.Address);
        }

    }

    /// <summary>
    /// V1 JPG recording status: one status byte at index 5.
    /// </summary>
    internal class Comms_JpgRecordingStatusVB20MsgV1 : Comms_VB20Msg
    {
        public Comms_JpgRecordingStatusVB20MsgV1(byte[] data)
            : base(data)
        {
        }

        public JpgRecordingStatus JpgRecordingStatus
        {
            // The cast is unchecked. It throws IndexOutOfRangeException when the message is only a
            // header.
            get { return (JpgRecordingStatus)RawData[5]; }
        }

        public override string ToString()
        {
            return String.Format("Comms_JpgRecordingStatusVB20MsgV1: ID={0}, JpgRecordingStatus={1}", ID, JpgRecordingStatus);
        }
    }

    /// <summary>
    /// V2 JPG recording status: the stream name comes first, then the status byte.
    /// </summary>
    internal class Comms_JpgRecordingStatusVB20MsgV2 : Comms_VB20Msg, ISupportStreamName
    {
        private const byte MESSAGE_VERSION = 2;

        public Comms_JpgRecordingStatusVB20MsgV2(byte[] data)
            : base(data)
        {
        }

        public Comms_JpgRecordingStatusVB20MsgV2(string streamName,
                                                 JpgRecordingStatus status,
                                                 ushort id) : base(null)
        {
            this.StreamName = streamName;
            this.JpgRecordingStatus = status;

            var ms = new System.IO.MemoryStream();
            var writer = new System.IO.BinaryWriter(ms);
            writer.Write((byte)50); // Constant “32”
            writer.Write((byte)6); // Command type “6” for Jpg Recording Status
            writer.Write(MESSAGE_VERSION); // Message version “2”
            writer.Write((ushort)System.Net.IPAddress.HostToNetworkOrder((Int16)id)); // Communications Message ID to identify request

            if (string.IsNullOrEmpty(streamName))
            {
                writer.Write(System.Net.IPAddress.HostToNetworkOrder((int)0));
            }
            else
            {
                writer.Write(System.Net.IPAddress.HostToNetworkOrder((int)streamName.Length));

                // Convert the string, that is stored as UTF-16 internally by .NET, to ASCII
                writer.Write(System.Text.ASCIIEncoding.ASCII.GetBytes(streamName));
            }

            // Written after the name, matching the read order in ReadData.
            writer.Write((byte)status); 
            RawData = ms.ToArray();
        }

        public String StreamName { get; private set; }
        public JpgRecordingStatus JpgRecordingStatus { get; private set; }

        protected override void ReadData()
        {
            var Reader = new System.IO.BinaryReader(new System.IO.MemoryStream(RawData, 5, RawData.Length - 5));
            int length = System.Net.IPAddress.NetworkToHostOrder(Reader.ReadInt32());
            StreamName = length > 0 ? System.Text.Encoding.ASCII.GetString(Reader.ReadBytes(length)) : string.Empty;

            JpgRecordingStatus = (JpgRecordingStatus)Reader.ReadByte();
        }

        public override string ToString()
        {
            return String.Format("Comms_JpgRecordingStatusVB20MsgV2: ID={0}, Stream={1}, JpgRecordingStatus={2}", ID, StreamName, JpgRecordingStatus);
        }
    }

    /// <summary>
    /// Builder only: there is no ReadData override or properties, so an instance made from received
    /// bytes exposes nothing beyond the base type.
    /// </summary>
    internal class Comms_MobileApplicationConfigMsgV1 : Comms_VB20Msg
    {
        private const byte MESSAGE_VERSION = 1;
        public Comms_MobileApplicationConfigMsgV1(byte[] data) : base(data)
        {
        }

        public Comms_MobileApplicationConfigMsgV1(string configurationData,
                                                  ushort messageId) : base(null)
        {
            var ms = new System.IO.MemoryStream();
            var writer = new System.IO.BinaryWriter(ms);
            writer.Write((byte)50); // Constant “32”
            writer.Write((byte)47); // Command type “47” for Mobile Application Config
            writer.Write(MESSAGE_VERSION);
            writer.Write((ushort)System.Net.IPAddress.HostToNetworkOrder((Int16)messageId));    // Communications Message ID to identify request

            // Null or empty data gives a zero length with no bytes after it, the same convention
            // the stream-name fields use.
            if (string.IsNullOrEmpty(configurationData))
            {
                writer.Write(System.Net.IPAddress.HostToNetworkOrder((int)0));
            }
            else
            {
                // The character count equals the ASCII byte count, since each character is encoded
                // as one byte.
                writer.Write(System.Net.IPAddress.HostToNetworkOrder((int)configurationData.Length));

                // Convert the string, that is stored as UTF-16 internally by .NET, to ASCII
                var configurationBytes = System.Text.ASCIIEncoding.ASCII.GetBytes(configurationData);
                writer.Write(configurationBytes);
            }

            RawData = ms.ToArray();
        }
    }

    /// <summary>
    /// V1 network status: the whole payload is ASCII text.
    /// </summary>
    internal class Comms_NetworkStatusVB20MsgV1 : Comms_VB20Msg
    {
        public Comms_NetworkStatusVB20MsgV1(byte[] data)
            : base(data)
        {
        }


        public String Status
        {
            get
            {
                // Decoded again from RawData on every access with a new reader; nothing is cached,
                // so each call costs a fresh decode.
                var Reader = new System.IO.BinaryReader(new System.IO.MemoryStream(RawData, 5, RawData.Length - 5));

                System.Text.ASCIIEncoding AEnc = new System.Text.ASCIIEncoding();
                return AEnc.GetString(Reader.ReadBytes((Int32)(Reader.BaseStream.Length - Reader.BaseStream.Position)));

            }
        }

        public override string ToString()
        {
            return String.Format("Comms_NetworkStatusVB20MsgV1: ID={0}, Status={1}", ID, Status);
        }

    }
}
