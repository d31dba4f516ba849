/*
 * Builds and parses a restore default config message that consists only of the 5-byte header: a
 * group byte, a command byte, a version byte and a message id. With no body there is nothing to
 * decode, so ReadData is not overridden.
 */
using System;
using System.IO;
using System.Net;

namespace Melledor.StreamingServer.CommsMessages.VB20
{
    internal class Comms_RestoreDefaultConfigVB20MsgV1 : Comms_VB20Msg
    {
        const Byte MESSAGE_VERSION = 1;

        public Comms_RestoreDefaultConfigVB20MsgV1(Byte[] data)
            : base(data)
        {
        }

        public Comms_RestoreDefaultConfigVB20MsgV1(UInt16 id)
            : base(null)
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);
            bw.Write((Byte)50);		        // VideoBlock message
            bw.Write((Byte)14);		        // RestoreDefaultConfig message - Command ID
            bw.Write((Byte)1);		        // Message version
            // This writes the ID in network byte order.
            bw.Write((UInt16)IPAddress.HostToNetworkOrder((Int16)id));
            // The resulting RawData is exactly 5 bytes long.
            RawData = ms.ToArray();
        }

        public override string ToString()
        {
            return String.Format("Comms_RestoreDefaultConfigVB20MsgV1: ID={0}", ID);
        }
    }
}
