/*
 * Builds or parses a software version message tied to a stream. The constructor writes a header
 * with type code 36 and version 2, a big-endian Int32 name length, the ASCII name, and then the
 * version text; ReadData reverses these steps. The version text has no length of its own, so it
 * must stay last.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace Melledor.StreamingServer.CommsMessages.VB20
{
    class Comms_SoftwareVersionVB20MsgV2 : Comms_VB20Msg, ISupportStreamName
    {
        private const byte MESSAGE_VERSION = 2;

        #region Constructors

        public Comms_SoftwareVersionVB20MsgV2(byte[] data) : base(data) { }

        public Comms_SoftwareVersionVB20MsgV2(string streamName, string softwareVersion, ushort messageId) : base(null)
        {
            StreamName = streamName;
            SoftwareVersion = softwareVersion;
            MemoryStream outStream = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(outStream);
            bw.Write((byte)50);
            bw.Write((byte)36); // Message Type Code
            bw.Write(MESSAGE_VERSION);
            bw.Write((ushort)IPAddress.HostToNetworkOrder((short)messageId));
            // Null and empty names both encode as length 0, which ReadData turns into an empty
            // string. A null name therefore comes back as empty.
            if (string.IsNullOrEmpty(streamName))
            {
                bw.Write(IPAddress.HostToNetworkOrder(0));
            }
            else
            {
                bw.Write(IPAddress.HostToNetworkOrder(streamName.Length));
                bw.Write(Encoding.ASCII.GetBytes(streamName));
            }
            // A null softwareVersion makes GetBytes throw. An empty one produces a message that
            // ends right after the name.
            bw.Write(Encoding.ASCII.GetBytes(softwareVersion));
            RawData = outStream.ToArray();
        }

        #endregion

        #region Public properties

        public string StreamName { get; private set; }

        public string SoftwareVersion { get; private set; }

        #endregion

        #region Public methods

        protected override void ReadData()
        {
            var br = new BinaryReader(new MemoryStream(RawData, 5, RawData.Length - 5));
            var streamLength = IPAddress.NetworkToHostOrder(br.ReadInt32());
            StreamName = streamLength > 0 ? Encoding.ASCII.GetString(br.ReadBytes(streamLength)) : string.Empty;
            // All bytes after the name are read as the version text, so the text may be empty.
            SoftwareVersion = Encoding.ASCII.GetString(br.ReadBytes((int)(br.BaseStream.Length - br.BaseStream.Position)));
        }

        public override string ToString()
        {
            return $"{nameof(Comms_SoftwareVersionVB20MsgV2)}: ID={ID}, Stream={StreamName}, {nameof(SoftwareVersion)}={SoftwareVersion}";
        }

        #endregion
    }
}
