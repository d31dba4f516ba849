/*
 * Builds fixed 8-byte frames: sync 0xA0, zero-based address, two command bytes, two data bytes,
 * end 0xAF, then an XOR checksum. Each public command only chooses the command bits and data
 * bytes, and GetMessage assembles the frame. Pan and tilt speeds go through ConvertSpeedPercent
 * into 1–63, and zoom speed into 0–3. Zoom sends two frames, one to set the speed and one to move.
 * Presets outside 1–255 and the imaging commands return null.
 */
using System;
using System.Linq;
using Melledor.StreamingServer.CommsMessages.PassThrough;

namespace Melledor.StreamingServer.PTZ
{
    class PelcoPTranslator : PTZTranslator
    {
        /// <summary>
        /// The address is 1-based. GetMessage subtracts one, so address 1 goes on the wire as 0x00,
        /// and address 0 wraps to 0xFF.
        /// </summary>
        public PelcoPTranslator(byte address)
        {
            Address = address;
        }

        public override int Capabilities
        {
            get { return 0x1FFFFF; }
        }

        public byte Address { get; private set; }

        public override byte[] Up(int speedPercent)
        {
            // Bit 0x08 of the second command byte selects tilt up. The tilt speed goes in the
            // second data byte, and the pan data stays 0 so pan does not move.
            return GetMessage(0, 0x08, 0x00, ConvertSpeedPercent(PTZMotor.Tilt, speedPercent));
        }

        public override byte[] Down(int speedPercent)
        {
            return GetMessage(0, 0x10, 0x00, ConvertSpeedPercent(PTZMotor.Tilt, speedPercent));
        }

        public override byte[] Left(int speedPercent)
        {
            // Pan directions use bits 0x04 (left) and 0x02 (right), with the pan speed in the
            // first data byte.
            return GetMessage(0, 0x04, ConvertSpeedPercent(PTZMotor.Pan, speedPercent), 0x00);
        }

        public override byte[] Right(int speedPercent)
        {
            return GetMessage(0, 0x02, ConvertSpeedPercent(PTZMotor.Pan, speedPercent), 0x00);
        }

        public override byte[] UpLeft(int panSpeedPercent, int tiltSpeedPercent)
        {
            // Diagonals OR the axis bits together: 0x0C = 0x08 up | 0x04 left, and both speeds are
            // sent.
            return GetMessage(0, 0x0C, ConvertSpeedPercent(PTZMotor.Pan, panSpeedPercent), ConvertSpeedPercent(PTZMotor.Tilt, tiltSpeedPercent));
        }

        public override byte[] UpRight(int panSpeedPercent, int tiltSpeedPercent)
        {
            return GetMessage(0, 0x0A, ConvertSpeedPercent(PTZMotor.Pan, panSpeedPercent), ConvertSpeedPercent(PTZMotor.Tilt, tiltSpeedPercent));
        }

        public override byte[] DownLeft(int panSpeedPercent, int tiltSpeedPercent)
        {
            return GetMessage(0, 0x14, ConvertSpeedPercent(PTZMotor.Pan, panSpeedPercent), ConvertSpeedPercent(PTZMotor.Tilt, tiltSpeedPercent));
        }

        public override byte[] DownRight(int panSpeedPercent, int tiltSpeedPercent)
        {
            return GetMessage(0, 0x12, ConvertSpeedPercent(PTZMotor.Pan, panSpeedPercent), ConvertSpeedPercent(PTZMotor.Tilt, tiltSpeedPercent));
        }

        public override byte[] ZoomIn(int speedPercent)
        {
            // Produces 16 bytes. The first frame (0x25) carries the zoom speed 0–3 in data2, and
            // the second (0x20) starts zooming in. For example, 100% maps to ceil(4) − 1 = 3.
            return AppendArrays(GetMessage(0, 0x25, 0x00, ConvertSpeedPercent(PTZMotor.Zoom, speedPercent)), GetMessage(0, 0x20, 0x00, 0x00));
        }

        public override byte[] ZoomOut(int speedPercent)
        {
            return AppendArrays(GetMessage(0, 0x25, 0x00, ConvertSpeedPercent(PTZMotor.Zoom, speedPercent)), GetMessage(0, 0x40, 0x00, 0x00));
        }

        public override byte[] FocusNear(int speedPercent)
        {
            // Focus and iris bits live in the first command byte. The speed argument is ignored.
            return GetMessage(0x02, 0x00, 0x00, 0x00);
        }

        public override byte[] FocusFar(int speedPercent)
        {
            return GetMessage(0x01, 0x00, 0x00, 0x00);
        }

        public override byte[] IrisOpen()
        {
            return GetMessage(0x04, 0x00, 0x00, 0x00);
        }

        public override byte[] IrisClose()
        {
            return GetMessage(0x08, 0x00, 0x00, 0x00);
        }

        /// <summary>
        /// Home is defined as recalling preset 1, so it inherits that preset's range check.
        /// </summary>
        public override byte[] Home()
        {
            return GotoPreset(1);
        }

        public override byte[] Stop()
        {
            // All-zero command and data bytes clear every motion bit.
            return GetMessage(0x00, 0x00, 0x00, 0x00);
        }

        public override byte[] GotoPreset(int preset)
        {
            // Only presets 1–255 fit the single data byte. Anything else returns null, and the
            // number is sent unchanged, not made zero-based.
            if (preset <= 0 || preset > byte.MaxValue) return null;
            return GetMessage(0, 0x07, 0x00, (byte)preset);
        }

        public override byte[] SetPreset(int preset)
        {
            if (preset <= 0 || preset > byte.MaxValue) return null;
            return GetMessage(0, 0x03, 0x00, (byte)preset);
        }

        public override byte[] SetAuxiliary(byte number, bool on)
        {
            // 0x09 switches the auxiliary on and 0x0B switches it off. The auxiliary number is
            // sent as given in data2.
            return GetMessage(0, (on ? (byte)0x09 : (byte)0x0B), 0x00, number);
        }

        public override byte[] StartTour(byte number)
        {
            // The tour number is clamped to 1–6 and then made zero-based. So 0 sends 0, 3 sends 2,
            // and 9 sends 5.
            return GetMessage(0x00, 0x23, 0x00, (byte)(Math.Max(1, Math.Min((int)number, 6)) - 1));
        }


        /// <summary>
        /// These imaging commands are not supported here and always return null.
        /// </summary>
        public override byte[] AutoFocus(byte value)
        {
            return null;
        }

        public override byte[] AutoIris(byte value)
        {
            return null;
        }

        public override byte[] BacklightCompensation(bool on)
        {
            return null;
        }

        public override byte[] InfraRed(byte value)
        {
            return null;
        }

        /// <summary>
        /// The input is first clamped to 1–100. Pan and tilt give ceil(p × 63 / 100), in the range
        /// 1–63; for example, 50 gives ceil(31.5) = 32. Zoom gives ceil(p × 4 / 100) − 1, in the
        /// range 0–3; for example, 50 gives 2 − 1 = 1. Other motors give 0.
        /// </summary>
        private byte ConvertSpeedPercent(PTZMotor ptzMotor, int speedPercent)
        {
            speedPercent = Math.Min(100, Math.Max(1, speedPercent));
            switch (ptzMotor)
            {
                case PTZMotor.Pan:
                    return (byte)Math.Ceiling((double)speedPercent * 63d / 100d);
                case PTZMotor.Tilt:
                    return (byte)Math.Ceiling((double)speedPercent * 63d / 100d);
                case PTZMotor.Zoom:
                    return (byte) (Math.Ceiling((double)speedPercent * 4d / 100d) - 1d);
                default:
                    return 0;
            }
        }

        /// <summary>
        /// The checksum is the XOR of the seven bytes before it. For Stop at address 1, that is
        /// 0xA0 ^ 0x00 ^ 0 ^ 0 ^ 0 ^ 0 ^ 0xAF = 0x0F.
        /// </summary>
        private byte[] GetMessage(byte command1, byte command2, byte data1, byte data2)
        {
            byte sync = (byte)0xA0;
            byte address = (byte)(Address - (byte)0x01);
            byte stop = (byte)0xAF;
            byte checksum = (byte)(sync ^ address ^ command1 ^ command2 ^ data1 ^ data2 ^ stop);
            return new byte[] { sync, address, command1, command2, data1, data2, stop, checksum };
        }
    }
}
