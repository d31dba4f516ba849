using System.IO;
using System.Net;
using System.Text;

namespace Melledor.StreamingServer.CommsMessages
{
    /// <summary>
    /// Base of every message exchanged with encoders and players. RawData is the message body,
    /// type byte first; a message is sent as RawData.
    /// </summary>
    internal class Comms_CommsMsg : ICommsMessage
    {
        public Comms_CommsMsg()
        {
        }

        /// <summary>
        /// Keeps the received bytes and parses them through ReadData; null leaves the message for
        /// the subclass to build.
        /// </summary>
        public Comms_CommsMsg(byte[] data)
        {
            RawData = data;
            if (data != null)
            {
                ReadData();
            }
        }

        public byte[] RawData { get; protected set; }

        public int RawDataSize { get { return RawData.Length; } }

        public CommsMsgType MsgType { get { return (CommsMsgType)RawData[0]; } }

        protected virtual void ReadData()
        {
        }

        /// <summary>
        /// [int32 big-endian length][ASCII]; a length of zero or less is an empty string.
        /// </summary>
        protected static string ReadString(BinaryReader reader)
        {
            int length = IPAddress.NetworkToHostOrder(reader.ReadInt32());
            return length > 0 ? Encoding.ASCII.GetString(reader.ReadBytes(length)) : string.Empty;
        }

        protected static void WriteString(BinaryWriter writer, string value)
        {
            value = value ?? string.Empty;
            writer.Write(IPAddress.HostToNetworkOrder(value.Length));
            writer.Write(Encoding.ASCII.GetBytes(value));
        }

        public override string ToString()
        {
            return string.Format("Comms_CommsMsg: Type={0}, Length={1}", MsgType, RawDataSize);
        }
    }
}
