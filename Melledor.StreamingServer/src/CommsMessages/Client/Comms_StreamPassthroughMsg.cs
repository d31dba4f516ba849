/*
 * Splits the payload after the type byte into an ASCII stream name, ended by the first zero byte,
 * and the bytes that follow it.
 */
using System.Text;
using System.IO;

namespace Melledor.StreamingServer.CommsMessages.Client
{
    class Comms_StreamPassthroughMsg : Comms_CommsMsg
    {
        public Comms_StreamPassthroughMsg(byte[] data) : base(data) { }

        public string StreamName { get; private set; }
        public byte[] PassThroughBytes { get; private set; }

        protected override void ReadData()
        {
            var mem = new MemoryStream(RawData, 1, RawData.Length - 1);
            var br = new BinaryReader(mem);
            byte[] allData = br.ReadBytes((int)(br.BaseStream.Length - br.BaseStream.Position));
            int zero = -1;
            for (int i = 0; i < allData.Length; i++) {
                if (allData[i].Equals((byte)0)) {
                    zero = i;
                    break;
                }
            }

            // Both properties are set only if the name is non-empty and at least one byte follows
            // the terminator; otherwise both stay null. Example: the bytes 'c','a','m',0,0x10,0x20
            // give zero 3, StreamName "cam" and two passthrough bytes.
            if(zero > 0 && allData.Length > zero+1) {
                StreamName = Encoding.ASCII.GetString(allData, 0, zero);
                PassThroughBytes = new byte[allData.Length - (zero + 1)];
                System.Buffer.BlockCopy(allData, zero + 1, PassThroughBytes, 0, allData.Length - (zero+1));
            }
        }

        public override string ToString()
        {
            return string.Format("Comms_StreamPassthroughMsg: StreamName={0}, PassthroughByteCount = {1}", StreamName, PassThroughBytes!= null ? PassThroughBytes.Length : 0);
        }
    }
}
