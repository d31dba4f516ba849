/*
 * Builds and parses the version 2 channel status message, which is the version 1 channel list
 * preceded by a length-prefixed ASCII stream name. The sending constructor writes the header, the
 * name, a one-byte channel count and one length-prefixed chunk per channel into RawData, keeping
 * the given list as ChannelStatusList. ReadData walks the same layout from offset 5 and builds a
 * new list of ChannelStatus values.
 */
namespace Melledor.StreamingServer.CommsMessages.VB20
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net;
    using System.Text;

    internal class Comms_ChannelStatusVB20MsgV2 : Comms_VB20Msg, ISupportStreamName
    {
        private const byte MESSAGE_VERSION = 2;

        public Comms_ChannelStatusVB20MsgV2(byte[] data) 
            : base(data)
        { 
        }

        public Comms_ChannelStatusVB20MsgV2(string streamName, List<ChannelStatus> channelStatusList, ushort messageId) 
            : base(null)
        {
            StreamName = streamName;
            // The caller's list is stored by reference, so ChannelStatusList here is that same
            // list object.
            ChannelStatusList = channelStatusList;

            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            writer.Write((byte)0x32);
            writer.Write((byte)VB20Type.ChannelStatus);
            writer.Write((byte)MESSAGE_VERSION);
            writer.Write((ushort)IPAddress.HostToNetworkOrder((short)messageId));

            if (string.IsNullOrEmpty(streamName))
            {
                writer.Write(IPAddress.HostToNetworkOrder(0));
            }
            else
            {
                writer.Write(IPAddress.HostToNetworkOrder(streamName.Length));
                writer.Write(Encoding.ASCII.GetBytes(streamName));
            }

            // The count is written as a single byte, matching the reader's one-byte count.
            writer.Write((byte)channelStatusList.Count);
            for (int channelIndex = 0; channelIndex < channelStatusList.Count; channelIndex++)
            {
                byte channelStatusLength = Math.Min((byte)channelStatusList[channelIndex].Name.Length, System.Byte.MaxValue);
                // The chunk length excludes its own two bytes: 2 for the id and name-length bytes,
                // plus the name, plus 1 for the status; e.g. a 4-character name gives 7.
                writer.Write((short)IPAddress.HostToNetworkOrder((short)(2 + channelStatusLength + sizeof(byte))));
                writer.Write(channelStatusList[channelIndex].Id);
                writer.Write(channelStatusLength);
                // Only channelStatusLength characters of the name are sent, so the bytes written
                // agree with the length byte just before them.
                writer.Write(Encoding.ASCII.GetBytes(channelStatusList[channelIndex].Name.Substring(0, channelStatusLength)));
                writer.Write((byte)channelStatusList[channelIndex].ChannelRecordingStatus);
            }
            RawData = stream.ToArray();
        }

        public string StreamName { get; private set; }
        public List<ChannelStatus> ChannelStatusList { get; private set; }

        protected override void ReadData()
        {
            BinaryReader reader = new BinaryReader(new MemoryStream(RawData, 5, RawData.Length - 5));

            int streamNameLength = IPAddress.NetworkToHostOrder(reader.ReadInt32());
            StreamName = streamNameLength > 0 ? Encoding.ASCII.GetString(reader.ReadBytes(streamNameLength)) 
                : string.Empty;

            ChannelStatusList = new List<ChannelStatus>();
            byte channelCount = reader.ReadByte();
            // Each chunk is read as id, name length, name and status, counting the bytes consumed
            // so they can be compared with the chunk length.
            for (int channelIndex = 0; channelIndex < channelCount; channelIndex++)
            {
                short chunkLength = IPAddress.NetworkToHostOrder(reader.ReadInt16());
                int readLength = 0;
                byte statusId = reader.ReadByte();
                readLength += sizeof(byte);
                byte statusNameLength = reader.ReadByte();
                readLength += sizeof(byte);
                string statusName = Encoding.ASCII.GetString(reader.ReadBytes(statusNameLength));
                readLength += statusNameLength;
                ChannelRecordingStatus channelRecordingStatus = (ChannelRecordingStatus)Enum.ToObject(typeof(ChannelRecordingStatus), reader.ReadByte());
                readLength += sizeof(byte);
                // Extra bytes that a sender appends to a chunk are skipped, so the following chunk
                // is read from its own start.
                if (readLength < chunkLength)
                {
                    reader.ReadBytes(chunkLength - readLength);
                }

                ChannelStatusList.Add(new ChannelStatus(statusId, statusName, channelRecordingStatus));
            }
        }

        public override string ToString()
        {
            return string.Format("Comms_ChannelStatusVB20MsgV2: ID={0}, Stream={1}, ChannelStatus={2}", 
                ID, StreamName, GetChannelStatusListString());
        }

        /// <summary>
        /// Produces "id,name,status" entries joined by "|" for ToString, where status is the enum's
        /// text; e.g. two channels give two such entries with one "|" between them.
        /// </summary>
        private string GetChannelStatusListString()
        {
            StringBuilder builder = new StringBuilder();
            for (int channelIndex = 0; channelIndex < ChannelStatusList.Count; channelIndex++)
            {
                if (channelIndex != 0)
                {
                    builder.Append("|");
                }
                builder.Append(ChannelStatusList[channelIndex].Id);
                builder.Append(",");
                builder.Append(ChannelStatusList[channelIndex].Name);
                builder.Append(",");
                builder.Append(ChannelStatusList[channelIndex].ChannelRecordingStatus);
            }
            return builder.ToString();
        }
    }
}
