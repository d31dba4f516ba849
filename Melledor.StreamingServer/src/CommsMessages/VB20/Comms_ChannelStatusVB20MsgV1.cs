/*
 * Parses a version 1 channel status message into a list of ChannelStatus values and formats them
 * for logging. After the 5-byte header comes a one-byte channel count, then one chunk per channel:
 * a big-endian 16-bit chunk length, an id byte, a name length byte, the ASCII name and a recording
 * status byte. ChannelStatus is the value type the version 2 message uses as well.
 */
namespace Melledor.StreamingServer.CommsMessages.VB20
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net;
    using System.Text;

    internal class Comms_ChannelStatusVB20MsgV1 : Comms_VB20Msg
    {
        public Comms_ChannelStatusVB20MsgV1(byte[] data) 
            : base(data) 
        { 
        }

        public List<ChannelStatus> ChannelStatusList { get; private set; }

        protected override void ReadData()
        {
            BinaryReader reader = new BinaryReader(new MemoryStream(RawData, 5, RawData.Length - 5));

            ChannelStatusList = new List<ChannelStatus>();
            // The count is a single byte, so at most 255 channels are read; a count of zero leaves
            // the list empty.
            byte channelCount = reader.ReadByte();
            for (int channelIndex = 0; channelIndex < channelCount; channelIndex++)
            {
                // The chunk length covers the bytes after itself, so a channel named "Ch1" has
                // length 6: 1 for the id, 1 for the name length, 3 for the name and 1 for the
                // status.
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
                // If the sender's chunk is longer than the fields read here, the surplus is
                // skipped so that the next chunk starts in the right place; a shorter chunk length
                // skips nothing.
                if (readLength < chunkLength)
                {
                    reader.ReadBytes(chunkLength - readLength);
                }

                ChannelStatusList.Add(new ChannelStatus(statusId, statusName, channelRecordingStatus));
            }
        }

        public override string ToString()
        {
            return string.Format("Comms_ChannelStatusVB20MsgV1: ID={0}, ChannelStatus={1}",
                ID, GetChannelStatusListString());
        }

        /// <summary>
        /// Joins channels as "id,name,status" separated by "|", with no separator before the first
        /// entry; an empty list gives an empty string.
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

    public class ChannelStatus
    {
        public ChannelStatus(byte id, string name, ChannelRecordingStatus channelRecordingStatus)
        {
            Id = id;
            Name = name;
            ChannelRecordingStatus = channelRecordingStatus;
        }

        public byte Id { get; private set; }
        public string Name { get; private set; }
        public ChannelRecordingStatus ChannelRecordingStatus { get; private set; }

        public override bool Equals(object obj)
        {
            // The exact type check means an instance never equals an object of a derived type.
            if (obj == null || obj.GetType() != GetType())
            {
                return false;
            }

            return ((ChannelStatus)obj).Id == Id && ((ChannelStatus)obj).Name == Name && ((ChannelStatus)obj).ChannelRecordingStatus == ChannelRecordingStatus;
        }

        public override int GetHashCode()
        {
            // XORs the three fields, with a null name adding 0, so equal instances hash equally,
            // as Equals requires.
            return Id ^ (Name == null ? 0 : Name.GetHashCode()) ^ ChannelRecordingStatus.GetHashCode();
        }
    }
}
