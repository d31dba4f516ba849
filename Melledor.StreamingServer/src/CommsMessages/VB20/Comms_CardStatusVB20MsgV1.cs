/*
 * Parses a version 1 card status message with no stream name: after the 5-byte header come a
 * status byte and presence flags for JPG, audio and log data, then an optional video flag.
 */
namespace Melledor.StreamingServer.CommsMessages.VB20
{
    using System.IO;

    internal class Comms_CardStatusVB20MsgV1 : Comms_VB20Msg
    {
        public Comms_CardStatusVB20MsgV1(byte[] data) 
            : base(data)
        { 
        }

        public CardStatus CardStatus { get; private set; }
        public bool JpgDataPresent { get; private set; }
        public bool AudioDataPresent { get; private set; }
        public bool VideoDataPresent { get; private set; }
        public bool LogDataPresent { get; private set; }

        protected override void ReadData()
        {
            BinaryReader reader = new BinaryReader(new MemoryStream(RawData, 5, RawData.Length - 5));

            CardStatus = (CardStatus)reader.ReadByte();
            // A flag is true only when its byte equals 1; any other value reads as false.
            JpgDataPresent = reader.ReadByte() == 1;
            AudioDataPresent = reader.ReadByte() == 1;
            LogDataPresent = reader.ReadByte() == 1;
            // The video flag is read only if a byte remains, so a shorter message leaves
            // VideoDataPresent false.
            if (reader.BaseStream.Position < reader.BaseStream.Length)
            {
                VideoDataPresent = reader.ReadByte() == 1;
            }
        }

        public override string ToString()
        {
            return string.Format("Comms_CardStatusVB20MsgV1: ID={0}, Status={1} Jpg={2} Audio={3} Log={4} Video={5}",
                ID, CardStatus, JpgDataPresent, AudioDataPresent, LogDataPresent, VideoDataPresent);
        }
    }
}
