/*
 * Builds and parses the error message sent to players: [type byte][int32 big-endian code][int32
 * big-endian length][ASCII text]. The sending constructor derives the text from the code, so the
 * text always matches the code it is sent with, and the receiving path reads both back from
 * RawData.
 */
using System.IO;
using System.Net;
using System.Text;

namespace Melledor.StreamingServer.CommsMessages.Client
{
    class Comms_ErrorMsg : Comms_CommsMsg
    {
        public Comms_ErrorMsg(byte[] data) : base(data) { }
        public Comms_ErrorMsg(ErrorMsgCodes errorCode) : base((byte[])null)
        {
            ErrorCode = errorCode;
            // For example AuthFailed gives the 21-character "Authentication Failed", so RawData is
            // 1+4+4+21 = 30 bytes.
            Msg = ErrorcodeToString(errorCode);

            MemoryStream mem = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(mem);
            bw.Write((byte)ClientMsgType.ERROR_MSG);
            bw.Write(IPAddress.HostToNetworkOrder((int)ErrorCode));
            // The prefix counts characters; it equals the number of bytes written only because
            // ASCII encoding produces one byte per character.
            bw.Write(IPAddress.HostToNetworkOrder(Msg.Length));
            bw.Write(Encoding.ASCII.GetBytes(Msg));
            RawData = mem.ToArray();
        }

        public string Msg { get; private set; }
        public ErrorMsgCodes ErrorCode { get; private set; }

        protected override void ReadData()
        {
            // Offset 1 skips the type byte so the reader starts at the error code.
            var mem = new MemoryStream(RawData, 1, RawData.Length - 1);
            var br = new BinaryReader(mem);
            ErrorCode = (ErrorMsgCodes)IPAddress.NetworkToHostOrder(br.ReadInt32());

            int len = IPAddress.NetworkToHostOrder(br.ReadInt32());
            Msg = Encoding.ASCII.GetString(br.ReadBytes(len));
        }

        public override string ToString()
        {
            return string.Format("Comms_ErrorMsg: ErrorCode={0}", ErrorCode);
        }

        private static string ErrorcodeToString(ErrorMsgCodes code)
        {
            // Any code without a case below falls back to this text.
            string msg = "Unknown Error";
            switch (code) {
                case ErrorMsgCodes.AuthFailed:
                    msg = "Authentication Failed"; break;
                case ErrorMsgCodes.SourceConnectRefused:
                    msg = "Source connection refused"; break;
                case ErrorMsgCodes.SourceDoesNotExist:
                    msg = "Source does not exist"; break;
                case ErrorMsgCodes.InvalidLicence:
                    msg = "Invalid licence"; break;
                case ErrorMsgCodes.NoFreeLicences:
                    msg = "No Free Licences"; break;
            }
            return msg;
        }
    }
}
