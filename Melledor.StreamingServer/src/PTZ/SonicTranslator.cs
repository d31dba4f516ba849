/*
 * Builds 3-byte frames: a COMMAND byte, one argument byte, and a checksum equal to their sum mod
 * 256. Motion methods return a pan frame and a tilt frame together. Adding 128 to a speed sets the
 * high bit, which marks tilt up, pan right and zoom out; without it, the frame means down, left or
 * zoom in. Focus, home and presets send KEYCOMMAND codes through KEYCMD. Stop sends zero frames
 * for pan, tilt, zoom and key. Iris, preset storing, auxiliaries, tours and imaging are
 * unsupported and return null. PTZTranslator.Create builds this translator only when mode is not
 * 0xFF.
 */
namespace Melledor.StreamingServer.PTZ
{
    using System;
    using System.Linq;
    using Melledor.StreamingServer.CommsMessages.PassThrough;


    internal class SonicTranslator : PTZTranslator
    {
        /// <summary>
        /// The first byte of every frame, with values 128–132.
        /// </summary>
        enum COMMAND : byte
        {
            PANCMD = 128,
            TILTCMD = 129,
            KEYCMD = 130,
            LEDCMD = 131,
            ZOOMCMD = 132
        }

        /// <summary>
        /// Key codes sent as the KEYCMD argument. They also form the only preset numbers GotoPreset
        /// accepts: 7–14, 16–25 and 28–33, with gaps at 15, 26 and 27.
        /// </summary>
        enum KEYCOMMAND : int
        {
            FF_KEY = 7,
            STEP_F_KEY,
            STEP_REV_KEY,
            REWIND_KEY,
            PLAY_KEY,
            BLC_KEY,
            FOC_OUT_KEY,
            FOC_IN_KEY,
            STOP_KEY = 16,
            AUTO_KEY,
            GN_DN_KEY,
            GN_UP_KEY,
            CAMERA_KEY,
            RECORD_KEY,
            MODE_KEY,
            ZM_OUT_KEY,
            ZM_IN_KEY,
            STANDBY_KEY,
            CAMERA1_KEY = 28,
            CAMERA2_KEY,
            CAMERA3_KEY,
            CAMERA4_KEY,
            CAMERA5_KEY,
            CAMERA6_KEY
        }

        public SonicTranslator()
        {
        }

        public override int Capabilities
        {
            get { return 0x6CFFF; }
        }

        public override byte[] Up(int speedPercent)
        {
            byte speed = this.ConvertSpeedPercent(PTZMotor.Tilt, speedPercent);
            // The pan frame with speed 0 comes first, so any pan in progress stops. Converted
            // speeds are 50–126, so adding 128 gives 178–254 and never overflows the byte.
            return this.AppendArrays(GetMessage(COMMAND.PANCMD, 0), GetMessage(COMMAND.TILTCMD, (byte)(speed + 128)));
        }

        public override byte[] Down(int speedPercent)
        {
            byte speed = this.ConvertSpeedPercent(PTZMotor.Tilt, speedPercent);
            // Down is the tilt frame without the high bit.
            return this.AppendArrays(GetMessage(COMMAND.PANCMD, 0), GetMessage(COMMAND.TILTCMD, speed));
        }

        public override byte[] Left(int speedPercent)
        {
            byte speed = this.ConvertSpeedPercent(PTZMotor.Pan, speedPercent);
            // For horizontal moves the zero frame is tilt instead, and left leaves the pan speed
            // unflagged.
            return this.AppendArrays(GetMessage(COMMAND.TILTCMD, 0), GetMessage(COMMAND.PANCMD, speed));
        }

        public override byte[] Right(int speedPercent)
        {
            byte speed = this.ConvertSpeedPercent(PTZMotor.Pan, speedPercent);
            return this.AppendArrays(GetMessage(COMMAND.TILTCMD, 0), GetMessage(COMMAND.PANCMD, (byte)(speed + 128)));
        }

        public override byte[] UpLeft(int panSpeedPercent, int tiltSpeedPercent)
        {
            byte panSpeed = this.ConvertSpeedPercent(PTZMotor.Pan, panSpeedPercent);
            byte tiltSpeed = this.ConvertSpeedPercent(PTZMotor.Tilt, tiltSpeedPercent);
            // Left is the unflagged pan speed and up is the flagged tilt speed, returned as two
            // frames totalling 6 bytes.
            return this.AppendArrays(GetMessage(COMMAND.PANCMD, panSpeed), GetMessage(COMMAND.TILTCMD, (byte)(tiltSpeed + 128)));
        }

        public override byte[] UpRight(int panSpeedPercent, int tiltSpeedPercent)
        {
            byte panSpeed = this.ConvertSpeedPercent(PTZMotor.Pan, panSpeedPercent);
            byte tiltSpeed = this.ConvertSpeedPercent(PTZMotor.Tilt, tiltSpeedPercent);
            return this.AppendArrays(GetMessage(COMMAND.PANCMD, (byte)(panSpeed + 128)), GetMessage(COMMAND.TILTCMD, (byte)(tiltSpeed + 128)));
        }

        public override byte[] DownLeft(int panSpeedPercent, int tiltSpeedPercent)
        {
            byte panSpeed = this.ConvertSpeedPercent(PTZMotor.Pan, panSpeedPercent);
            byte tiltSpeed = this.ConvertSpeedPercent(PTZMotor.Tilt, tiltSpeedPercent);
            // Both speeds are unflagged, which means down and left.
            return this.AppendArrays(GetMessage(COMMAND.PANCMD, panSpeed), GetMessage(COMMAND.TILTCMD, tiltSpeed));
        }

        public override byte[] DownRight(int panSpeedPercent, int tiltSpeedPercent)
        {
            byte panSpeed = this.ConvertSpeedPercent(PTZMotor.Pan, panSpeedPercent);
            byte tiltSpeed = this.ConvertSpeedPercent(PTZMotor.Tilt, tiltSpeedPercent);
            return this.AppendArrays(GetMessage(COMMAND.PANCMD, (byte)(panSpeed + 128)), GetMessage(COMMAND.TILTCMD, tiltSpeed));
        }

        public override byte[] ZoomIn(int speedPercent)
        {
            byte convertSpeedPercent = this.ConvertSpeedPercent(PTZMotor.Zoom, speedPercent);
            // A single frame whose unflagged speed means zoom in.
            return this.GetMessage(COMMAND.ZOOMCMD, convertSpeedPercent);
        }

        public override byte[] ZoomOut(int speedPercent)
        {
            byte convertSpeedPercent = ConvertSpeedPercent(PTZMotor.Zoom, speedPercent);
            // The same frame with the high bit set means zoom out.
            return this.GetMessage(COMMAND.ZOOMCMD, (byte)(convertSpeedPercent + 128));
        }

        public override byte[] FocusNear(int speedPercent)
        {
            // FocusNear sends FOC_OUT_KEY (13) and FocusFar sends FOC_IN_KEY (14). The speed is
            // ignored.
            return this.GetMessage(COMMAND.KEYCMD, (byte)KEYCOMMAND.FOC_OUT_KEY);
        }

        public override byte[] FocusFar(int speedPercent)
        {
            return this.GetMessage(COMMAND.KEYCMD, (byte)KEYCOMMAND.FOC_IN_KEY);
        }

        public override byte[] IrisOpen()
        {
            return null;
        }

        public override byte[] IrisClose()
        {
            return null;
        }

        public override byte[] Home()
        {
            // Sends KEYCMD with argument 0, which is not a KEYCOMMAND member.
            return GetMessage(COMMAND.KEYCMD, 0);
        }

        public override byte[] Stop()
        {
            // Produces 12 bytes: zero frames for pan, tilt, zoom and key, in that order.
            return AppendArrays(GetMessage(COMMAND.PANCMD, 0), GetMessage(COMMAND.TILTCMD, 0), GetMessage(COMMAND.ZOOMCMD, 0), GetMessage(COMMAND.KEYCMD, 0));
        }

        public override byte[] GotoPreset(int preset)
        {
            // The preset number is sent directly as a key code. For example, 28 (CAMERA1_KEY)
            // gives the frame 130, 28, 158, while 15 or 0 gives null.
            if (Enum.IsDefined(typeof(KEYCOMMAND), preset))
            {
                return GetMessage(COMMAND.KEYCMD, (byte)preset);
            }
            return null;
        }

        public override byte[] SetPreset(int preset)
        {
            return null;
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
        /// One formula serves pan, tilt and zoom: ceil(p × 77 / 100.0) + 49 after clamping p to
        /// 1–100. So 1 gives 50, 50 gives ceil(38.5) + 49 = 88, and 100 gives 126. p × 77 is
        /// computed as an integer before the division by 100.0.
        /// </summary>
        private byte ConvertSpeedPercent(PTZMotor ptzMotor, int speedPercent)
        {
            speedPercent = Math.Min(100, Math.Max(1, speedPercent));
            if (ptzMotor == PTZMotor.Pan || ptzMotor == PTZMotor.Tilt || ptzMotor == PTZMotor.Zoom)
                return (byte)(Math.Ceiling(speedPercent * 77 / 100.0) + 49);
            else
                return 0;
        }

        private byte[] GetMessage(COMMAND command, byte arg)
        {
            // The addition is done in int, so the sum can exceed 255 before the mod. For example,
            // PANCMD (128) with argument 178 gives 306 % 256 = 50.
            byte checksum = (byte)(((byte)command + arg) % 256);
            return new byte[] { (byte)command, arg, checksum };
        }
    }
}
