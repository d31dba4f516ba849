/*
 * Exposes the connection type held in the second byte of RawData. It is cast to ConnectionType on
 * every read, with no separate parsing step.
 */
namespace Melledor.StreamingServer.CommsMessages.Client
{
    class Comms_ConnectionTypeMsg : Comms_CommsMsg
    {
        public Comms_ConnectionTypeMsg(byte[] data) : base(data) { }

        public ConnectionType ConnectionType
        {
            get { return (ConnectionType)RawData[1]; }
        }

        public override string ToString()
        {
            return string.Format("Comms_ConnectionTypeMsg: ConnectionType={0}", ConnectionType);
        }
    }
}
