/*
 * Builds and parses a remote reset message that is only the 5-byte header: a group byte, a command
 * byte, a version byte and a big-endian 2-byte message id. It has no body fields, so it has no
 * ReadData override and no properties of its own.
 */
using System;
using System.IO;
using System.Net;

namespace Melledor.StreamingServer.CommsMessages.VB20
{
    internal class Comms_RemoteResetVB20MsgV1 : Comms_VB20Msg
    {
        const Byte MESSAGE_VERSION = 1;

        public Comms_RemoteResetVB20MsgV1(Byte[] data)
            : base(data)
        {
        }

        public Comms_RemoteResetVB20MsgV1(UInt16 id)
            : base(null)
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);
            bw.Write((Byte)50);		        // VideoBlock message
            bw.Write((Byte)13);		        // RemoteReset message - Command ID
            bw.Write((Byte)1);		        // Message version
            // The id is written big-endian, so 0x0102 becomes bytes 0x01, 0x02.
            bw.Write((UInt16)IPAddress.HostToNetworkOrder((Int16)id));
            RawData = ms.ToArray();
        }

        public override string ToString()
        {
            return String.Format("Comms_RemoteResetVB20MsgV1: ID={0}", ID);
        }
    }
}
