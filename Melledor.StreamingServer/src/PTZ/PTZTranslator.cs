/*
 * Defines the common command surface that turns pan, tilt, zoom, focus, iris, preset, auxiliary,
 * tour and imaging requests into device-specific byte arrays, with each subclass building its own
 * frames. The single-speed diagonal methods forward to the two-speed versions, so subclasses
 * implement only the two-speed forms. Create is the factory: it maps a PtzTranslation value to a
 * concrete translator and passes the device address to the subclasses whose constructors take one.
 * The protected AppendArrays overloads let subclasses return several frames in one buffer.
 * OnMessageEvent lets a subclass push bytes to listeners outside the return path of the command
 * methods.
 */
using System;
using Melledor.StreamingServer.CommsMessages.PassThrough;

namespace Melledor.StreamingServer.PTZ
{
    abstract class PTZTranslator
    {
        /// <summary>
        /// This is a public field rather than an event, so callers can assign or replace it. The
        /// empty default delegate, together with the null-conditional call in OnMessageEvent, keeps
        /// raising it harmless even when no handler is attached or it is set to null.
        /// </summary>
        public EventHandler<ByteEventArgs> MessageEvent = delegate { };

        public abstract int Capabilities { get; }
        /// <summary>
        /// The same percentage drives both axes, so UpLeft(50) becomes UpLeft(50, 50).
        /// </summary>
        public byte[] UpLeft(int speedPercent) { return UpLeft(speedPercent, speedPercent); }
        public byte[] UpRight(int speedPercent) { return UpRight(speedPercent, speedPercent); }
        public byte[] DownLeft(int speedPercent) { return DownLeft(speedPercent, speedPercent); }
        public byte[] DownRight(int speedPercent) { return DownRight(speedPercent, speedPercent); }
        /// <summary>
        /// In the subclasses shown, a command the protocol lacks, or an argument out of range,
        /// yields null rather than an empty array, so callers must check before sending.
        /// </summary>
        public abstract byte[] Up(int speedPercent);
        public abstract byte[] Down(int speedPercent);
        public abstract byte[] Left(int speedPercent);
        public abstract byte[] Right(int speedPercent);
        public abstract byte[] UpLeft(int panSpeedPercent, int tiltSpeedPercent);
        public abstract byte[] UpRight(int panSpeedPercent, int tiltSpeedPercent);
        public abstract byte[] DownLeft(int panSpeedPercent, int tiltSpeedPercent);
        public abstract byte[] DownRight(int panSpeedPercent, int tiltSpeedPercent);
        public abstract byte[] ZoomIn(int speedPercent);
        public abstract byte[] ZoomOut(int speedPercent);
        public abstract byte[] FocusNear(int speedPercent);
        public abstract byte[] FocusFar(int speedPercent);
        public abstract byte[] IrisOpen();
        public abstract byte[] IrisClose();
        public abstract byte[] Home();
        public abstract byte[] Stop();
        public abstract byte[] GotoPreset(int preset);
        public abstract byte[] SetPreset(int preset);
        public abstract byte[] SetAuxiliary(byte number, bool on);
        public abstract byte[] StartTour(byte number);
        public abstract byte[] AutoFocus(byte value);
        public abstract byte[] AutoIris(byte value);
        public abstract byte[] BacklightCompensation(bool on);
        public abstract byte[] InfraRed(byte value);

        public virtual byte InputId { get; set; }

        /// <summary>
        /// Init calls Uninit first so that a repeated Init tears down before setting up again. The
        /// base Uninit does nothing, so overrides carry any real work.
        /// </summary>
        public virtual void Init()
        {
            Uninit();
        }

        public virtual void Uninit()
        {
            
        }

        /// <summary>
        /// The translator itself is the sender, and the bytes are handed to handlers without being
        /// copied.
        /// </summary>
        protected void OnMessageEvent(byte[] bytes)
        {
            MessageEvent?.Invoke(this, new ByteEventArgs(bytes));
        }

        /// <summary>
        /// Concatenates in argument order into a new array. For example, two 8-byte frames give 16
        /// bytes, with the second starting at offset 8. A null argument throws when its Length is
        /// read.
        /// </summary>
        protected byte[] AppendArrays(byte[] arr1, byte[] arr2)
        {
            byte[] result = new byte[(arr1.Length + arr2.Length)];

            System.Buffer.BlockCopy(arr1, 0, result, 0, arr1.Length);
            System.Buffer.BlockCopy(arr2, 0, result, arr1.Length, arr2.Length);

            return result;
        }

        /// <summary>
        /// Same as the two-array form, with each array placed at the running total of the lengths
        /// before it.
        /// </summary>
        protected byte[] AppendArrays(byte[] arr1, byte[] arr2, byte[] arr3)
        {
            byte[] result = new byte[(arr1.Length + arr2.Length + arr3.Length)];

            System.Buffer.BlockCopy(arr1, 0, result, 0, arr1.Length);
            System.Buffer.BlockCopy(arr2, 0, result, arr1.Length, arr2.Length);
            System.Buffer.BlockCopy(arr3, 0, result, arr1.Length + arr2.Length, arr3.Length);

            return result;
        }

        /// <summary>
        /// Four-frame form, used for composite messages such as a stop that halts several motors at
        /// once.
        /// </summary>
        protected byte[] AppendArrays(byte[] arr1, byte[] arr2, byte[] arr3, byte[] arr4)
        {
            byte[] result = new byte[(arr1.Length + arr2.Length + arr3.Length + arr4.Length)];

            System.Buffer.BlockCopy(arr1, 0, result, 0, arr1.Length);
            System.Buffer.BlockCopy(arr2, 0, result, arr1.Length, arr2.Length);
            System.Buffer.BlockCopy(arr3, 0, result, arr1.Length + arr2.Length, arr3.Length);
            System.Buffer.BlockCopy(arr4, 0, result, arr1.Length + arr2.Length + arr3.Length, arr4.Length);

            return result;
        }

        /// <summary>
        /// Returns null for any PtzTranslation value without a case here, and for Sonic when mode
        /// is 0xFF. The address is ignored by the Apec, Overview and Sonic branches.
        /// </summary>
        public static PTZTranslator Create(PtzTranslation ptzTranslation, byte address, byte mode)
        {
            PTZTranslator ptzTranslator = null;
            switch (ptzTranslation)
            {
                case PtzTranslation.Apec:
                    ptzTranslator = new ApecTranslator();
                    break;
                case PtzTranslation.Canon:
                    ptzTranslator = new CanonTranslator(address);
                    break;
                case PtzTranslation.Overview:
                    ptzTranslator = new OverviewTranslator();
                    break;
                case PtzTranslation.Visca:
                    ptzTranslator = new ViscaTranslator(address);
                    break;
                case PtzTranslation.PelcoD:
                    ptzTranslator = new PelcoDTranslator(address);
                    break;
                case PtzTranslation.PelcoP:
                    ptzTranslator = new PelcoPTranslator(address);
                    break;
                case PtzTranslation.ForwardVision:
                    ptzTranslator = new ForwardVisionTranslator(address);
                    break;
                case PtzTranslation.Sonic:
                    // A mode of 0xFF leaves the result null, so no Sonic translator is created in
                    // that mode.
                    if (mode != 0xFF) ptzTranslator = new SonicTranslator();
                    break;
            }
            return ptzTranslator;
        }
    }
}
