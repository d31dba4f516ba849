using System;
using System.Linq;
using Melledor.StreamingServer.CommsMessages.PassThrough;

namespace Melledor.StreamingServer.PTZ
{
    /// <summary>
    /// Builds VISCA packets. Each one starts with 0x80 ORed with the address and ends with 0xFF.
    /// </summary>
    internal class ViscaTranslator : PTZTranslator
    {

        /// <summary>
        /// Without an address the translator uses 0x01, so the header byte is 0x81.
        /// </summary>
        public ViscaTranslator()
            : this(0x01)
        {
        }

        public ViscaTranslator(byte address)
        { 
            Address = address;
        }

        public override int Capabilities
        {
            get { return 0x1E7FFFF; }
        }

        public byte Address { get; private set; }

        public override byte[] Up(int speedPercent)
        {
            byte[] pt = new byte[9];
            // start byte
            pt[0] = 0x80;
            // The address is ORed into the low bits of the header. A value with the 0x80 bit or
            // with bits already used by another field changes the header rather than just the
            // address.
            pt[0] |= Address;
            // first byte = 0x01
            pt[1] = 0x01;
            // second byte = 0x06
            pt[2] = 0x06;
            // third byte = 0x01
            pt[3] = 0x01;            
            // forth byte 
            pt[4] = ConvertSpeedPercentage(PTZMotor.Pan, speedPercent);
            // fifth byte
            pt[5] = ConvertSpeedPercentage(PTZMotor.Tilt, speedPercent);
            // sixth byte = 0x03
            pt[6] = 0x03;
            // seventh byte = 0x01
            pt[7] = 0x01;
            // ending byte = 0xFF
            pt[8] = 0xFF;

            return pt;
        }

        public override byte[] Down(int speedPercent)
        {
            byte[] pt = new byte[9];
            // start byte
            pt[0] = 0x80;
            pt[0] |= Address;
            // first byte = 0x01
            pt[1] = 0x01;
            // second byte = 0x06
            pt[2] = 0x06;
            // third byte = 0x01
            pt[3] = 0x01;
            // forth byte
            pt[4] = ConvertSpeedPercentage(PTZMotor.Pan, speedPercent);
            // fifth byte
            pt[5] = ConvertSpeedPercentage(PTZMotor.Tilt, speedPercent);
            // sixth byte = 0x03
            pt[6] = 0x03;
            // seventh byte = 0x02
            pt[7] = 0x02;
            // ending byte = 0xFF
            pt[8] = 0xFF;

            return pt;
        }

        public override byte[] Left(int speedPercent)
        {
            byte[] pt = new byte[9];
            // start byte
            pt[0] = 0x80;
            pt[0] |= Address;
            // first byte = 0x01
            pt[1] = 0x01;
            // second byte = 0x06
            pt[2] = 0x06;
            // third byte = 0x01
            pt[3] = 0x01;
            // forth byte
            pt[4] = ConvertSpeedPercentage(PTZMotor.Pan, speedPercent);
            // fifth byte
            pt[5] = ConvertSpeedPercentage(PTZMotor.Tilt, speedPercent);
            // sixth byte = 0x01
            pt[6] = 0x01;
            // seventh byte = 0x03
            pt[7] = 0x03;
            // ending byte = 0xFF
            pt[8] = 0xFF;

            return pt;
        }

        public override byte[] Right(int speedPercent)
        {
            byte[] pt = new byte[9];
            // start byte
            pt[0] = 0x80;
            pt[0] |= Address;
            // first byte = 0x01
            pt[1] = 0x01;
            // second byte = 0x06
            pt[2] = 0x06;
            // third byte = 0x01
            pt[3] = 0x01;
            // forth byte
            pt[4] = ConvertSpeedPercentage(PTZMotor.Pan, speedPercent);
            // fifth byte
            pt[5] = ConvertSpeedPercentage(PTZMotor.Tilt, speedPercent);
            // sixth byte = 0x02
            pt[6] = 0x02;
            // seventh byte = 0x03
            pt[7] = 0x03;
            // ending byte = 0xFF
            pt[8] = 0xFF;

            return pt;
        }

        public override byte[] UpLeft(int panSpeedPercent, int tiltSpeedPercent)
        {
            byte[] pt = new byte[9];
            // start byte
            pt[0] = 0x80;
            pt[0] |= Address;
            // first byte = 0x01
            pt[1] = 0x01;
            // second byte = 0x06
            pt[2] = 0x06;
            // third byte = 0x01
            pt[3] = 0x01;
            // forth byte
            pt[4] = ConvertSpeedPercentage(PTZMotor.Pan, panSpeedPercent);
            // fifth byte
            pt[5] = ConvertSpeedPercentage(PTZMotor.Tilt, tiltSpeedPercent);
            // sixth byte = 0x01
            pt[6] = 0x01;
            // seventh byte = 0x01
            pt[7] = 0x01;
            // ending byte = 0xFF
            pt[8] = 0xFF;

            return pt;
        }

        public override byte[] UpRight(int panSpeedPercent, int tiltSpeedPercent)
        {
            byte[] pt = new byte[9];
            // start byte
            pt[0] = 0x80;
            pt[0] |= Address;
            // first byte = 0x01
            pt[1] = 0x01;
            // second byte = 0x06
            pt[2] = 0x06;
            // third byte = 0x01
            pt[3] = 0x01;
            // forth byte
            pt[4] = ConvertSpeedPercentage(PTZMotor.Pan, panSpeedPercent);
            // fifth byte
            pt[5] = ConvertSpeedPercentage(PTZMotor.Tilt, tiltSpeedPercent);
            // sixth byte = 0x02
            pt[6] = 0x02;
            // seventh byte = 0x01
            pt[7] = 0x01;
            // ending byte = 0xFF
            pt[8] = 0xFF;

            return pt;
        }

        public override byte[] DownLeft(int panSpeedPercent, int tiltSpeedPercent)
        {
            byte[] pt = new byte[9];
            // start byte
            pt[0] = 0x80;
            pt[0] |= Address;
            // first byte = 0x01
            pt[1] = 0x01;
            // second byte = 0x06
            pt[2] = 0x06;
            // third byte = 0x01
            pt[3] = 0x01;
            // forth byte
            pt[4] = ConvertSpeedPercentage(PTZMotor.Pan, panSpeedPercent);
            // fifth byte
            pt[5] = ConvertSpeedPercentage(PTZMotor.Tilt, tiltSpeedPercent);
            // sixth byte = 0x01
            pt[6] = 0x01;
            // seventh byte = 0x02
            pt[7] = 0x02;
            // ending byte = 0xFF
            pt[8] = 0xFF;

            return pt;
        }

        public override byte[] DownRight(int panSpeedPercent, int tiltSpeedPercent)
        {
            byte[] pt = new byte[9];
            // start byte
            pt[0] = 0x80;
            pt[0] |= Address;
            // first byte = 0x01
            pt[1] = 0x01;
            // second byte = 0x06
            pt[2] = 0x06;
            // third byte = 0x01
            pt[3] = 0x01;
            // forth byte
            pt[4] = ConvertSpeedPercentage(PTZMotor.Pan, panSpeedPercent);
            // fifth byte
            pt[5] = ConvertSpeedPercentage(PTZMotor.Tilt, tiltSpeedPercent);
            // sixth byte = 0x02
            pt[6] = 0x02;
            // seventh byte = 0x02
            pt[7] = 0x02;
            // ending byte = 0xFF
            pt[8] = 0xFF;

            return pt;
        }

        public override byte[] ZoomIn(int speedPercent)
        {
            byte[] pt = new byte[6];
            // start byte
            pt[0] = 0x80;
            pt[0] |= Address;
            // first byte = 0x01
            pt[1] = 0x01;
            // second byte = 0x04
            pt[2] = 0x04;
            // third byte = 0x07
            pt[3] = 0x07;
            // forth byte 0x2p
            pt[4] = (byte)0x20;
            // Zoom speed lands in the low nibble of 0x2p. ConvertSpeedPercentage keeps it in 0..7,
            // so it never spills into the direction nibble.
            pt[4] |= ConvertSpeedPercentage(PTZMotor.Zoom, speedPercent);
            // ending byte = 0xFF
            pt[5] = 0xFF;
            return pt;
        }

        public override byte[] ZoomOut(int speedPercent)
        {
            byte[] pt = new byte[6];
            // start byte
            pt[0] = 0x80;
            pt[0] |= Address;
            // first byte = 0x01
            pt[1] = 0x01;
            // second byte = 0x04
            pt[2] = 0x04;
            // third byte = 0x07
            pt[3] = 0x07;
            // forth byte 0x3p
            pt[4] = (byte)0x30;
            // 0x3p zooms the other way, with the same 0..7 speed in the low nibble.
            pt[4] |= ConvertSpeedPercentage(PTZMotor.Zoom, speedPercent);
            // ending byte = 0xFF
            pt[5] = 0xFF;
            return pt;
        }

        public override byte[] FocusNear(int speedPercent)
        {
            byte[] pt = new byte[6];
            // start byte
            pt[0] = 0x80;
            pt[0] |= Address;
            // first byte = 0x01
            pt[1] = 0x01;
            // second byte = 0x04
            pt[2] = 0x04;
            // third byte = 0x08
            pt[3] = 0x08;
            // forth byte = 0x03
            pt[4] = 0x03;
            // ending byte = 0xFF
            pt[5] = 0xFF;
            return pt;
        }

        public override byte[] FocusFar(int speedPercent)
        {
            byte[] pt = new byte[6];
            // start byte
            pt[0] = 0x80;
            pt[0] |= Address;
            // first byte = 0x01
            pt[1] = 0x01;
            // second byte = 0x04
            pt[2] = 0x04;
            // third byte = 0x08
            pt[3] = 0x08;
            // forth byte = 0x02
            pt[4] = 0x02;
            // ending byte = 0xFF
            pt[5] = 0xFF;
            return pt;
        }
        public override byte[] IrisOpen()
        {
            byte[] pt = new byte[6];
            // start byte
            pt[0] = 0x80;
            pt[0] |= Address;
            // first byte = 0x01
            pt[1] = 0x01;
            // second byte = 0x04
            pt[2] = 0x04;
            // third byte = 0x0B
            pt[3] = 0x0B;
            // forth byte = 0x02
            pt[4] = 0x02;
            // ending byte = 0xFF
            pt[5] = 0xFF;
            return pt;
        }

        public override byte[] IrisClose()
        {
            byte[] pt = new byte[6];
            // start byte
            pt[0] = 0x80;
            pt[0] |= Address;
            // first byte = 0x01
            pt[1] = 0x01;
            // second byte = 0x04
            pt[2] = 0x04;
            // third byte = 0x0B
            pt[3] = 0x0B;
            // forth byte = 0x03
            pt[4] = 0x03;
            // ending byte = 0xFF
            pt[5] = 0xFF;
            return pt;
        }

        public override byte[] Home()
        {
            byte[] pt = new byte[5];
            // start byte
            pt[0] = 0x80;
            pt[0] |= Address;
            // first byte = 0x01
            pt[1] = 0x01;
            // second byte = 0x06
            pt[2] = 0x06;
            // third byte = 0x04
            pt[3] = 0x04;
            // ending byte = 0xFF
            pt[4] = 0xFF;
            return pt;
        }
        public override byte[] Stop()
        {            
            // Three packets are built in one array: pan/tilt with both directions 0x03 (9 bytes),
            // zoom 0x00 (6 bytes) and focus 0x00 (6 bytes), for 21 bytes in total.
            byte[] pt = new byte[21];
            // start byte
            pt[0] = 0x80;
            pt[0] |= Address;
            // first byte = 0x01
            pt[1] = 0x01;
            // second byte = 0x06
            pt[2] = 0x06;
            // third byte = 0x01
            pt[3] = 0x01;
            // fourth byte = 0x01
            pt[4] = 0x01;
            // fifth byte = 0x01
            pt[5] = 0x01;
            // sixth byte = 0x03
            pt[6] = 0x03;
            // seventh byte = 0x03
            pt[7] = 0x03;
            // ending byte = 0xFF
            pt[8] = 0xFF;
            
            // The second packet starts at index 9, immediately after the first packet's 0xFF.
            pt[9] = 0x80;
            pt[9] |= Address;
            // first byte = 0x01
            pt[10] = 0x01;
            // second byte = 0x04
            pt[11] = 0x04;
            // third byte = 0x07
            pt[12] = 0x07;
            // forth byte = 0x00
            pt[13] = 0x00;
            // ending byte = 0xFF
            pt[14] = 0xFF;

            // The third packet starts at index 15.
            pt[15] = 0x80;
            pt[15] |= Address;
            // first byte = 0x01
            pt[16] = 0x01;
            // second byte = 0x04
            pt[17] = 0x04;
            // third byte = 0x08
            pt[18] = 0x08;
            // forth byte = 0x00
            pt[19] = 0x00;
            // ending byte = 0xFF
            pt[20] = 0xFF;

            return pt;
        }

        public override byte[] GotoPreset(int preset)
        {
            byte[] pt = null;
            // Presets 1..255 are accepted and anything else returns null.
            if (preset > 0 && preset <= 0xFF)
            {
                pt = new byte[7];
                // start byte
                pt[0] = 0x80;
                pt[0] |= Address;
                // first byte = 0x01
                pt[1] = 0x01;
                // second byte = 0x04
                pt[2] = 0x04;
                // third byte = 0x3F
                pt[3] = 0x3F;
                // forth byte = 0x02
                pt[4] = 0x02;
                // preset number
                pt[5] = (byte)(preset - 1);
                // ending byte = 0xFF
                pt[6] = 0xFF;
            }
            return pt;
        }

        public override byte[] SetPreset(int preset)
        {
            byte[] pt = null;
            if (preset > 0 && preset <= 0xFF)
            {
                pt = new byte[7];
                // start byte
                pt[0] = 0x80;
                pt[0] |= Address;
                // first byte = 0x01
                pt[1] = 0x01;
                // second byte = 0x04
                pt[2] = 0x04;
                // third byte = 0x3F
                pt[3] = 0x3F;
                // forth byte = 0x01
                pt[4] = 0x01;
                // preset number
                pt[5] = (byte)(preset - 1);
                // ending byte = 0xFF
                pt[6] = 0xFF;
            }
            return pt;
        }

        public override byte[] SetAuxiliary(byte number, bool on)
        {
            return null;
        }

        public override byte[] StartTour(byte number)
        {
            return null;
        }

        public override byte[] AutoFocus(byte value)
        {
            byte[] pt = null;
            // Values 0, 1 and 2 are accepted and anything else returns null.
            if (value < 3)
            {
                pt = new byte[6];
                // start byte
                pt[0] = 0x80;
                pt[0] |= Address;
                // first byte = 0x01
                pt[1] = 0x01;
                // second byte = 0x04
                pt[2] = 0x04;
                // third byte = 0x38
                pt[3] = 0x38;
                // The mapping is value 0 to 0x02, value 1 to 0x10 and value 2 to 0x03.
                pt[4] = (byte)(value == 1 ? 0x10 : value == 0 ? 0x02 : 0x03);
                // ending byte = 0xFF
                pt[5] = 0xFF;
            }
            return pt;
        }

        public override byte[] AutoIris(byte value)
        {
            byte[] pt = null;
            // Values 0 and 1 are accepted, and both produce the same packet. Larger values return
            // null.
            if (value < 2)
            {
                pt = new byte[6];
                // start byte
                pt[0] = 0x80;
                pt[0] |= Address;
                // first byte = 0x01
                pt[1] = 0x01;
                // second byte = 0x04
                pt[2] = 0x04;
                // third byte = 0x0B
                pt[3] = 0x0B;
                // forth byte = 0x00
                pt[4] = 0x00;
                // ending byte = 0xFF
                pt[5] = 0xFF;
            }
            return pt;
        }

        public override byte[] BacklightCompensation(bool on)
        {
            byte[] pt = new byte[6];
            // start byte
            pt[0] = 0x80;
            pt[0] |= Address;
            // first byte = 0x01
            pt[1] = 0x01;
            // second byte = 0x04
            pt[2] = 0x04;
            // third byte = 0x33
            pt[3] = 0x33;
            // forth byte
            pt[4] = (Byte)(on ? 0x02 : 0x03);
            // ending byte = 0xFF
            pt[5] = 0xFF;
            return pt;
        }

        public override byte[] InfraRed(byte value)
        {
            // OFF : 0x81010451
            // IRE : 0x81010401
            // IRE Extended : 0x81010403
            byte[] pt = null;
            // Values 0, 1 and 2 are accepted and anything else returns null.
            if (value < 3)
            {
                pt = new byte[6];
                // start byte
                pt[0] = 0x80;
                pt[0] |= Address;
                // first byte = 0x01
                pt[1] = 0x01;
                // second byte = 0x04
                pt[2] = 0x04;
                // third byte
                pt[3] = (byte)(value == 0 ? 0x51 : 0x01);
                // Value 0 gives 0x51 0x02, value 1 gives 0x01 0x02 and value 2 gives 0x01 0x03.
                pt[4] = (byte)(value == 2 ? 0x03 : 0x02);
                // ending byte = 0xFF
                pt[5] = 0xFF;
            }
            return pt;
        }

        private byte ConvertSpeedPercentage(PTZMotor ptzMotor, int speedPercent)
        {
            // Input is clamped to 1..100, so pan and tilt speed is never 0.
            speedPercent = Math.Min(100, Math.Max(1, speedPercent));
            switch (ptzMotor)
            {

                case PTZMotor.Pan:
                    // Pan maps to 1..24 and tilt to 1..23. For example, 50% gives ceil(12) = 12
                    // for pan and ceil(11.5) = 12 for tilt.
                    return (byte)Math.Ceiling((double)speedPercent * 24d / 100d);
                case PTZMotor.Tilt:
                    return (byte)Math.Ceiling((double)speedPercent * 23d / 100d);
                case PTZMotor.Zoom:
                    // Zoom maps to 0..7, for example 1..12% gives 0, 13% gives 1 and 100% gives 7.
                    // This keeps the result within a nibble.
                    return (byte)(Math.Ceiling((double)speedPercent * 8d / 100d) - 1d);
                default:
                    return 0;
            }

        }
    }
}
