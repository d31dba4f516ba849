/*
 * Builds and parses the two-byte talk request: the bool is written as 1 or 0, and on reading it is
 * recovered by comparing the byte with 1.
 */
namespace Melledor.StreamingServer.CommsMessages.PTT
{
    /// <summary>
    /// Asks to start (1) or stop (0) talking: [202][start].
    /// </summary>
    internal class Comms_PTTRequestMsg : Comms_CommsMsg
    {
        public Comms_PTTRequestMsg(byte[] data)
            : base(data)
        {
        }

        public Comms_PTTRequestMsg(bool start)
            : base(null)
        {
            Start = start;
            RawData = new byte[] { (byte)CommsMsgType.PTT_REQUEST_MSG, (byte)(start ? 1 : 0) };
        }

        public bool Start { get; private set; }

        protected override void ReadData()
        {
            // Only 1 means start; any other value, such as 2, reads as stop.
            Start = RawData[1] == 1;
        }

        public override string ToString()
        {
            return string.Format("Comms_PTTRequestMsg: Start={0}", Start);
        }
    }
}
