/*
 * Encodes camera commands as seven-byte Pelco-D messages built by GetMessage. Each message holds a
 * 0xFF sync byte, the address fixed at construction, two command bytes, two data bytes and a
 * modulo-256 checksum. Zoom requests send two messages back to back: a zoom-speed message, then
 * the zoom command.
 */
using System;
using System.Linq;

namespace Melledor.StreamingServer.PTZ
{
    internal class PelcoDTranslator : PTZTranslator
    {
        public PelcoDTranslator(Byte address)
        {
            Address = address;
        }

        public override int Capabilities => 0xFFFFFF;

        public byte Address { get; private set; }

        /// <summary>
        /// With address 1, Up at 100% gives speed 0x3F and the message FF 01 00 08 00 3F 48.
        /// </summary>
        public override byte[] Up(int speedPercent) => GetMessage(0x00, 0x08, 0x00, ConvertSpeedPercent(PTZMotor.Tilt, speedPercent));

        public override byte[] Down(int speedPercent) => GetMessage(0x00, 0x10, 0x00, ConvertSpeedPercent(PTZMotor.Tilt, speedPercent));

        public override byte[] Left(int speedPercent) => GetMessage(0x00, 0x04, ConvertSpeedPercent(PTZMotor.Pan, speedPercent), 0x00);

        public override byte[] Right(int speedPercent) => GetMessage(0x00, 0x02, ConvertSpeedPercent(PTZMotor.Pan, speedPercent), 0x00);

        public override byte[] UpLeft(int panSpeedPercent, int tiltSpeedPercent) => GetMessage(0x00, 0x0C, ConvertSpeedPercent(PTZMotor.Pan, panSpeedPercent), ConvertSpeedPercent(PTZMotor.Tilt, tiltSpeedPercent));

        public override byte[] UpRight(int panSpeedPercent, int tiltSpeedPercent) => GetMessage(0x00, 0x0A, ConvertSpeedPercent(PTZMotor.Pan, panSpeedPercent), ConvertSpeedPercent(PTZMotor.Tilt, tiltSpeedPercent));

        public override byte[] DownLeft(int panSpeedPercent, int tiltSpeedPercent) => GetMessage(0x00, 0x14, ConvertSpeedPercent(PTZMotor.Pan, panSpeedPercent), ConvertSpeedPercent(PTZMotor.Tilt, tiltSpeedPercent));

        public override byte[] DownRight(int panSpeedPercent, int tiltSpeedPercent) => GetMessage(0x00, 0x12, ConvertSpeedPercent(PTZMotor.Pan, panSpeedPercent), ConvertSpeedPercent(PTZMotor.Tilt, tiltSpeedPercent));

        /// <summary>
        /// The first message (command 2 0x25) sets the zoom speed 0–3, and the second starts the
        /// zoom: 0x20 for in, 0x40 for out.
        /// </summary>
        public override byte[] ZoomIn(int speedPercent) => AppendArrays(GetMessage(0x00, 0x25, 0x00, ConvertSpeedPercent(PTZMotor.Zoom, speedPercent)), GetMessage(0x00, 0x20, 0x00, 0x00));

        public override byte[] ZoomOut(int speedPercent) => AppendArrays(GetMessage(0x00, 0x25, 0x00, ConvertSpeedPercent(PTZMotor.Zoom, speedPercent)), GetMessage(0x00, 0x40, 0x00, 0x00));

        /// <summary>
        /// The speed argument does not enter either focus message.
        /// </summary>
        public override byte[] FocusNear(int speedPercent) => GetMessage(0x01, 0x00, 0x00, 0x00);

        public override byte[] FocusFar(int speedPercent) => GetMessage(0x00, 0x80, 0x00, 0x00);

        public override byte[] IrisOpen() => GetMessage(0x02, 0x00, 0x00, 0x00);

        public override byte[] IrisClose() => GetMessage(0x04, 0x00, 0x00, 0x00);

        public override byte[] Home() => GotoPreset(1);

        public override byte[] Stop() => GetMessage(0x00, 0x00, 0x00, 0x00);

        /// <summary>
        /// Accepts presets 1–255; anything else returns null.
        /// </summary>
        public override byte[] GotoPreset(int preset)
        {
            if ((preset <= 0) || (preset > 0xFF))
            {
                return null;
            }

            return GetMessage(0x00, 0x07, 0x00, (byte)preset);
        }

        public override byte[] SetPreset(int preset)
        {
            if ((preset <= 0) || (preset > 0xFF))
            {
                return null;
            }

            return GetMessage(0x00, 0x03, 0x00, (byte)preset);
        }

        /// <summary>
        /// Command 2 is 0x09 for on and 0x0B for off, and number is passed through as data 2
        /// without a range check.
        /// </summary>
        public override byte[] SetAuxiliary(byte number, bool on) => GetMessage(0x00, (byte)(on ? 0x09 : 0x0B), 0x00, number);

        /// <summary>
        /// Tours 1–6 are sent as 0–5, and out-of-range numbers clamp to the nearest end.
        /// </summary>
        public override byte[] StartTour(byte number) => GetMessage(0x00, 0x23, 0x00, (byte)(Math.Max(0x01, Math.Min((int)number, 0x06)) - 0x01));

        /// <summary>
        /// Values above 2 are sent as 0.
        /// </summary>
        public override byte[] AutoFocus(byte value) => GetMessage(0x00, 0x2B, 0x00, value > 0x02 ? (byte)0x00 : value);

        public override byte[] AutoIris(byte value) => GetMessage(0x00, 0x2D, 0x00, value > 0x02 ? (byte)0x00 : value);

        /// <summary>
        /// On sends 1 and off sends 2.
        /// </summary>
        public override byte[] BacklightCompensation(bool on) => GetMessage(0x00, 0x31, 0x00, (byte)(on ? 0x01 : 0x02));
        public override byte[] InfraRed(byte value)
        {
            return null;
        }
        #region Private

        /// <summary>
        /// The checksum is the sum of every byte except the 0xFF sync byte, wrapped to one byte.
        /// </summary>
        private byte[] GetMessage(byte command1, byte command2, byte data1, byte data2)
        {
            var checksum = (byte)((this.Address + command1 + command2 + data1 + data2) % 0x100);

            return new byte[] { 0xFF, this.Address, command1, command2, data1, data2, checksum };
        }

        /// <summary>
        /// Pan and tilt use ceil(63·p/100) after clamping to 1–100, so 1% gives 1, 50% gives 32 and
        /// 100% gives 63. Zoom uses ceil(4·p/100) − 1, giving 0 for 1–25%, 1 for 26–50%, 2 for
        /// 51–75% and 3 for 76–100%.
        /// </summary>
        private byte ConvertSpeedPercent(PTZMotor ptzMotor, int speedPercent)
        {
            speedPercent = Math.Min(100, Math.Max(1, speedPercent));

            switch (ptzMotor)
            {
                case PTZMotor.Pan:
                    return (byte)Math.Ceiling(0x3F * speedPercent / 100D);
                case PTZMotor.Tilt:
                    return (byte)Math.Ceiling(0x3F * speedPercent / 100D);
                case PTZMotor.Zoom:
                    return (byte)(Math.Ceiling(0x04 * speedPercent / 100D) - 1);
                default:
                    return 0x00;
            }
        }

        #endregion
    }
}
