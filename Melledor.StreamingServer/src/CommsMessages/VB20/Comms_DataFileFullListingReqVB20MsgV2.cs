/*
 * Parses a request for a full data file listing. After the five header bytes it reads a big-endian
 * 32-bit length, that many ASCII stream-name bytes and a data file type byte. It then reads an
 * optional pair of 14-character timestamps and an optional camera byte. How many bytes remain
 * decides which optional fields are read, so one class covers both the short and the long form.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
// References:
//  - http://www.c-sharpcorner.com/uploadfile/mahesh/binaryreader-binarywriter-stream-reader-and-writer-in-C-Sharp/

namespace Melledor.StreamingServer.CommsMessages.VB20
{
    class Comms_DataFileFullListingReqVB20MsgV2 : Comms_VB20Msg, ISupportStreamName
    {
        public Comms_DataFileFullListingReqVB20MsgV2(byte[] data) : base(data) { }

        public string StreamName { get; private set; }
        public DataFileType DataFileType { get; private set; }
        public DateTime StartDateTime { get; private set; }
        public DateTime EndDateTime { get; private set; }
        public byte? Camera { get; private set; }

        protected override void ReadData() 
        {
            // Skips the five header bytes, so every read below starts at byte 5 of RawData.
            BinaryReader r = new BinaryReader(new MemoryStream(RawData, 5, (RawData.Length - 5)));
            Int32 streamNameLen = IPAddress.NetworkToHostOrder(r.ReadInt32());
            // A length of zero or less reads no name bytes and gives string.Empty.
            StreamName = streamNameLen > 0 ? Encoding.ASCII.GetString(r.ReadBytes(streamNameLen)) : string.Empty;
            DataFileType = (DataFileType)r.ReadByte();
            // The two dates are there only when at least 28 bytes are left; a lone byte is the camera.
            if (r.BaseStream.Length - r.BaseStream.Position >= 28)
            {
                // Each timestamp is 14 ASCII digits in day, month, year, hour, minute, second
                // order, and ParseExact throws FormatException on any other shape. With 29 bytes
                // left, both dates are read and then the camera.
                StartDateTime = DateTime.ParseExact(Encoding.ASCII.GetString(r.ReadBytes(14)), "ddMMyyyyHHmmss", null);
                EndDateTime = DateTime.ParseExact(Encoding.ASCII.GetString(r.ReadBytes(14)), "ddMMyyyyHHmmss", null);
            }
            else
            {
                // DateTime.MinValue in both properties marks that no date range was sent.
                StartDateTime = EndDateTime = DateTime.MinValue;
            }
            if (r.BaseStream.Position != r.BaseStream.Length)
            {
                // Camera stays null when nothing follows, so 0 bytes after the type byte means no
                // dates and no camera.
                Camera = r.ReadByte();
            }
        }

        public override string ToString()
        {
            return string.Format("Comms_DataFileFullListingReqVB20MsgV2: ID={0} Stream={1} DataFileType={2} StartDateTime={3} EndDateTime={4}",
                                    ID, StreamName, DataFileType, StartDateTime, EndDateTime);
        }
    }
}
