namespace Melledor.StreamingServer.CommsMessages.VB20
{
    using System;
    using System.IO;
    using System.Net;
    using System.Text;

    /// <summary>
    /// The date range and the camera are both optional. The reader decides which ones are present
    /// from how many bytes are left.
    /// </summary>
    internal class Comms_DataFileFullListingReqVB20MsgV1 : Comms_VB20Msg
    {
        private const byte MESSAGE_VERSION = 1;

        public Comms_DataFileFullListingReqVB20MsgV1(byte[] data) 
            : base(data)
        {
        }

        public Comms_DataFileFullListingReqVB20MsgV1(DataFileType dataFileType, DateTime startDateTime, DateTime endDateTime, 
            ushort messageId, byte? camera) 
            : base(null)
        {
            DataFileType = dataFileType;
            StartDateTime = startDateTime;
            EndDateTime = endDateTime;
            Camera = camera;

            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            writer.Write((byte)0x32);
            writer.Write((byte)VB20Type.DataFileFullListing);
            writer.Write((byte)MESSAGE_VERSION);
            writer.Write((ushort)IPAddress.HostToNetworkOrder((short)messageId));
            writer.Write((byte)dataFileType);
            // Both sides of this test check the start time, so the range is left out only when the
            // start is MinValue, whatever the end value is.
            if (startDateTime == DateTime.MinValue || startDateTime == DateTime.MinValue)
            {
                // No date reference given so list all files in date order
            }
            else
            {
                // Each time is written as 14 ASCII digits, day first. For example, 5 March 2021 at
                // 14:07:09 becomes "05032021140709".
                writer.Write(Encoding.ASCII.GetBytes(startDateTime.ToString("ddMMyyyyHHmmss")));
                writer.Write(Encoding.ASCII.GetBytes(endDateTime.ToString("ddMMyyyyHHmmss")));
            }
            // The camera byte is optional and goes last. If the range is left out but the camera
            // is given, the reader takes the single remaining byte as the camera.
            if (Camera.HasValue)
            {
                writer.Write(Camera.Value);
            }
            RawData = stream.ToArray();
        }

        public DataFileType DataFileType { get; private set; }
        public DateTime StartDateTime { get; private set; }
        public DateTime EndDateTime { get; private set; }
        public byte? Camera { get; private set; }

        protected override void ReadData()
        {
            BinaryReader reader = new BinaryReader(new MemoryStream(RawData, 5, RawData.Length - 5));

            DataFileType = (DataFileType)reader.ReadByte();

            // If at least 28 bytes are left after the type, they start with the two 14-byte dates
            // before a camera byte is looked for.
            if (reader.BaseStream.Length - reader.BaseStream.Position >= 28)
            {
                StartDateTime = DateTime.ParseExact(Encoding.ASCII.GetString(reader.ReadBytes(14)), "ddMMyyyyHHmmss", null);
                EndDateTime = DateTime.ParseExact(Encoding.ASCII.GetString(reader.ReadBytes(14)), "ddMMyyyyHHmmss", null);
            }
            else
            {
                // MinValue for both times means no range was sent, which matches the writer's
                // test.
                StartDateTime = EndDateTime = DateTime.MinValue;
            }

            // If a byte remains after the dates, it is the camera; otherwise Camera stays null.
            if (reader.BaseStream.Position != reader.BaseStream.Length)
            {
                Camera = reader.ReadByte();
            }
        }

        public override string ToString()
        {
            return string.Format("Comms_DataFileFullListingReqVB20MsgV1: ID={0} DataFileType={1} StartDateTime={2} EndDateTime={3}",
                ID, DataFileType, StartDateTime, EndDateTime);
        }
    }
}
