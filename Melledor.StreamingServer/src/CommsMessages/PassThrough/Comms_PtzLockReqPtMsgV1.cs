using System;
using System.Net;

namespace Melledor.StreamingServer.CommsMessages.PassThrough
{
    /// <summary>
    /// When a request to lock or unlock PTZ or to get the current PTZ lock status is sent, 
    /// this message is sent along with it.
    /// </summary>
    internal class Comms_PtzLockReqPtMsgV1 : Comms_PassthroughMsg
    {
        #region Constructor(s)
        public Comms_PtzLockReqPtMsgV1(System.Byte[] data)
            : base(data)
        {
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// The request type.
        /// </summary>
        public enLockRequestType RequestType
        {
            // The request type is a big-endian Int32 at bytes 3 to 6. BitConverter reads it in
            // host order, so it must be swapped back.
            get { return (enLockRequestType)IPAddress.NetworkToHostOrder(BitConverter.ToInt32(this.RawData, RAW_DATA_OFFSET_INTO_PASSTHROUGH_DATA)); }
        }
        #endregion
    }
}
