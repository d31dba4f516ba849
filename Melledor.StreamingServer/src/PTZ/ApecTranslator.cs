/*
 * Builds fixed-length, checksummed control frames for a pan/tilt/zoom device. The frames go out
 * from a background thread instead of being returned, so every public command method returns null.
 * Each command method wraps its frame in a PtzCommand, tags it with the motor it starts, and
 * appends it to a locked shared list. Run drains that list: it first sends a stop for a different
 * motor that was running, then raises the frame through OnMessageEvent. While the latest command
 * is a motor command, Run re-sends its frame every second. Init must run before any command is
 * queued, because QueueCommand signals the event Init creates.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Melledor.StreamingServer.PTZ
{
    internal class ApecTranslator : PTZTranslator
    {
        /// <summary>
        /// Tells which motor a queued command sets moving. None marks stops and one-shot commands,
        /// which are neither repeated nor stopped later.
        /// </summary>
        private enum MotorStart { None, PanTilt, Zoom, Focus };
        /// <summary>
        /// Signalled by Uninit to end Run. It sits at index 1 in Run's wait array.
        /// </summary>
        private ManualResetEvent _terminateEvent;
        private Thread _thread;
        /// <summary>
        /// Set whenever a command is added, and reset by Run under the same lock that copies the
        /// list. It sits at index 0 in the wait array.
        /// </summary>
        private ManualResetEvent _ptzEvent;
        /// <summary>
        /// Pending commands shared between caller threads and Run. Every access goes through
        /// Globals.MyLock on this list.
        /// </summary>
        private List<PtzCommand> _commands = new List<PtzCommand>();

        /// <summary>
        /// Pairs frame bytes with the motor they start. Null Bytes means nothing is sent, which is
        /// how Stop is expressed.
        /// </summary>
        private class PtzCommand
        {
            public PtzCommand() : this(null)
            {
            }

            public PtzCommand(byte[] bytes) : this(bytes, MotorStart.None)
            {
            }

            public PtzCommand(byte[] bytes, MotorStart motorStart)
            {
                Bytes = bytes;
                MotorStart = motorStart;
            }

            public byte[] Bytes { get; private set; }
            public MotorStart MotorStart { get; private set; }
        }

        public override int Capabilities
        {
            get { return 19386367; }
        }

        public override void Init()
        {
            base.Init();
            // If any step throws, Uninit releases whatever events or thread were already created.
            try
            {
                _terminateEvent = new ManualResetEvent(false);
                _ptzEvent = new ManualResetEvent(false);
                _thread = new Thread(new ThreadStart(Run));
                _thread.IsBackground = true;
                _thread.Start();
            }
            catch
            {
                Uninit();
            }
        }

        public override void Uninit()
        {
            base.Uninit();
            if (_thread != null)
            {
                // An empty command is queued before termination is signalled, so Run sends a stop
                // for any running motor. When both events are set, WaitAny reports the lowest
                // signalled index, so the command event at index 0 is handled before the terminate
                // event.
                QueueCommand(new PtzCommand());
                if (_terminateEvent != null)
                {
                    _terminateEvent.Set();
                    // Join waits for Run to exit before the events it waits on are closed.
                    _thread.Join();
                    _terminateEvent.Close();
                    _terminateEvent = null;
                }
                _thread = null;
            }
            // Covers the case where Init failed before the thread existed.
            if (_terminateEvent != null)
            {
                _terminateEvent.Close();
                _terminateEvent = null;
            }
            if (_ptzEvent != null)
            {
                _ptzEvent.Close();
                _ptzEvent = null;
            }
            // Drops anything queued after the thread stopped, so a later Init starts with an empty
            // list.
            Globals.MyLock(_commands, nameof(_commands), () => { _commands.Clear(); });
        }

        public override byte[] Up(int speedPercent)
        {
            // For tilt the speed goes in the last data byte, and for pan in the byte before it.
            // For example, 50% tilt gives speed 3, followed by the XOR checksum byte.
            QueueCommand(new PtzCommand(GetMessage(0xab, 0xff, 0x07, 0x90, 0x00, ConvertSpeedPercent(PTZMotor.Tilt, speedPercent)), MotorStart.PanTilt));

            return null;
        }

        public override byte[] Down(int speedPercent)
        {
            QueueCommand(new PtzCommand(GetMessage(0xab, 0xff, 0x07, 0x10, 0x00, ConvertSpeedPercent(PTZMotor.Tilt, speedPercent)), MotorStart.PanTilt));

            return null;
        }

        public override byte[] Left(int speedPercent)
        {
            QueueCommand(new PtzCommand(GetMessage(0xab, 0xff, 0x07, 0x10, ConvertSpeedPercent(PTZMotor.Pan, speedPercent), 0x00), MotorStart.PanTilt));

            return null;
        }

        public override byte[] Right(int speedPercent)
        {
            QueueCommand(new PtzCommand(GetMessage(0xab, 0xff, 0x07, 0x50, ConvertSpeedPercent(PTZMotor.Pan, speedPercent), 0x00), MotorStart.PanTilt));

            return null;
        }

        public override byte[] UpLeft(int panSpeedPercent, int tiltSpeedPercent)
        {
            QueueCommand(new PtzCommand(GetMessage(0xab, 0xff, 0x07, 0x90, ConvertSpeedPercent(PTZMotor.Pan, panSpeedPercent), ConvertSpeedPercent(PTZMotor.Tilt, tiltSpeedPercent)), MotorStart.PanTilt));

            return null;
        }

        public override byte[] UpRight(int panSpeedPercent, int tiltSpeedPercent)
        {
            QueueCommand(new PtzCommand(GetMessage(0xab, 0xff, 0x07, 0xd0, ConvertSpeedPercent(PTZMotor.Pan, panSpeedPercent), ConvertSpeedPercent(PTZMotor.Tilt, tiltSpeedPercent)), MotorStart.PanTilt));

            return null;
        }

        public override byte[] DownLeft(int panSpeedPercent, int tiltSpeedPercent)
        {
            QueueCommand(new PtzCommand(GetMessage(0xab, 0xff, 0x07, 0x10, ConvertSpeedPercent(PTZMotor.Pan, panSpeedPercent), ConvertSpeedPercent(PTZMotor.Tilt, tiltSpeedPercent)), MotorStart.PanTilt));

            return null;
        }

        public override byte[] DownRight(int panSpeedPercent, int tiltSpeedPercent)
        {
            QueueCommand(new PtzCommand(GetMessage(0xab, 0xff, 0x07, 0x50, ConvertSpeedPercent(PTZMotor.Pan, panSpeedPercent), ConvertSpeedPercent(PTZMotor.Tilt, tiltSpeedPercent)), MotorStart.PanTilt));

            return null;
        }

        public override byte[] ZoomIn(int speedPercent)
        {
            // Zoom speed 1..7 goes in the top three bits and the direction in the low bits. For
            // example, 50% gives ceil(3.5)=4, and 4<<5=0x80 OR 0x01 gives 0x81; 100% gives 0xE1.
            QueueCommand(new PtzCommand(GetMessage(0xab, 0xff, 0x06, 0x02, (byte)((ConvertSpeedPercent(PTZMotor.Zoom, speedPercent) << 5) | 0x01)), MotorStart.Zoom));

            return null;
        }

        public override byte[] ZoomOut(int speedPercent)
        {
            QueueCommand(new PtzCommand(GetMessage(0xab, 0xff, 0x06, 0x02, (byte)((ConvertSpeedPercent(PTZMotor.Zoom, speedPercent) << 5) | 0x02)), MotorStart.Zoom));

            return null;
        }

        public override byte[] FocusNear(int speedPercent)
        {
            // speedPercent is not used; focus frames carry only a direction code.
            QueueCommand(new PtzCommand(GetMessage(0xab, 0xff, 0x06, 0x03, 0x03), MotorStart.Focus));

            return null;
        }

        public override byte[] FocusFar(int speedPercent)
        {
            QueueCommand(new PtzCommand(GetMessage(0xab, 0xff, 0x06, 0x03, 0x04), MotorStart.Focus));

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

        public override byte[] Home()
        {
            // Home is preset 0, which GotoPreset accepts but SetPreset does not.
            GotoPreset(0);
            return null;
        }

        public override byte[] Stop()
        {
            // An empty command sends no frame itself. Run uses it to stop the last running motor
            // and to cancel the one-second repeat.
            QueueCommand(new PtzCommand());

            return null;
        }

        public override byte[] GotoPreset(int preset)
        {
            // Presets outside 0..255 are dropped without any frame.
            if (preset >= 0 && preset <= 0xff)
            {
                QueueCommand(new PtzCommand(GetMessage(0xab, 0xff, 0x06, 0x11, (byte)preset)));
            }

            return null;
        }

        public override byte[] SetPreset(int preset)
        {
            // Preset 0 cannot be stored, unlike in GotoPreset.
            if (preset > 0 && preset <= 0xff)
            {
                QueueCommand(new PtzCommand(GetMessage(0xab, 0xff, 0x06, 0x12, (byte)preset)));
            }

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
            // Value 2 selects data byte 0x01. Every other value, including 0 and out-of-range
            // ones, selects 0x02.
            QueueCommand(new PtzCommand(GetMessage(0xab, 0xff, 0x06, 0x03, value == 2 ? (byte)0x01 : (byte)0x02)));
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
            if (value < 3)
            {
                // Maps 0 to 0x00, 1 to 0x02 and 2 to 0x01; values of 3 and above queue nothing.
                QueueCommand(new PtzCommand(GetMessage(0xab, 0xff, 0x06, 0x04, value == 0 ? (byte)0x00 : (value == 1 ? (byte)0x02 : (byte)0x01))));
            }
            return null;
        }

        public override byte InputId
        {
            get { return base.InputId; }
            set
            {
                // Values outside 1..6 are ignored and leave the stored input unchanged. Valid ones
                // also queue a frame whose first byte is 0xad rather than 0xab.
                if (value > 0 && value < 7)
                {
                    base.InputId = value;
                    QueueCommand(new PtzCommand(GetMessage(0xad, 0xff, 0x06, 0x01, value)));
                }
            }
        }

        /// <summary>
        /// Clamps the percent to 1..100 and rounds up, so any request gives at least speed 1. Pan
        /// and tilt give 1..6 (1% gives 1, 50% gives 3, 100% gives 6), and zoom gives 1..7. Any
        /// other motor returns 0.
        /// </summary>
        private byte ConvertSpeedPercent(PTZMotor ptzMotor, int speedPercent)
        {
            speedPercent = Math.Min(100, Math.Max(1, speedPercent));
            switch (ptzMotor)
            {
                case PTZMotor.Tilt:
                case PTZMotor.Pan:
                    return (byte)Math.Ceiling((6 * speedPercent) / 100.0);
                case PTZMotor.Zoom:
                    return (byte)Math.Ceiling((7 * speedPercent) / 100.0);
            }

            return 0;
        }

        /// <summary>
        /// Appends a checksum byte equal to the XOR of all data bytes. For example, ab ff 06 11 00
        /// gives 0x54, 0x52, 0x43, 0x43, so the checksum is 0x43.
        /// </summary>
        private byte[] GetMessage(byte byte1, byte byte2, byte byte3, byte byte4, byte byte5)
        {
            var byte6 = (byte)(byte1 ^ byte2 ^ byte3 ^ byte4 ^ byte5);
            return new byte[] { byte1, byte2, byte3, byte4, byte5, byte6 };
        }

        /// <summary>
        /// Seven-byte variant with the same XOR checksum, taken over six bytes.
        /// </summary>
        private byte[] GetMessage(byte byte1, byte byte2, byte byte3, byte byte4, byte byte5, byte byte6)
        {
            var byte7 = (byte)(byte1 ^ byte2 ^ byte3 ^ byte4 ^ byte5 ^ byte6);
            return new byte[] { byte1, byte2, byte3, byte4, byte5, byte6, byte7 };
        }

        private void QueueCommand(PtzCommand ptzCommand)
        {
            // Set runs inside the lock together with Add, so Run cannot reset the event between
            // the two and miss the command.
            if (ptzCommand != null)
            {
                Globals.MyLock(_commands, nameof(_commands), () =>
                {
                    _commands.Add(ptzCommand);
                    _ptzEvent.Set();
                });
            }
        }

        private void Run()
        {
            // The order of handles matters: WaitAny returns the lowest signalled index, so pending
            // commands are handled before termination.
            WaitHandle[] waitHandles = new WaitHandle[] { _ptzEvent, _terminateEvent };
            // -1 waits forever. It switches to 1000 ms while a motor command is the latest one, so
            // that command can be repeated.
            var timeout = -1;
            var doLoop = true;
            // Kept across batches so that stops and repeats refer to the most recent command sent.
            PtzCommand lastCommand = null;
            while (doLoop)
            {
                var result = WaitHandle.WaitAny(waitHandles, timeout);
                switch (result)
                {
                    case 0:
                        List<PtzCommand> commands = null;
                        // Copy, clear and reset happen under one lock, and the frames are then
                        // sent outside it, so callers never wait on device output.
                        Globals.MyLock(_commands, nameof(_commands), () =>
                        {
                            commands = new List<PtzCommand>(_commands);
                            _commands.Clear();
                            _ptzEvent.Reset();
                        });
                        // A batch is sent in queue order, and the timeout left afterwards comes
                        // from its last command.
                        foreach (PtzCommand ptzCommand in commands)
                        {
                            StopPreviousMotor(ptzCommand, lastCommand);
                            if (ptzCommand.Bytes != null)
                            {
                                OnMessageEvent(ptzCommand.Bytes);
                            }
                            switch (ptzCommand.MotorStart)
                            {
                                case MotorStart.None:
                                    timeout = -1;
                                    break;
                                case MotorStart.PanTilt:
                                case MotorStart.Zoom:
                                case MotorStart.Focus:
                                    timeout = 1000;
                                    break;
                            }
                            lastCommand = ptzCommand;
                        }
                        break;
                    // With no new command for a second, the latest motor frame is re-sent, which
                    // keeps the motor running until something else is queued.
                    case WaitHandle.WaitTimeout:
                        if (lastCommand != null && lastCommand.MotorStart != MotorStart.None)
                        {
                            if (lastCommand.Bytes != null)
                            {
                                OnMessageEvent(lastCommand.Bytes);
                            }
                        }
                        break;
                    // Reached by the terminate event (index 1); commands still queued are not
                    // sent.
                    default:
                        doLoop = false;
                        break;
                }
            }
        }

        /// <summary>
        /// Sends a stop only when the previous command started a different kind of motor than the
        /// current one. For example, Up followed by Left (both PanTilt) sends no stop, and the new
        /// frame follows directly.
        /// </summary>
        private void StopPreviousMotor(PtzCommand currentCommand, PtzCommand lastCommand)
        {
            if (lastCommand != null && lastCommand.MotorStart != MotorStart.None && lastCommand.MotorStart != currentCommand.MotorStart)
            {
                byte[] bytes = null;
                switch (lastCommand.MotorStart)
                {
                    case MotorStart.PanTilt:
                        bytes = GetMessage(0xab, 0xff, 0x07, 0x10, 0x00, 0x00);
                        break;
                    case MotorStart.Zoom:
                        bytes = GetMessage(0xab, 0xff, 0x06, 0x02, 0x00);
                        break;
                    case MotorStart.Focus:
                        bytes = GetMessage(0xab, 0xff, 0x06, 0x03, 0x00);
                        break;
                }
                // The stop frame is sent twice, 5 ms apart, on Run's thread, so the current
                // command is delayed by at least that much.
                if (bytes != null)
                {
                    OnMessageEvent(bytes);
                    System.Threading.Thread.Sleep(5);
                    OnMessageEvent(bytes);
                }
            }
        }
    }
}
