/*
 * Parses a set-config-file response for a named stream: a big-endian, length-prefixed ASCII stream
 * name followed by one result byte.
 */
using System.IO;
using System.Net;
using System.Text;

namespace Melledor.StreamingServer.CommsMessages.VB20
{
    class Comms_SetConfigFileResVB20MsgV2 : Comms_VB20Msg, ISupportStreamName
    {
        #region Constructors

        public Comms_SetConfigFileResVB20MsgV2(byte[] data) : base(data)
        {
        }

        #endregion

        #region Public properties

        public string StreamName { get; private set; }

        public bool MD5Check { get; private set; }

        #endregion

        #region Public methods

        protected override void ReadData()
        {
            var br = new BinaryReader(new MemoryStream(RawData, 5, RawData.Length - 5));
            // A length of zero or less gives an empty name and uses no bytes, so the result byte
            // comes right after the length.
            var streamLength = IPAddress.NetworkToHostOrder(br.ReadInt32());
            StreamName = streamLength > 0? Encoding.ASCII.GetString(br.ReadBytes(streamLength)) : string.Empty;
            // Only the value 1 counts as passed; any other byte gives false. If the byte is
            // missing, ReadByte throws EndOfStreamException.
            MD5Check = br.ReadByte() == 1;
        }

        public override string ToString()
        {
            return $"{nameof(Comms_SetConfigFileResVB20MsgV2)}: ID={ID}, Stream={StreamName}, {nameof(MD5Check)}={MD5Check}";
        }

        #endregion
    }
}
