/*
 * Carries the audio-out file listing of a named stream as a checksum plus a zipped listing, either
 * built for sending or parsed from received bytes.
 */
namespace Melledor.StreamingServer.CommsMessages.VB20
{
    /// <summary>
    /// Layout: the 5-byte header, a length-prefixed stream name, the 32-byte checksum, then the
    /// zipped listing up to the end of the data.
    /// </summary>
    internal class Comms_AudioOutFileListingResVB20MsgV2 : Comms_VB20Msg, ISupportStreamName
    {
        private const byte MESSAGE_VERSION = 2;

        public Comms_AudioOutFileListingResVB20MsgV2(byte[] data)
            : base(data)
        {
        }

        public Comms_AudioOutFileListingResVB20MsgV2(string streamName, byte[] checksumBytes, byte[] zippedBytes, ushort id)
            : base(null)
        {
            StreamName = streamName;
            ChecksumBytes = checksumBytes;
            ZippedBytes = zippedBytes;

            var writer = WriteHeader(VB20Type.AudioOutFileListing, MESSAGE_VERSION, id);
            WriteString(writer, streamName);
            // The checksum is written with no length, so checksumBytes must be exactly 32 bytes.
            // Otherwise ReadData on the receiving side splits checksum and listing in the wrong
            // place.
            writer.Write(checksumBytes);
            // A null array here makes BinaryWriter throw ArgumentNullException, as does a null
            // checksum above.
            writer.Write(zippedBytes);
            RawData = ToBytes(writer);
        }

        public string StreamName { get; private set; }
        public byte[] ChecksumBytes { get; private set; }
        public byte[] ZippedBytes { get; private set; }

        protected override void ReadData()
        {
            var reader = PayloadReader();
            StreamName = ReadString(reader);
            ChecksumBytes = reader.ReadBytes(32);
            // Everything after the checksum is the listing. A payload cut short leaves
            // ChecksumBytes under 32 bytes and ZippedBytes empty.
            ZippedBytes = reader.ReadBytes((int)(reader.BaseStream.Length - reader.BaseStream.Position));
        }

        public override string ToString()
        {
            return string.Format("Comms_AudioOutFileListingResVB20MsgV2: ID={0}, Stream={1}", ID, StreamName);
        }
    }
}
