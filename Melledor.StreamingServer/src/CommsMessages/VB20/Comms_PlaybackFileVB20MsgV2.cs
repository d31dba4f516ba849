/*
 * Builds and parses a playback file message that puts a stream name ahead of the filename. After
 * the 5-byte header come a big-endian 4-byte stream name length, the ASCII name bytes, a one-byte
 * filename length and the ASCII filename bytes. The building constructor and ReadData follow this
 * order step for step, so a change to one must be mirrored in the other.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace Melledor.StreamingServer.CommsMessages.VB20
{
    internal class Comms_PlaybackFileVB20MsgV2 : Comms_VB20Msg, ISupportStreamName
    {
        const Byte MESSAGE_VERSION = 2;

        public Comms_PlaybackFileVB20MsgV2(Byte[] data)
            : base(data)
        {
        }

        public Comms_PlaybackFileVB20MsgV2(String streamName, String filename, UInt16 messageId)
             : base(null)
        {
            StreamName = streamName;
            Filename = filename;

            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);
            bw.Write((Byte)50);     // VideoBlock message
            bw.Write((Byte)39);     // PlaybackFile message - Command ID
            bw.Write((Byte)2);      // VBVersion 2
            // The message id goes out big-endian through the Int16 cast, which keeps values above
            // 32767 intact.
            bw.Write((UInt16)IPAddress.HostToNetworkOrder((Int16)messageId));
            if (String.IsNullOrEmpty(streamName))
            {
                // Four zero bytes mark an absent or empty stream name.
                bw.Write(IPAddress.HostToNetworkOrder(0));
            }
            else
            {
                bw.Write(IPAddress.HostToNetworkOrder(streamName.Length));
                bw.Write(Encoding.ASCII.GetBytes(streamName));
            }
            if (String.IsNullOrEmpty(filename))
            {
                // A single zero byte marks an absent filename, matching the fnSize check in
                // ReadData.
                bw.Write((byte)0);
            }
            else
            {
                // The length prefix is one byte, so ReadData reads the full name back only when it
                // is at most 255 characters.
                bw.Write((byte)filename.Length);
                bw.Write(Encoding.ASCII.GetBytes(filename));
            }
            RawData = ms.ToArray();
        }

        public String StreamName { get; private set; }

        public String Filename { get; private set; }

        protected override void ReadData()
        {
            BinaryReader br = new BinaryReader(new MemoryStream(RawData, 5, RawData.Length - 5));
            // The stream name length comes first as a big-endian Int32, and a zero or negative
            // value means no name bytes follow.
            Int32 stringLen = IPAddress.NetworkToHostOrder(br.ReadInt32());
            StreamName = stringLen > 0 ? Encoding.ASCII.GetString(br.ReadBytes(stringLen)) : String.Empty;
            // The filename length byte follows directly after the stream name bytes.
            Byte fnSize = br.ReadByte();
            Filename = (fnSize > 0) ? Encoding.ASCII.GetString(br.ReadBytes((Int32)fnSize)) : String.Empty;
        }

        public override string ToString()
        {
            return String.Format("Comms_PlaybackFileVB20MsgV2: ID={0}, Stream={1}, Filename={2}", ID, StreamName, Filename);
        }
    }
}
