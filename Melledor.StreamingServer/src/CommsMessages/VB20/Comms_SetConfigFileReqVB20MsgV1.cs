/*
 * Builds and parses a request to set a configuration file. The body holds a config file type byte,
 * a 32-byte checksum, and the configuration content filling the rest of the message. ReadData
 * splits the body by position alone, taking one byte, then 32 bytes, then everything left.
 */
using System;
using System.IO;
using System.Net;

namespace Melledor.StreamingServer.CommsMessages.VB20
{
    internal class Comms_SetConfigFileReqVB20MsgV1 : Comms_VB20Msg
    {
        const Byte MESSAGE_VERSION = 1;

        public Comms_SetConfigFileReqVB20MsgV1(Byte[] data)
            : base(data)
        {
        }

        /// <summary>
        /// checksumBytes must be exactly 32 bytes and neither array may be null, since ReadData
        /// takes a fixed 32 bytes before the config content.
        /// </summary>
        public Comms_SetConfigFileReqVB20MsgV1(ConfigFileType configFileType, Byte[] checksumBytes, Byte[] configBytes, UInt16 messageId)
            : base(null)
        {
            ConfigFileType = configFileType;
            ConfigBytes = configBytes;
            ChecksumBytes = checksumBytes;

            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);
            bw.Write((Byte)50);		        // VideoBlock message
            bw.Write((Byte)16);		        // SetConfigFile message - Command ID
            bw.Write((Byte)1);		        // Message version
            bw.Write((UInt16)IPAddress.HostToNetworkOrder((Int16)messageId));
            // The enum is written as a single byte.
            bw.Write((Byte)configFileType);
            bw.Write(checksumBytes);
            bw.Write(configBytes);
            RawData = ms.ToArray();
        }

        public ConfigFileType ConfigFileType { get; private set; }
        public Byte[] ConfigBytes { get; private set; }

        /// <summary>
        /// Kept private; only ConfigFileType and ConfigBytes are exposed.
        /// </summary>
        Byte[] ChecksumBytes { get; set; }

        protected override void ReadData()
        {
            BinaryReader br = new BinaryReader(new MemoryStream(RawData, 5, RawData.Length - 5));
            ConfigFileType = (ConfigFileType)br.ReadByte();
            ChecksumBytes = br.ReadBytes(32);
            // With a 1000-byte body after the header, ConfigBytes gets 1000 - 1 - 32 = 967 bytes.
            ConfigBytes = br.ReadBytes((int)(br.BaseStream.Length - br.BaseStream.Position));
        }

        public override string ToString()
        {
            // Shows the config length rather than its content, and 0 when ConfigBytes is null.
            return String.Format("Comms_SetConfigFileReqVB20MsgV1: ID={0} ConfigFileType={1} ConfigBytes={2}",
                ID, ConfigFileType, ConfigBytes != null ? ConfigBytes.Length : 0);
        }
    }
}
