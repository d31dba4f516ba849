/*
 * Builds a cancel-download message for sending, or wraps received bytes through the base class;
 * the sending constructor writes the whole message into RawData.
 */
namespace Melledor.StreamingServer.CommsMessages.VB20
{
    using System.IO;
    using System.Net;

    /// <summary>
    /// The body is empty, so the message is just the 5-byte header.
    /// </summary>
    internal class Comms_CancelDownloadVB20MsgV1 : Comms_VB20Msg
    {
        private const byte MESSAGE_VERSION = 1;

        public Comms_CancelDownloadVB20MsgV1(byte[] data) 
            : base(data)
        {
        }

        public Comms_CancelDownloadVB20MsgV1(ushort id) 
            : base(null)
        {
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            writer.Write((byte)0x32);
            writer.Write((byte)VB20Type.CancelDownload);
            // MESSAGE_VERSION is a byte constant, so this writes a single byte without a cast.
            writer.Write(MESSAGE_VERSION);
            // The ID goes out big-endian through a short cast, so 0x0102 becomes the bytes 01 02.
            writer.Write((ushort)IPAddress.HostToNetworkOrder((short)id));
            RawData = stream.ToArray();
        }
    }
}
