/*
 * Parses a listing response made of a data file type byte and then plain ASCII listing text that
 * runs to the end of the message. The text is split into one entry per line.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
// References:
//  - http://www.c-sharpcorner.com/uploadfile/mahesh/binaryreader-binarywriter-stream-reader-and-writer-in-C-Sharp/

namespace Melledor.StreamingServer.CommsMessages.VB20
{
    class Comms_DataFileListingResVB20MsgV3 : Comms_VB20Msg
    {
        public Comms_DataFileListingResVB20MsgV3(byte[] data) : base(data) { }

        public DataFileType DataFileType { get; private set; }
        public string[] FileListing { get; private set; }
        public byte[] ListingBytes { get; private set; }

        protected override void ReadData() 
        {
            BinaryReader r = new BinaryReader(new MemoryStream(RawData, 5, (RawData.Length-5)));
            DataFileType = (DataFileType)r.ReadByte();
            ListingBytes = r.ReadBytes((int)(r.BaseStream.Length - r.BaseStream.Position));    // Read to end of Stream
            // Splitting on both CR and LF and dropping empty entries handles CRLF, LF and blank
            // lines alike. "a.dat\r\nb.dat\r\n" gives two entries, and an empty body gives none.
            string[] listing = Encoding.ASCII.GetString(ListingBytes).Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            FileListing = listing;
        }

        public override string ToString()
        {
            // The null check reports a count of 0 when FileListing has not been set.
            return string.Format("Comms_DataFileListingResVB20MsgV3: ID={0} DataFileType={1} List.Count={2}",
                                    ID, DataFileType, FileListing == null ? 0 : FileListing.Length);
        }
    }
}
