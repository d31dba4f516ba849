/*
 * Builds and parses the two-byte push-to-talk offer: the codec constructor writes the type byte
 * and the codec, and the byte-array constructor reads the codec back through ReadData.
 */
namespace Melledor.StreamingServer.CommsMessages.PTT
{
    /// <summary>
    /// The encoder offers push-to-talk: [200][codec].
    /// </summary>
    internal class Comms_PTTInitMsg : Comms_CommsMsg
    {
        public Comms_PTTInitMsg(byte[] data)
            : base(data)
        {
        }

        public Comms_PTTInitMsg(byte codec)
            : base(null)
        {
            Codec = codec;
            RawData = new byte[] { (byte)CommsMsgType.PTT_INIT_MSG, codec };
        }

        public byte Codec { get; private set; }

        protected override void ReadData()
        {
            // Index 1 follows the type byte; a message shorter than two bytes throws here.
            Codec = RawData[1];
        }

        public override string ToString()
        {
            return string.Format("Comms_PTTInitMsg: Codec={0}", Codec);
        }
    }
}
