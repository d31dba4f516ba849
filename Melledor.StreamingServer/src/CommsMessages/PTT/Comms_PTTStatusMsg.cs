/*
 * Builds and parses the two-byte talk channel state: the PTTStatus value is stored as one byte
 * after the type byte and cast back on reading.
 */
namespace Melledor.StreamingServer.CommsMessages.PTT
{
    /// <summary>
    /// The state of the talk channel: [203][PTTStatus].
    /// </summary>
    internal class Comms_PTTStatusMsg : Comms_CommsMsg
    {
        public Comms_PTTStatusMsg(byte[] data)
            : base(data)
        {
        }

        public Comms_PTTStatusMsg(PTTStatus status)
            : base(null)
        {
            Status = status;
            RawData = new byte[] { (byte)CommsMsgType.PTT_STATUS_MSG, (byte)status };
        }

        public PTTStatus Status { get; private set; }

        protected override void ReadData()
        {
            // The cast does no check, so a byte matching no PTTStatus member is kept as that bare
            // number.
            Status = (PTTStatus)RawData[1];
        }

        public override string ToString()
        {
            return string.Format("Comms_PTTStatusMsg: Status={0}", Status);
        }
    }
}
