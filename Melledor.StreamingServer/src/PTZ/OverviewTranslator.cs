/*
 * Builds binary command frames that use STX/ETX delimiters with byte stuffing. The public methods
 * turn directions and percentages into signed speed bytes for pan, tilt, zoom and focus plus an
 * iris code, or into home, goto-preset and store-preset requests. Each of them goes through
 * CreateCommand, which writes STX, a fixed 0xA9 byte, the command code, its parameters, an XOR
 * checksum and finally ETX. Every byte between the delimiters passes through
 * WriteEscapedByteValue. Unsupported operations return null.
 */
using System;
using System.IO;
using System.Linq;

namespace Melledor.StreamingServer.PTZ
{
    internal class OverviewTranslator : PTZTranslator
    {
        /// <summary>
        /// Command codes are written after the fixed 0xA9 byte, and each code also enters the
        /// checksum.
        /// </summary>
        private enum CMD : byte
        {
            UNKNOWN = 0x00,
            GOTO_POSITION = 0x01,
            STORE_POSITION = 0x09,
            HOME = 0x29,
            PTZFI = 0xFF
        }

        /// <summary>
        /// Frame delimiters. Inside a frame these values only appear in escaped form, so the raw
        /// bytes mark frame edges.
        /// </summary>
        private const byte STX = 0x02;
        private const byte ETX = 0x03;

        /// <summary>
        /// Replacement bytes written after ESC for a stuffed STX or ETX; a literal ESC is sent
        /// doubled.
        /// </summary>
        private const byte STUFFED_STX = 0x82;
        private const byte STUFFED_ETX = 0x83;
        private const byte ESC = 0x1B;

        public OverviewTranslator()
        {

        }

        public override int Capabilities => 0x7FFFF;

        /// <summary>
        /// Speeds are signed bytes. One direction uses the converted value 2–127 directly, and the
        /// opposite direction uses 0x100 minus it: 50% gives 64 for up and 0xC0 (−64) for down.
        /// </summary>
        public override byte[] Up(int speedPercent) => CreatePTZICommand(0x00, ConvertSpeedPercentage(speedPercent), 0x00, 0x00, 0x00);

        public override byte[] Down(int speedPercent) => CreatePTZICommand(0x00, (byte)(0x100 - ConvertSpeedPercentage(speedPercent)), 0x00, 0x00, 0x00);

        public override byte[] Left(int speedPercent) => CreatePTZICommand(ConvertSpeedPercentage(speedPercent), 0x00, 0x00, 0x00, 0x00);

        public override byte[] Right(int speedPercent) => CreatePTZICommand((byte)(0x100 - ConvertSpeedPercentage(speedPercent)), 0x00, 0x00, 0x00, 0x00);

        public override byte[] UpLeft(int panSpeedPercent, int tiltSpeedPercent) => CreatePTZICommand(ConvertSpeedPercentage(panSpeedPercent), ConvertSpeedPercentage(tiltSpeedPercent), 0x00, 0x00, 0x00);

        public override byte[] UpRight(int panSpeedPercent, int tiltSpeedPercent) => CreatePTZICommand((byte)(0x100 - ConvertSpeedPercentage(panSpeedPercent)), ConvertSpeedPercentage(tiltSpeedPercent), 0x00, 0x00, 0x00);

        public override byte[] DownLeft(int panSpeedPercent, int tiltSpeedPercent) => CreatePTZICommand(ConvertSpeedPercentage(panSpeedPercent), (byte)(0x100 - ConvertSpeedPercentage(tiltSpeedPercent)), 0x00, 0x00, 0x00);

        public override byte[] DownRight(int panSpeedPercent, int tiltSpeedPercent) => CreatePTZICommand((byte)(0x100 - ConvertSpeedPercentage(panSpeedPercent)), (byte)(0x100 - ConvertSpeedPercentage(tiltSpeedPercent)), 0x00, 0x00, 0x00);

        /// <summary>
        /// Zoom in and focus near take the negated value; zoom out and focus far take the positive
        /// one.
        /// </summary>
        public override byte[] ZoomIn(int speedPercent) => CreatePTZICommand(0x00, 0x00, (byte)(0x100 - ConvertSpeedPercentage(speedPercent)), 0x00, 0x00);

        public override byte[] ZoomOut(int speedPercent) => CreatePTZICommand(0x00, 0x00, ConvertSpeedPercentage(speedPercent), 0x00, 0x00);

        public override byte[] FocusNear(int speedPercent) => CreatePTZICommand(0x00, 0x00, 0x00, (byte)(0x100 - ConvertSpeedPercentage(speedPercent)), 0x00);

        public override byte[] FocusFar(int speedPercent) => CreatePTZICommand(0x00, 0x00, 0x00, ConvertSpeedPercentage(speedPercent), 0x00);

        /// <summary>
        /// Iris codes 0x02 and 0x03 equal STX and ETX, so they are always sent escaped. IrisOpen
        /// yields 02 A9 FF 00 00 00 00 1B 82 54 03.
        /// </summary>
        public override byte[] IrisOpen() => CreatePTZICommand(0x00, 0x00, 0x00, 0x00, 0x02);

        public override byte[] IrisClose() => CreatePTZICommand(0x00, 0x00, 0x00, 0x00, 0x03);

        public override byte[] Home() => CreateHomeCommand();

        /// <summary>
        /// All five parameters are zero, so the checksum is 0xA9 ^ 0xFF = 0x56.
        /// </summary>
        public override byte[] Stop() => CreatePTZICommand(0x00, 0x00, 0x00, 0x00, 0x00);

        /// <summary>
        /// Presets are 1-based for callers and 0-based in the frame: preset 1 is sent as 0 and 250
        /// as 249. Zero or negative values send the home command instead, and values above 250
        /// return null.
        /// </summary>
        public override byte[] GotoPreset(int preset)
        {
            if (preset <= 0)
            {
                return CreateHomeCommand();
            }
            else if (preset <= 0xFA)
            {
                return CreateGotoPresetCommand((byte)(preset - 0x01));
            }

            return null;
        }

        /// <summary>
        /// Unlike GotoPreset, zero and negative values are rejected with null rather than mapped to
        /// home.
        /// </summary>
        public override byte[] SetPreset(int preset)
        {
            if ((preset <= 0) || (preset > 0xFA))
            {
                return null;
            }

            return CreateStorePresetCommand((byte)(preset - 0x01));
        }

        public override byte[] SetAuxiliary(byte number, bool on) => null;

        public override byte[] StartTour(byte number) => null;

        public override byte[] AutoFocus(byte value) => null;

        public override byte[] AutoIris(byte value) => null;

        public override byte[] BacklightCompensation(bool on) => null;
        public override byte[] InfraRed(byte value) => null;

        private byte[] CreatePTZICommand(byte panSpeed, byte tiltSpeed, byte zoomSpeed, byte focusSpeed, byte irisData)
        {
            return CreateCommand(CMD.PTZFI, new byte[] { panSpeed, tiltSpeed, zoomSpeed, focusSpeed, irisData });
        }

        private byte[] CreateHomeCommand()
        {
            return CreateCommand(CMD.HOME, new byte[0]);
        }

        private byte[] CreateGotoPresetCommand(byte presetPosition)
        {
            return CreateCommand(CMD.GOTO_POSITION, new byte[] { presetPosition });
        }

        private byte[] CreateStorePresetCommand(byte presetPosition)
        {
            return CreateCommand(CMD.STORE_POSITION, new byte[] { presetPosition });
        }

        /// <summary>
        /// The parameter count is checked for PTZFI (five) and for the two preset commands (one),
        /// and a mismatch returns null with no frame. HOME ignores its parameters and always writes
        /// a single 0x00 data byte.
        /// </summary>
        private byte[] CreateCommand(CMD cmd, params byte[] parameters)
        {
            byte[] command = null;
            // The checksum XORs the unescaped values of 0xA9, the command and the data, not the
            // stuffed bytes actually written. STX and ETX are excluded from it.
            byte checksum = 0x00;
            byte init = 0xA9;
            using (MemoryStream stream = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    writer.Write(STX);
                    checksum = init;
                    WriteEscapedByteValue(init, writer);
                    checksum ^= (byte)cmd;
                    WriteEscapedByteValue((byte)cmd, writer);

                    switch (cmd)
                    {
                        case CMD.PTZFI:
                            if (parameters.Length != 5)
                            {
                                return null;
                            }

                            checksum ^= parameters[0];
                            WriteEscapedByteValue(parameters[0], writer);

                            checksum ^= parameters[1];
                            WriteEscapedByteValue(parameters[1], writer);

                            checksum ^= parameters[2];
                            WriteEscapedByteValue(parameters[2], writer);

                            checksum ^= parameters[3];
                            WriteEscapedByteValue(parameters[3], writer);

                            checksum ^= parameters[4];
                            WriteEscapedByteValue(parameters[4], writer);
                            break;

                        // The home frame is 02 A9 29 00 80 03, since 0xA9 ^ 0x29 = 0x80.
                        case CMD.HOME:
                            checksum ^= 0x00;
                            WriteEscapedByteValue(0x00, writer);
                            break;

                        case CMD.GOTO_POSITION:
                        case CMD.STORE_POSITION:
                            if (parameters.Length != 1)
                            {
                                return null;
                            }

                            checksum ^= parameters[0];
                            WriteEscapedByteValue(parameters[0], writer);
                            break;
                    }

                    // The checksum is escaped too, so a checksum of 0x02, 0x03 or 0x1B is sent as
                    // two bytes.
                    WriteEscapedByteValue(checksum, writer);
                    writer.Write(ETX);

                    writer.Flush();

                    command = stream.ToArray();
                }
            }

            return command;
        }

        private void WriteEscapedByteValue(byte input, BinaryWriter writer)
        {
            // A null writer makes the call a no-op rather than throwing.
            if (writer == null)
            {
                return;
            }

            switch (input)
            {
                case STX:
                    writer.Write(ESC);
                    writer.Write(STUFFED_STX);
                    break;

                case ETX:
                    writer.Write(ESC);
                    writer.Write(STUFFED_ETX);
                    break;

                case ESC:
                    writer.Write(ESC);
                    writer.Write(ESC);
                    break;

                default:
                    writer.Write(input);
                    break;
            }
        }

        /// <summary>
        /// Clamps to 1–100 and scales via ceil(127·p/100): 1% gives 2, 50% gives 64 and 100% gives
        /// 127. The result never exceeds 127, so it stays positive as a signed byte.
        /// </summary>
        private byte ConvertSpeedPercentage(int speedPercent) => (byte)Math.Ceiling(127 * Math.Min(100, Math.Max(1, speedPercent)) / 100d);
    }
}
