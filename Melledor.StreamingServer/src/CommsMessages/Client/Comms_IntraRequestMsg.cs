/*
 * Request message with no parsed payload; the class only names itself in ToString.
 */
namespace Melledor.StreamingServer.CommsMessages.Client
{
    class Comms_IntraRequestMsg : Comms_CommsMsg
    {

        public Comms_IntraRequestMsg(byte[] data) : base(data) { }

        public override string ToString()
        {
            return string.Format("Comms_IntraRequestMsg");
        }
    }
}
