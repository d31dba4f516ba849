using System.Text;

namespace Melledor.StreamingServer.CommsMessages.VB20
{
    /// <summary>
    /// An alarm from the encoder: the 5-byte header, then the ASCII event text up to the end of the
    /// data.
    /// </summary>
    internal class Comms_AlarmEventVB20MsgV1 : Comms_VB20Msg
    {
        public Comms_AlarmEventVB20MsgV1(byte[] data)
            : base(data)
        {
        }

        public string EventString { get; private set; }

        protected override void ReadData()
        {
            EventString = Encoding.ASCII.GetString(RawData, 5, RawData.Length - 5);
        }

        public override string ToString()
        {
            return string.Format("Comms_AlarmEventVB20MsgV1: ID={0}, EventString={1}", ID, EventString);
        }
    }
}
