/*
 * Builds or parses a two-byte encoder permission message: a message-type byte followed by a flags
 * byte whose bit 0 marks the LUI licence. The building constructor stores the flag and writes the
 * buffer, while ReadData recovers the flag from a received buffer.
 */
using System.IO;

namespace Melledor.StreamingServer.CommsMessages.Encoder
{
    internal class Comms_EncoderPermissions : Comms_CommsMsg
    {
        private const int LUI_LICENCED_MASK = (1 << 0);

        private bool _isLUILicenced;

        public Comms_EncoderPermissions(bool luiLicenced)
            : base(null)
        {
            _isLUILicenced = luiLicenced;

            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);

            w.Write((byte)EncoderMsgType.ENCODER_PERMISSION_MSG);
            // Only bit 0 is ever set here, so the written flags byte is 0 or 1.
            int flags = (_isLUILicenced ? LUI_LICENCED_MASK : 0);
            w.Write((byte)flags);

            RawData = ms.ToArray();
        }

        protected override void ReadData()
        {
            var r = new BinaryReader(new MemoryStream(RawData, 1, RawData.Length - 1));
            int flags = 0;
            try
            {
                // A buffer holding only the type byte makes ReadByte throw; the empty catch leaves
                // flags at 0, so such a message reads as not licensed.
                flags = r.ReadByte();
            }
            catch { }
            // Other bits are ignored: a flags byte of 0x03 gives true and 0x02 gives false.
            _isLUILicenced = ((flags & LUI_LICENCED_MASK) != 0);
        }

        public bool IsLUILicenced { get { return _isLUILicenced; } }

        public override string ToString()
        {
            return string.Format("Comms_LUI_Licence");
        }
    }
}
