/*
 * Builds control frames for a camera head identified by one ASCII address byte and returns them to
 * the caller, so every command is produced synchronously. Frames start with 0xff 0x30, then the
 * address character, 0x00 and an opcode, followed by ASCII-encoded parameters and a closing 0xef.
 * Moves and zooms first emit a speed frame for each motor involved, then the movement frame, all
 * passed to AppendArrays. The iris step is the only state kept between calls; a null return means
 * nothing is sent.
 */
using System;
using System.Text;

namespace Melledor.StreamingServer.PTZ
{
    class CanonTranslator : PTZTranslator
    {
        /// <summary>
        /// ASCII code placed third in each frame; the constructor replaces it.
        /// </summary>
        private byte _addressByteCode = 0x1e;
        /// <summary>
        /// Current iris step, kept within IRISMIN..IRISMAX and starting at 10. It is sent as two
        /// ASCII hex digits.
        /// </summary>
        private int _iris = 10;
        const int IRISMAX = 17;
        const int IRISMIN = 2;

        #region Public Methods

        public CanonTranslator(byte address)
            : base()
        {
            Address = address;
            // Takes the first character of the uppercase hex form. For example, address 10 gives
            // "A" (0x41) and address 1 gives "1" (0x31).
            _addressByteCode = Encoding.ASCII.GetBytes(Address.ToString("X"))[0];
        }

        public byte Address { get; private set; }

        public override int Capabilities
        {
            get
            {
                return 15204351;
            }
        }

        public override void Init()
        {
            base.Init();
            // Sent straight through the message event at start-up, with 0x30 in the address
            // position instead of _addressByteCode.
            OnMessageEvent(new byte[] { 0xff, 0x30, 0x30, 0x00, 0x8f, 0x31, 0xef });
        }

        public override byte[] Up(int speedPercent)
        {
            // The tilt speed frame precedes the move frame. The two bytes before 0xef select the
            // direction, 0x30 0x31 here.
            return AppendArrays(GetSpeedMessage(PTZMotor.Tilt, speedPercent), new byte[] { 0xff, 0x30, _addressByteCode, 0x00, 0x60, 0x30, 0x31, 0xef });
        }

        public override byte[] Down(int speedPercent)
        {
            return AppendArrays(GetSpeedMessage(PTZMotor.Tilt, speedPercent), new byte[] { 0xff, 0x30, _addressByteCode, 0x00, 0x60, 0x30, 0x32, 0xef });
        }

        public override byte[] Left(int speedPercent)
        {
            return AppendArrays(GetSpeedMessage(PTZMotor.Pan, speedPercent), new byte[] { 0xff, 0x30, _addressByteCode, 0x00, 0x60, 0x32, 0x30, 0xef });
        }

        public override byte[] Right(int speedPercent)
        {
            return AppendArrays(GetSpeedMessage(PTZMotor.Pan, speedPercent), new byte[] { 0xff, 0x30, _addressByteCode, 0x00, 0x60, 0x31, 0x30, 0xef });
        }

        public override byte[] UpLeft(int panSpeedPercent, int tiltSpeedPercent)
        {
            // Diagonals send a pan speed frame and a tilt speed frame before the move frame.
            return AppendArrays(GetSpeedMessage(PTZMotor.Pan, panSpeedPercent),
                GetSpeedMessage(PTZMotor.Tilt, tiltSpeedPercent),
                new byte[] { 0xff, 0x30, _addressByteCode, 0x00, 0x60, 0x32, 0x31, 0xef });
        }

        public override byte[] UpRight(int panSpeedPercent, int tiltSpeedPercent)
        {
            return AppendArrays(GetSpeedMessage(PTZMotor.Pan, panSpeedPercent),
                GetSpeedMessage(PTZMotor.Tilt, tiltSpeedPercent),
                new byte[] { 0xff, 0x30, _addressByteCode, 0x00, 0x60, 0x31, 0x31, 0xef });
        }

        public override byte[] DownLeft(int panSpeedPercent, int tiltSpeedPercent)
        {
            return AppendArrays(GetSpeedMessage(PTZMotor.Pan, panSpeedPercent),
                GetSpeedMessage(PTZMotor.Tilt, tiltSpeedPercent),
                new byte[] { 0xff, 0x30, _addressByteCode, 0x00, 0x60, 0x32, 0x32, 0xef });
        }

        public override byte[] DownRight(int panSpeedPercent, int tiltSpeedPercent)
        {
            return AppendArrays(GetSpeedMessage(PTZMotor.Pan, panSpeedPercent),
                GetSpeedMessage(PTZMotor.Tilt, tiltSpeedPercent),
                new byte[] { 0xff, 0x30, _addressByteCode, 0x00, 0x60, 0x31, 0x32, 0xef });
        }

        public override byte[] ZoomIn(int speedPercent)
        {
            return AppendArrays(GetSpeedMessage(PTZMotor.Zoom, speedPercent), new byte[] { 0xff, 0x30, _addressByteCode, 0x00, 0xa2, 0x32, 0xef });
        }

        public override byte[] ZoomOut(int speedPercent)
        {
            return AppendArrays(GetSpeedMessage(PTZMotor.Zoom, speedPercent), new byte[] { 0xff, 0x30, _addressByteCode, 0x00, 0xa2, 0x31, 0xef });
        }

        /// <summary>
        /// speedPercent is unused; focus frames carry no speed.
        /// </summary>
        public override byte[] FocusNear(int speedPercent)
        {
            return new byte[] { 0xff, 0x30, _addressByteCode, 0x00, 0xa1, 0x32, 0xef };
        }

        public override byte[] FocusFar(int speedPercent)
        {
            return new byte[] { 0xff, 0x30, _addressByteCode, 0x00, 0xa1, 0x33, 0xef };
        }

        public override byte[] IrisOpen()
        {
            // Steps first, then checks. From 10, one call sends 11 as "0B" (0x30 0x42); at 17 the
            // step to 18 fails, the value goes back to 17 and null is returned.
            if (++_iris <= IRISMAX)
            {
                byte[] bytes = Encoding.ASCII.GetBytes(_iris.ToString("X2"));
                return new byte[] { 0xff, 0x30, _addressByteCode, 0x00, 0xa5, 0x39, bytes[0], bytes[1], 0xef };
            }
            _iris = IRISMAX;
            return null;
        }

        public override byte[] IrisClose()
        {
            // Mirrors IrisOpen: if the step falls below 2, the value is restored to 2 and nothing
            // is sent.
            if (--_iris >= IRISMIN)
            {
                byte[] bytes = Encoding.ASCII.GetBytes(_iris.ToString("X2"));
                return new byte[] { 0xff, 0x30, _addressByteCode, 0x00, 0xa5, 0x39, bytes[0], bytes[1], 0xef };
            }
            _iris = IRISMIN;
            return null;
        }

        public override byte[] Home()
        {
            return new byte[] { 0xff, 0x30, _addressByteCode, 0x00, 0x57, 0xef };
        }

        public override byte[] Stop()
        {
            // Two frames: the pan/tilt movement frame with 0x30 0x30, and the zoom frame with
            // 0x30.
            return AppendArrays(new byte[] { 0xff, 0x30, _addressByteCode, 0x00, 0x60, 0x30, 0x30, 0xef }, new byte[] { 0xff, 0x30, _addressByteCode, 0x00, 0xa2, 0x30, 0xef });
        }

        public override byte[] GotoPreset(int preset)
        {
            // Only presets 1..5 are accepted. The number is ORed into 0x30, so preset 3 becomes
            // 0x33.
            return preset <= 0 || preset >= 6 ? null : new byte[] { 0xff, 0x30, _addressByteCode, 0x00, 0x8a, (byte)(0x30 | preset), 0xef };
        }

        public override byte[] SetPreset(int preset)
        {
            return preset <= 0 || preset >= 6 ? null : new byte[] { 0xff, 0x30, _addressByteCode, 0x00, 0x89, (byte)(0x30 | preset), 0xef };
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
            // Value 1 uses opcode 0xb1, while 0 and 2 use 0xa1; other values return null.
            if (value == 0)
            {
                return new byte[] { 0xff, 0x30, _addressByteCode, 0x00, 0xa1, 0x30, 0xef };
            }
            if (value == 1)
            {
                return new byte[] { 0xff, 0x30, _addressByteCode, 0x00, 0xb1, 0x31, 0xef };
            }
            if (value == 2)
            {
                return new byte[] { 0xff, 0x30, _addressByteCode, 0x00, 0xa1, 0x31, 0xef };
            }
            return null;
        }

        public override byte[] AutoIris(byte value)
        {
            // Values 0 and 1 produce the same frame, 2 sends 0x33, and other values return null.
            if (value == 0)
            {
                return new byte[] { 0xff, 0x30, _addressByteCode, 0x00, 0xa5, 0x32, 0xef };
            }
            if (value == 1)
            {
                return new byte[] { 0xff, 0x30, _addressByteCode, 0x00, 0xa5, 0x32, 0xef };
            }
            if (value == 2)
            {
                return new byte[] { 0xff, 0x30, _addressByteCode, 0x00, 0xa5, 0x33, 0xef };
            }
            return null;
        }

        public override byte[] BacklightCompensation(bool on)
        {
            var bytes = new byte[] { 0xff, 0x30, 0x00, 0x00, 0xa5, 0x00, 0xef };
            bytes[2] = _addressByteCode;
            bytes[5] = (byte)(on ? 0x31 : 0x30);
            return bytes;
        }

        public override byte[] InfraRed(byte value)
        {
            return null;
        }

        #endregion Public Methods

        #region Private Methods

        private byte[] GetSpeedMessage(PTZMotor ptzMotor, int speedPercent)
        {
            // The percent is clamped to 1..100, scaled per motor, and written as ASCII hex digits.
            speedPercent = Math.Min(100, Math.Max(1, speedPercent));
            switch (ptzMotor)
            {
                case PTZMotor.Pan:
                    {
                        // Pan gives 15..800 in three digits. For example, 1% gives ceil(7.93)+7 =
                        // 15 ("00F"), 50% gives 397+7 = 404 ("194"), and 100% gives 800 ("320").
                        int value = (int)(Math.Ceiling(793 * speedPercent / 100.0) + 7);
                        var bytes = Encoding.ASCII.GetBytes(value.ToString("X3"));
                        return new byte[] { 0xff, 0x30, _addressByteCode, 0x00, 0x50, bytes[0], bytes[1], bytes[2], 0xef };
                    }
                case PTZMotor.Tilt:
                    {
                        // Tilt gives 14..622. For example, 1% gives ceil(6.15)+7 = 14 ("00E"), and
                        // 100% gives 622 ("26E").
                        int value = (int)(Math.Ceiling(615 * speedPercent / 100.0) + 7);
                        var bytes = Encoding.ASCII.GetBytes(value.ToString("X3"));
                        return new byte[] { 0xff, 0x30, _addressByteCode, 0x00, 0x51, bytes[0], bytes[1], bytes[2], 0xef };
                    }
                case PTZMotor.Zoom:
                    {
                        // Zoom gives one digit, 0..7. For example, 1% gives ceil(0.08)-1 = 0, 50%
                        // gives 3, and 100% gives 7.
                        int value = (int)(Math.Ceiling(8 * speedPercent / 100.0) - 1);
                        var bytes = Encoding.ASCII.GetBytes(value.ToString("X"));
                        return new byte[] { 0xff, 0x30, _addressByteCode, 0x00, 0xb4, 0x31, bytes[0], 0xef };
                    }
            }
            // Any other motor yields null, with no speed frame.
            return null;
        }

        #endregion Private Methods

    }
}
