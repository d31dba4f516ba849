/*
 * Serializes and parses the list of streams, each with a name, a source and an online flag. The
 * list constructor writes RawData, and ReadData rebuilds Streams from RawData after its first
 * byte, the message type. The main count is a single byte, so at most 255 streams go in the main
 * section. Any further streams go in a trailing section with a four-byte count. Each section lists
 * all names and sources first, then one online byte per stream in the same order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace Melledor.StreamingServer.CommsMessages.Client
{
    /// <summary>
    /// Holds one stream's name, source and online flag. ReadData creates each entry with Online
    /// false and sets the flag afterwards if the flag bytes are present.
    /// </summary>
    public class StreamStatus
    {
        public StreamStatus(string name, string source, bool online)
        {
            Name = name;
            Source = source;
            Online = online;
        }

        public string Name { get; set; }
        public string Source { get; set; }
        public bool Online { get; set; }
    }

    class Comms_AvailableStreamsMsg : Comms_CommsMsg
    {
        public Comms_AvailableStreamsMsg(byte[] data) : base(data) { }
        /// <summary>
        /// Name and Source must be non-null. Their character counts are written as the lengths,
        /// which match the ASCII byte counts because ASCII gives one byte per character.
        /// </summary>
        public Comms_AvailableStreamsMsg(List<StreamStatus> streams) : base((byte[])null)
        {
            Streams = streams;

            MemoryStream mem = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(mem);
            bw.Write((byte)ClientMsgType.AVAILABLE_STREAMS_MSG);
            int extra = 0;

            // Example: 300 streams give extra 45 and count 255. Streams 0 to 254 go in the main
            // section and 255 to 299 in the trailing one.
            if (Streams.Count > 255)
                extra = Streams.Count - 255;

            int count = Streams.Count - extra;


            bw.Write((byte)count);
            for (int i = 0; i < count; i++) {
                var stream = Streams[i];
                bw.Write(IPAddress.HostToNetworkOrder(stream.Name.Length));
                bw.Write(Encoding.ASCII.GetBytes(stream.Name));
                bw.Write(IPAddress.HostToNetworkOrder(stream.Source.Length));
                bw.Write(Encoding.ASCII.GetBytes(stream.Source));
            }

            for (int i = 0; i < count; i++) {
                var stream = Streams[i];
                bw.Write((byte)(stream.Online ? 1 : 0));
            }

            if (extra > 0) {
                // BinaryWriter writes this count in little-endian order, without
                // HostToNetworkOrder as the string lengths get; ReadData reads it back the same
                // way.
                bw.Write(extra);

                //write the names
                for (int i = 0; i < extra; i++) {
                    var stream = Streams[i + 255];
                    bw.Write(IPAddress.HostToNetworkOrder(stream.Name.Length));
                    bw.Write(Encoding.ASCII.GetBytes (stream.Name));
                    bw.Write(IPAddress.HostToNetworkOrder(stream.Source.Length));
                    bw.Write(Encoding.ASCII.GetBytes(stream.Source));
                }

                for (int i = 0; i < extra; i++) {
                    var stream = Streams[i + 255];
                    bw.Write((byte)(stream.Online ? 1 : 0));
                }
            }

            RawData = mem.ToArray();
        }

        public List<StreamStatus> Streams { get; private set; }


        protected override void ReadData()
        {
            var mem = new MemoryStream(RawData, 1, RawData.Length - 1);
            var br = new BinaryReader(mem);
            Streams = new List<StreamStatus>();

            byte count = br.ReadByte();
            for (byte i = 0; i < count; i++) {
                int len = IPAddress.NetworkToHostOrder(br.ReadInt32());
                var name = Encoding.ASCII.GetString (br.ReadBytes(len));
                len = IPAddress.NetworkToHostOrder(br.ReadInt32());
                var source = Encoding.ASCII.GetString(br.ReadBytes(len));
                Streams.Add(new StreamStatus(name, source, false));
            }

            // The online bytes are read only if all count of them remain; otherwise every stream
            // keeps Online false.
            if (br.BaseStream.Position + count <= br.BaseStream.Length) {
                for (int i = 0; i < count; i++) {
                    Streams[i].Online = br.ReadByte() > 0;
                }
            }

            // A trailing section can exist only when the main count is exactly 255 and bytes are
            // left over.
            if (count == 255 && br.BaseStream.Position != br.BaseStream.Length) {
                // A read failure anywhere in the trailing section is swallowed. Streams already
                // added are kept, possibly with Online still false.
                try {
                    int extra = br.ReadInt32();
                    for (int i = 0; i < extra; i++) {
                        int len = IPAddress.NetworkToHostOrder(br.ReadInt32());
                        var name = Encoding.ASCII.GetString(br.ReadBytes(len));
                        len = IPAddress.NetworkToHostOrder(br.ReadInt32());
                        var source = Encoding.ASCII.GetString(br.ReadBytes(len));
                        Streams.Add(new StreamStatus(name, source, false));
                    }

                    for (int i = 0; i < extra; i++) {
                        Streams[i + 255].Online = br.ReadByte() > 0;
                    }
                } catch (Exception) {
                    //doesn't matter
                }
            }
        }
    }
}
