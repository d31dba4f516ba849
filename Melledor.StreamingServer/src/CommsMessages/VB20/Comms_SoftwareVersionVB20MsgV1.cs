/*
 * Decodes a software version reply in which the whole payload after the five-byte header is the
 * ASCII version text.
 */
using System.IO;
using System.Text;

namespace Melledor.StreamingServer.CommsMessages.VB20
{
    class Comms_SoftwareVersionVB20MsgV1 : Comms_VB20Msg
    {
        #region Constructors

        public Comms_SoftwareVersionVB20MsgV1(byte[] data) : base(data) { }

        #endregion

        #region Public properties

        public string SoftwareVersion { get; private set; }

        #endregion

        #region Public methods

        protected override void ReadData()
        {
            var br = new BinaryReader(new MemoryStream(RawData, 5, RawData.Length - 5));
            // There is no length prefix or terminator: all remaining bytes form the string. An
            // empty payload gives an empty string.
            SoftwareVersion = Encoding.ASCII.GetString(br.ReadBytes((int)(br.BaseStream.Length - br.BaseStream.Position)));
        }

        public override string ToString()
        {
            return $"{nameof(Comms_SoftwareVersionVB20MsgV1)}: ID={ID}, {nameof(SoftwareVersion)}={SoftwareVersion}";
        }

        #endregion
    }
}
