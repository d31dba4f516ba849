// References:
//  - http://www.c-sharpcorner.com/uploadfile/mahesh/binaryreader-binarywriter-stream-reader-and-writer-in-C-Sharp/

namespace Melledor.StreamingServer.CommsMessages.VB20
{
    /// <summary>
    /// Declares no payload properties and no ReadData override, so only the base class's header
    /// fields, such as ID, describe this request.
    /// </summary>
    class Comms_DateTimeReqVB20MsgV1 : Comms_VB20Msg
    {

        public Comms_DateTimeReqVB20MsgV1(byte[] data) : base(data) { }

        public override string ToString()
        {
            return string.Format("Comms_DateTimeReqVB20MsgV1: ID={0}",
                                    ID);
        }
    }
}
