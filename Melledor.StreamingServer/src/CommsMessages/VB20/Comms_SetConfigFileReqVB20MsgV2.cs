/*
 * Parses a set-config-file request from received bytes into read-only properties: a
 * length-prefixed stream name, a config file type byte, a 32-byte checksum, then the config
 * content. Only a parsing constructor exists, so these values come solely from ReadData.
 */
using System.IO;
using System.Net;
using System.Text;

namespace Melledor.StreamingServer.CommsMessages.VB20
{
    class Comms_SetConfigFileReqVB20MsgV2 : Comms_VB20Msg, ISupportStreamName
    {
        #region Constructors

        public Comms_SetConfigFileReqVB20MsgV2(byte[] data) : base(data) { }

        #endregion

        #region Public properties

        public string StreamName { get; private set; }

        public ConfigFileType ConfigFileType { get; private set; }

        public byte[] ConfigBytes { get; private set; }

        public byte[] ChecksumBytes { get; private set; }

        #endregion

        #region Public methods

        protected override void ReadData()
        {
            var br = new BinaryReader(new MemoryStream(RawData, 5, RawData.Length - 5));
            // The name length is a big-endian Int32, so bytes 00 00 00 04 mean four name bytes
            // follow. Zero or a negative value leaves StreamName empty and reads nothing.
            var streamLength = IPAddress.NetworkToHostOrder(br.ReadInt32());
            StreamName = streamLength > 0 ? Encoding.ASCII.GetString(br.ReadBytes(streamLength)) : string.Empty;
            ConfigFileType = (ConfigFileType)br.ReadByte();
            ChecksumBytes = br.ReadBytes(32);
            // Everything after the checksum is the config content. It has no length of its own, so
            // it must stay the last field.
            ConfigBytes = br.ReadBytes((int)(br.BaseStream.Length - br.BaseStream.Position));
        }

        public override string ToString()
        {
            return $"{nameof(Comms_SetConfigFileReqVB20MsgV2)}: ID={ID}  Stream={StreamName} {nameof(ConfigFileType)}={ConfigFileType} {nameof(ConfigBytes)}={(ConfigBytes != null ? ConfigBytes.Length : 0)}";
        }

        #endregion
    }
}
