/*
 * Builds ASCII text command frames for a pan-tilt-zoom head. Every motion, stop and preset method
 * formats its fields into a StringBuilder, copies the ASCII bytes behind a leading 0x0A byte and
 * ends the frame with one checksum byte: the XOR of all earlier bytes with the high bit then
 * flipped. The Address and ControlFlag chosen at construction are written into every frame, and
 * ConvertSpeedPercentage scales caller percentages into the speed fields. StartTour returns two
 * frames back to back, a store-preset frame followed by the tour frame. Operations the class does
 * not encode return null.
 */
using System;
using System.Linq;
using System.Text;

namespace Melledor.StreamingServer.PTZ
{
    /// <summary>
    /// Address and ControlFlag are only set in the constructor, so each method builds an
    /// independent array and no call depends on an earlier one.
    /// </summary>
    internal class ForwardVisionTranslator:PTZTranslator
    {
        /// <summary>
        /// Defaults to address 0x01 and control byte 0x02, which the three-argument constructor
        /// maps to Simplex.
        /// </summary>
        public ForwardVisionTranslator() : this(0x01) { }

        /// <summary>
        /// Passes 0x02 as the control byte, so frames built by this instance use Simplex.
        /// </summary>
        public ForwardVisionTranslator(byte address) : this(address, 0x02) { }

        /// <summary>
        /// The raw control byte is not stored. 0x04 selects HalfDuplex, 0x06 selects FullDuplex,
        /// and every other value, 0x00 and 0x02 included, falls back to Simplex.
        /// </summary>
        public ForwardVisionTranslator(byte address, byte controlFlag)
        {
            this.Address = address;
            switch (controlFlag)
            {
                case 0x04:
                    this.ControlFlag = PTZ.ControlFlag.HalfDuplex;
                    break;

                case 0x06:
                    this.ControlFlag = PTZ.ControlFlag.FullDuplex;
                    break;

                // Unrecognised control bytes are not rejected; they become Simplex without any
                // error.
                default:
                    this.ControlFlag = PTZ.ControlFlag.Simplex;
                    break;
            }
        }

        /// <summary>
        /// Fixed capability bit mask reported through the PTZTranslator base; it does not change
        /// with Address or ControlFlag.
        /// </summary>
        public override int Capabilities => 0x17C3FF;

        /// <summary>
        /// Written as two uppercase hex characters at the start of every frame, so address 0x01
        /// becomes "01" and 0xAB becomes "AB".
        /// </summary>
        public byte Address { get; private set; }

        /// <summary>
        /// Cast to byte and written with ToString(), which gives decimal digits rather than hex, so
        /// the width of this field follows the enum's numeric value.
        /// </summary>
        public ControlFlag ControlFlag { get; private set; }

        /// <summary>
        /// Tilt-up frame: command 2 is "08", the tilt speed goes in command 6, and command 5, which
        /// carries pan speed in the pan frames, stays "00".
        /// </summary>
        public override byte[] Up(int speedPercent)
        {
            StringBuilder sb = new StringBuilder("");

            sb.Append(Address.ToString("X2"));      //Adresss
            sb.Append("12");                        //Fixed
            sb.Append(((byte)ControlFlag).ToString());  //Control Flag
            sb.Append("G");                         //Fixed
            sb.Append("08");                        //Command 2
            sb.Append("30");                        //Command 3
            sb.Append("00");                        //Command 4
            sb.Append("00");                        //Command 5
            // With the default constructor and 50%, the tilt speed is 128 (0x80), so the text
            // reads "0112", then the control digits, then "G0830000080".
            sb.Append(ConvertSpeedPercentage(PTZMotor.Tilt, speedPercent).ToString("X2"));   //Command 6

            // The array is two bytes longer than the text. Index 0 holds the 0x0A lead byte, and
            // the last index holds the checksum, which starts at zero because new arrays are
            // zero-filled. ASCII encodes each character as one byte, so the text fills indices 1
            // to Length-2 exactly.
            byte[] ptziCommand = new byte[sb.Length + 2];
            ptziCommand[0] = 0x0A;
            Buffer.BlockCopy(Encoding.ASCII.GetBytes(sb.ToString()), 0, ptziCommand, 1, sb.Length);

            // The loop stops before the last byte, so the checksum covers the 0x0A lead byte and
            // every text byte but not itself.
            for (int index = 0; index < ptziCommand.Length - 1; index++)
            {
                ptziCommand[ptziCommand.Length - 1] ^= ptziCommand[index];
            }

            // Every byte XORed so far is below 0x80, being 0x0A or an ASCII character. After the
            // high bit is flipped, the checksum byte always falls in 0x80–0xFF, unlike every other
            // byte in the frame.
            ptziCommand[ptziCommand.Length - 1] ^= 0x80;

            return ptziCommand;
        }

        /// <summary>
        /// Same layout as Up, with command 2 "0C"; the tilt speed again sits in command 6.
        /// </summary>
        public override byte[] Down(int speedPercent)
        {
            StringBuilder sb = new StringBuilder("");

            sb.Append(Address.ToString("X2"));      //Adresss
            sb.Append("12");                        //Fixed
            sb.Append(((byte)ControlFlag).ToString());  //Control Flag
            sb.Append("G");                         //Fixed
            sb.Append("0C");                        //Command 2
            sb.Append("30");                        //Command 3
            sb.Append("00");                        //Command 4
            sb.Append("00");                        //Command 5
            sb.Append(ConvertSpeedPercentage(PTZMotor.Tilt, speedPercent).ToString("X2"));   //Command 6

            byte[] ptziCommand = new byte[sb.Length + 2];
            ptziCommand[0] = 0x0A;
            Buffer.BlockCopy(Encoding.ASCII.GetBytes(sb.ToString()), 0, ptziCommand, 1, sb.Length);

            for (int index = 0; index < ptziCommand.Length - 1; index++)
            {
                ptziCommand[ptziCommand.Length - 1] ^= ptziCommand[index];
            }

            ptziCommand[ptziCommand.Length - 1] ^= 0x80;

            return ptziCommand;
        }

        /// <summary>
        /// Pan-left frame: command 2 is "02", the pan speed goes in command 5, and command 6 is
        /// left "00".
        /// </summary>
        public override byte[] Left(int speedPercent)
        {
            StringBuilder sb = new StringBuilder("");

            sb.Append(Address.ToString("X2"));      //Adresss
            sb.Append("12");                        //Fixed
            sb.Append(((byte)ControlFlag).ToString());  //Control Flag
            sb.Append("G");                         //Fixed
            sb.Append("02");                        //Command 2
            sb.Append("30");                        //Command 3
            sb.Append("00");                        //Command 4
            sb.Append(ConvertSpeedPercentage(PTZMotor.Pan, speedPercent).ToString("X2"));   //Command 5
            sb.Append("00");                        //Command 6

            byte[] ptziCommand = new byte[sb.Length + 2];
            ptziCommand[0] = 0x0A;
            Buffer.BlockCopy(Encoding.ASCII.GetBytes(sb.ToString()), 0, ptziCommand, 1, sb.Length);

            for (int index = 0; index < ptziCommand.Length - 1; index++)
            {
                ptziCommand[ptziCommand.Length - 1] ^= ptziCommand[index];
            }

            ptziCommand[ptziCommand.Length - 1] ^= 0x80;

            return ptziCommand;
        }

        /// <summary>
        /// Same layout as Left except that command 2 is "03".
        /// </summary>
        public override byte[] Right(int speedPercent)
        {
            StringBuilder sb = new StringBuilder("");

            sb.Append(Address.ToString("X2"));      //Adresss
            sb.Append("12");                        //Fixed
            sb.Append(((byte)ControlFlag).ToString());  //Control Flag
            sb.Append("G");                         //Fixed
            sb.Append("03");                        //Command 2
            sb.Append("30");                        //Command 3
            sb.Append("00");                        //Command 4
            sb.Append(ConvertSpeedPercentage(PTZMotor.Pan, speedPercent).ToString("X2"));   //Command 5
            sb.Append("00");                        //Command 6

            byte[] ptziCommand = new byte[sb.Length + 2];
            ptziCommand[0] = 0x0A;
            Buffer.BlockCopy(Encoding.ASCII.GetBytes(sb.ToString()), 0, ptziCommand, 1, sb.Length);

            for (int index = 0; index < ptziCommand.Length - 1; index++)
            {
                ptziCommand[ptziCommand.Length - 1] ^= ptziCommand[index];
            }

            ptziCommand[ptziCommand.Length - 1] ^= 0x80;

            return ptziCommand;
        }

        /// <summary>
        /// Diagonal frames fill both speed slots, pan in command 5 and tilt in command 6. Command 2
        /// is "0A" here, "0B" for UpRight, "0E" for DownLeft and "0F" for DownRight.
        /// </summary>
        public override byte[] UpLeft(int panSpeedPercent, int tiltSpeedPercent)
        {
            StringBuilder sb = new StringBuilder("");

            sb.Append(Address.ToString("X2"));      //Adresss
            sb.Append("12");                        //Fixed
            sb.Append(((byte)ControlFlag).ToString());  //Control Flag
            sb.Append("G");                         //Fixed
            sb.Append("0A");                        //Command 2
            sb.Append("30");                        //Command 3
            sb.Append("00");                        //Command 4
            sb.Append(ConvertSpeedPercentage(PTZMotor.Pan, panSpeedPercent).ToString("X2")); //Command 5
            sb.Append(ConvertSpeedPercentage(PTZMotor.Tilt, tiltSpeedPercent).ToString("X2"));   //Command 6

            byte[] ptziCommand = new byte[sb.Length + 2];
            ptziCommand[0] = 0x0A;
            Buffer.BlockCopy(Encoding.ASCII.GetBytes(sb.ToString()), 0, ptziCommand, 1, sb.Length);

            for (int index = 0; index < ptziCommand.Length - 1; index++)
            {
                ptziCommand[ptziCommand.Length - 1] ^= ptziCommand[index];
            }

            ptziCommand[ptziCommand.Length - 1] ^= 0x80;

            return ptziCommand;
        }

        /// <summary>
        /// The two speeds are converted independently, so 100% pan with 1% tilt yields "FF"
        /// followed by "03".
        /// </summary>
        public override byte[] UpRight(int panSpeedPercent, int tiltSpeedPercent)
        {
            StringBuilder sb = new StringBuilder("");

            sb.Append(Address.ToString("X2"));      //Adresss
            sb.Append("12");                        //Fixed
            sb.Append(((byte)ControlFlag).ToString());  //Control Flag
            sb.Append("G");                         //Fixed
            sb.Append("0B");                        //Command 2
            sb.Append("30");                        //Command 3
            sb.Append("00");                        //Command 4
            sb.Append(ConvertSpeedPercentage(PTZMotor.Pan, panSpeedPercent).ToString("X2")); //Command 5
            sb.Append(ConvertSpeedPercentage(PTZMotor.Tilt, tiltSpeedPercent).ToString("X2"));   //Command 6

            byte[] ptziCommand = new byte[sb.Length + 2];
            ptziCommand[0] = 0x0A;
            Buffer.BlockCopy(Encoding.ASCII.GetBytes(sb.ToString()), 0, ptziCommand, 1, sb.Length);

            for (int index = 0; index < ptziCommand.Length - 1; index++)
            {
                ptziCommand[ptziCommand.Length - 1] ^= ptziCommand[index];
            }

            ptziCommand[ptziCommand.Length - 1] ^= 0x80;

            return ptziCommand;
        }

        /// <summary>
        /// Like the other motion frames, this one is 18 bytes when the control flag prints as one
        /// digit: 16 text characters plus the lead and checksum bytes.
        /// </summary>
        public override byte[] DownLeft(int panSpeedPercent, int tiltSpeedPercent)
        {
            StringBuilder sb = new StringBuilder("");

            sb.Append(Address.ToString("X2"));      //Adresss
            sb.Append("12");                        //Fixed
            sb.Append(((byte)ControlFlag).ToString());  //Control Flag
            sb.Append("G");                         //Fixed
            sb.Append("0E");                        //Command 2
            sb.Append("30");                        //Command 3
            sb.Append("00");                        //Command 4
            sb.Append(ConvertSpeedPercentage(PTZMotor.Pan, panSpeedPercent).ToString("X2"));    //Command 5
            sb.Append(ConvertSpeedPercentage(PTZMotor.Tilt, tiltSpeedPercent).ToString("X2"));   //Command 6

            byte[] ptziCommand = new byte[sb.Length + 2];
            ptziCommand[0] = 0x0A;
            Buffer.BlockCopy(Encoding.ASCII.GetBytes(sb.ToString()), 0, ptziCommand, 1, sb.Length);

            for (int index = 0; index < ptziCommand.Length - 1; index++)
            {
                ptziCommand[ptziCommand.Length - 1] ^= ptziCommand[index];
            }

            ptziCommand[ptziCommand.Length - 1] ^= 0x80;

            return ptziCommand;
        }

        /// <summary>
        /// Command 2 "0F" completes the diagonal set.
        /// </summary>
        public override byte[] DownRight(int panSpeedPercent, int tiltSpeedPercent)
        {
            StringBuilder sb = new StringBuilder("");

            sb.Append(Address.ToString("X2"));      //Adresss
            sb.Append("12");                        //Fixed
            sb.Append(((byte)ControlFlag).ToString());  //Control Flag
            sb.Append("G");                         //Fixed
            sb.Append("0F");                        //Command 2
            sb.Append("30");                        //Command 3
            sb.Append("00");                        //Command 4
            sb.Append(ConvertSpeedPercentage(PTZMotor.Pan, panSpeedPercent).ToString("X2"));    //Command 5
            sb.Append(ConvertSpeedPercentage(PTZMotor.Tilt, tiltSpeedPercent).ToString("X2"));   //Command 6

            byte[] ptziCommand = new byte[sb.Length + 2];
            ptziCommand[0] = 0x0A;
            Buffer.BlockCopy(Encoding.ASCII.GetBytes(sb.ToString()), 0, ptziCommand, 1, sb.Length);

            for (int index = 0; index < ptziCommand.Length - 1; index++)
            {
                ptziCommand[ptziCommand.Length - 1] ^= ptziCommand[index];
            }

            ptziCommand[ptziCommand.Length - 1] ^= 0x80;

            return ptziCommand;
        }

        /// <summary>
        /// Zoom frames carry no speed value. The converted zoom speed is only 0 or 1, so it just
        /// chooses command 3: "30" for 1–50% and "32" for 51–100%. Commands 4 to 6 stay "00".
        /// </summary>
        public override byte[] ZoomIn(int speedPercent)
        {
            StringBuilder sb = new StringBuilder("");

            sb.Append(Address.ToString("X2"));      //Adresss
            sb.Append("12");                        //Fixed
            sb.Append(((byte)ControlFlag).ToString());  //Control Flag
            sb.Append("G");                         //Fixed
            sb.Append("20");                        //Command 2
            // At 50% the zoom speed is ceil(1.0) − 1 = 0, which gives "30". At 51% it is
            // ceil(1.02) − 1 = 1, which gives "32".
            sb.Append((ConvertSpeedPercentage(PTZMotor.Zoom, speedPercent) == 0x00) ? "30" : "32");                        //Command 3
            sb.Append("00");                        //Command 4
            sb.Append("00");                        //Command 5
            sb.Append("00");                        //Command 6

            byte[] ptziCommand = new byte[sb.Length + 2];
            ptziCommand[0] = 0x0A;
            Buffer.BlockCopy(Encoding.ASCII.GetBytes(sb.ToString()), 0, ptziCommand, 1, sb.Length);

            for (int index = 0; index < ptziCommand.Length - 1; index++)
            {
                ptziCommand[ptziCommand.Length - 1] ^= ptziCommand[index];
            }

            ptziCommand[ptziCommand.Length - 1] ^= 0x80;

            return ptziCommand;
        }

        /// <summary>
        /// Same as ZoomIn except that command 2 is "30".
        /// </summary>
        public override byte[] ZoomOut(int speedPercent)
        {
            StringBuilder sb = new StringBuilder("");

            sb.Append(Address.ToString("X2"));      //Adresss
            sb.Append("12");                        //Fixed
            sb.Append(((byte)ControlFlag).ToString());  //Control Flag
            sb.Append("G");                         //Fixed
            sb.Append("30");                        //Command 2
            sb.Append((ConvertSpeedPercentage(PTZMotor.Zoom, speedPercent) == 0x00) ? "30" : "32");                        //Command 3
            sb.Append("00");                        //Command 4
            sb.Append("00");                        //Command 5
            sb.Append("00");                        //Command 6

            byte[] ptziCommand = new byte[sb.Length + 2];
            ptziCommand[0] = 0x0A;
            Buffer.BlockCopy(Encoding.ASCII.GetBytes(sb.ToString()), 0, ptziCommand, 1, sb.Length);

            for (int index = 0; index < ptziCommand.Length - 1; index++)
            {
                ptziCommand[ptziCommand.Length - 1] ^= ptziCommand[index];
            }

            ptziCommand[ptziCommand.Length - 1] ^= 0x80;

            return ptziCommand;
        }

        /// <summary>
        /// Focus, iris, auxiliary, auto-focus, auto-iris, backlight and infrared requests are not
        /// encoded by this class and return null, so callers must handle a null frame.
        /// </summary>
        public override byte[] FocusNear(int speedPercent)
        {
            return null;
        }
        public override byte[] FocusFar(int speedPercent)
        {
            return null;
        }

        public override byte[] IrisOpen()
        {
            return null;
        }
        public override byte[] IrisClose()
        {
            return null;
        }

        /// <summary>
        /// Sends exactly the frame that GotoPreset(1) builds.
        /// </summary>
        public override byte[] Home() => GotoPreset(1);

        /// <summary>
        /// Uses the same layout as the motion frames, with command 2 "00" and both speed slots
        /// "00"; command 3 keeps "30".
        /// </summary>
        public override byte[] Stop()
        {
            StringBuilder sb = new StringBuilder("");

            sb.Append(Address.ToString("X2"));      //Adresss
            sb.Append("12");                        //Fixed
            sb.Append(((byte)ControlFlag).ToString());  //Control Flag
            sb.Append("G");                         //Fixed
            sb.Append("00");                        //Command 2
            sb.Append("30");                        //Command 3
            sb.Append("00");                        //Command 4
            sb.Append("00");                        //Command 5
            sb.Append("00");                        //Command 6

            byte[] ptziCommand = new byte[sb.Length + 2];
            ptziCommand[0] = 0x0A;
            Buffer.BlockCopy(Encoding.ASCII.GetBytes(sb.ToString()), 0, ptziCommand, 1, sb.Length);

            for (int index = 0; index < ptziCommand.Length - 1; index++)
            {
                ptziCommand[ptziCommand.Length - 1] ^= ptziCommand[index];
            }

            ptziCommand[ptziCommand.Length - 1] ^= 0x80;

            return ptziCommand;
        }


        /// <summary>
        /// Preset frames use a shorter layout with no "G" field: address, "0A", the control digits,
        /// the letter "L" and the preset as two hex characters. Presets outside 1–255 return null
        /// instead of a frame.
        /// </summary>
        public override byte[] GotoPreset(int preset)
        {
            StringBuilder sb = new StringBuilder("");

            byte[] ptziCommand = null;
            // The upper bound keeps preset.ToString("X2") at two characters; 256 would print "100"
            // and lengthen the frame.
            if (preset > 0x00 && preset <= 0xFF)
            {
                sb.Append(Address.ToString("X2"));      //Adresss
                sb.Append("0A");                        //Command 2
                sb.Append(((byte)ControlFlag).ToString());  //Control Flag
                sb.Append("L");                         //Command1
                // Preset 16 is written as "10" and preset 255 as "FF".
                sb.Append(preset.ToString("X2"));       //Command 3

                ptziCommand = new byte[sb.Length + 2];
                ptziCommand[0] = 0x0A;
                Buffer.BlockCopy(Encoding.ASCII.GetBytes(sb.ToString()), 0, ptziCommand, 1, sb.Length);

                // Same checksum rule as the motion frames: the XOR of the 0x0A byte and the text,
                // then the high bit flipped.
                for (int p = 0; p < ptziCommand.Length - 1; p++)
                {
                    ptziCommand[ptziCommand.Length - 1] ^= ptziCommand[p];
                }

                ptziCommand[ptziCommand.Length - 1] ^= 0x80;
            }

            return ptziCommand;
        }

        /// <summary>
        /// Same layout as GotoPreset, with the letter "M" in place of "L"; the range and the null
        /// result are identical.
        /// </summary>
        public override byte[] SetPreset(int preset)
        {
            StringBuilder sb = new StringBuilder("");

            byte[] ptziCommand = null;
            if (preset > 0x00 && preset <= 0xFF)
            {
                sb.Append(Address.ToString("X2"));      //Adresss
                sb.Append("0A");                        //Command 2
                sb.Append(((byte)ControlFlag).ToString());  //Control Flag
                sb.Append("M");                         //Command1
                sb.Append(preset.ToString("X2"));       //Command 3

                ptziCommand = new byte[sb.Length + 2];
                ptziCommand[0] = 0x0A;
                Buffer.BlockCopy(Encoding.ASCII.GetBytes(sb.ToString()), 0, ptziCommand, 1, sb.Length);

                for (int p = 0; p < ptziCommand.Length - 1; p++)
                {
                    ptziCommand[ptziCommand.Length - 1] ^= ptziCommand[p];
                }

                ptziCommand[ptziCommand.Length - 1] ^= 0x80;
            }

            return ptziCommand;
        }

        public override byte[] SetAuxiliary(byte number, bool on)
        {
            return null;
        }

        /// <summary>
        /// Returns two frames in one array. The first is a store-preset frame for preset 211 to
        /// 216; the second is a tour frame built from the address, "08", the control digits and
        /// "T".
        /// </summary>
        public override byte[] StartTour(byte number)
        {
            // The tour number is clamped to 1–6, so 0 maps to preset 211, 3 to 213, and anything
            // above 6 to 216. These stay inside SetPreset's 1–255 range, so setPresetCommand is
            // never null here.
            byte[] setPresetCommand = SetPreset(210 + Math.Max(1, Math.Min((int)number, 0x06)));
            StringBuilder sb = new StringBuilder("");

            sb.Append(Address.ToString("X2"));      //Adresss
            sb.Append("08");                        //Command 2
            sb.Append(((byte)ControlFlag).ToString());  //Control Flag
            sb.Append("T");                         //Command1

            byte[] ptziCommand = new byte[sb.Length + 2];
            ptziCommand[0] = 0x0A;
            Buffer.BlockCopy(Encoding.ASCII.GetBytes(sb.ToString()), 0, ptziCommand, 1, sb.Length);

            for (int p = 0; p < ptziCommand.Length - 1; p++)
            {
                ptziCommand[ptziCommand.Length - 1] ^= ptziCommand[p];
            }

            ptziCommand[ptziCommand.Length - 1] ^= 0x80;

            // The store-preset bytes come first and the tour frame follows directly, with no
            // separator beyond each frame's own 0x0A lead byte.
            byte[] outputBytes = new byte[setPresetCommand.Length + ptziCommand.Length];

            Buffer.BlockCopy(setPresetCommand, 0, outputBytes, 0, setPresetCommand.Length);
            Buffer.BlockCopy(ptziCommand, 0, outputBytes, setPresetCommand.Length, ptziCommand.Length);

            return outputBytes;
        }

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
        /// Clamps to 1–100 first, so 0 and negative values act as 1% and values above 100 act as
        /// 100%. Pan and tilt map to 3–255 via ceil(255·p/100), e.g. 50% gives 127.5 and rounds up
        /// to 128. Zoom maps to 0 or 1, and any other motor returns 0.
        /// </summary>
        private byte ConvertSpeedPercentage(PTZMotor ptzMotor, int speedPercent)
        {
            speedPercent = Math.Min(100, Math.Max(1, speedPercent));
            switch (ptzMotor)
            {
                case PTZMotor.Pan:      //byte is well-suited as it is 8Bit
                    return (byte)Math.Ceiling(255 * speedPercent / 100D);
                case PTZMotor.Tilt:
                    return (byte)Math.Ceiling(255 * speedPercent / 100D);

                case PTZMotor.Zoom:
                    return (byte)(Math.Ceiling(2 * speedPercent / 100D) - 1);

                default:
                    return 0x00;
            }
        }


    }
}
