/*
 * Builds or parses a UDP status report: two header bytes (18 and 1), a 16-bit bandwidth word, a
 * 16-bit timestamp, then one four-byte entry per channel. The building constructor keeps the
 * passed list and writes the buffer, while ReadData appends entries to the initially empty list
 * until the buffer ends. Unlike the 32-bit fields of the encoder messages, these values are
 * written and read in BinaryWriter's little-endian order, with no network byte swapping.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Melledor.StreamingServer.CommsMessages.Encoder.UDP
{
    // I wanted clients that don't support bandwidth changes to use this message so I could require sending the status report
    // this can be sent on original v1.3.0.0 files.
    internal class Comms_UdpStatusReportMsg : Comms_UdpProtocolMsg
    {
        public Comms_UdpStatusReportMsg(byte[] data)
            : base(data)
        {
        }

        public Comms_UdpStatusReportMsg(UInt16 bandwidth, UInt16 timestamp, List<UdpChannelStatus> statuses)
            : base(null)
        {
            Statuses = statuses;
            Bandwidth = bandwidth;
            Timestamp = timestamp;

            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);

            w.Write((byte)18);// passthrough
            // The UDP-supported message labels this second header byte as version; ReadData skips
            // both header bytes.
            w.Write((byte)1);

            w.Write(bandwidth); // channel state in hight byte 16 chanels at 4 bits states
            w.Write(timestamp);
            // Each entry is a channel byte, a 16-bit timestamp and a sequence byte, so two
            // channels give 2 + 2 + 2 + 4 + 4 = 14 bytes.
            for (int i = 0; i < statuses.Count; i++)
            {
                w.Write(statuses[i].ChannelNo);
                w.Write(statuses[i].Timestamp);
                w.Write(statuses[i].SequenceNo);
            }

            RawData = ms.ToArray();
        }

        public UInt16 Bandwidth { get; private set; }

        public UInt16 Timestamp { get; private set; }

        /// <summary>
        /// Received messages start from this empty list. The building constructor replaces it with
        /// the caller's list object, so later changes to that list show here.
        /// </summary>
        public List<UdpChannelStatus> Statuses { get; private set; } = new List<UdpChannelStatus>();

        protected override void ReadData()
        {
            var r = new BinaryReader(new MemoryStream(RawData, 2, RawData.Length - 2));

            Bandwidth = r.ReadUInt16();

            Timestamp = r.ReadUInt16();

            // Entries are read back to back until the end, so the entry count follows from the
            // buffer length.
            while (r.BaseStream.Position < r.BaseStream.Length)
            {
                Statuses.Add(new UdpChannelStatus(r.ReadByte(), r.ReadUInt16(), r.ReadByte()));
            }
        }

        public override string ToString()
        {
            var statuses = new StringBuilder();
            foreach (var item in Statuses)
            {
                // The prefix is empty in both cases, so entries follow each other with no
                // separator, as in [CHANNEL=1, TS-SEQ=5-2][CHANNEL=2, TS-SEQ=6-3].
                statuses.AppendFormat("{0}[{1}]", ( statuses.Length > 0 ? "" : string.Empty), item);
            }
            // Bandwidth is printed in hex.
            return string.Format("Comms_UdpStatusReportMsg: BW={0:X} TS={1} {2}", Bandwidth, Timestamp, statuses);
        }
    }
}
