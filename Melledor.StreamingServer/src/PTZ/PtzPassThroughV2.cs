/*
 * Duplex flags, PTZ motor axes, and camera commands numbered from 1 (Up) to 24 (InfraRed).
 */
namespace Melledor.StreamingServer.PTZ
{
    /// <summary>
    /// FullDuplex, 0x06, equals Simplex 0x02 | HalfDuplex 0x04.
    /// </summary>
    public enum ControlFlag : byte { Simplex = 0x02, HalfDuplex = 0x04, FullDuplex = 0x06 };

    internal enum PTZMotor { Pan = 0, Tilt = 1, Zoom = 2 }

    internal enum PtzCommand : byte { Up = 1, Down, Left, Right, UpLeft, UpRight, DownLeft, DownRight, ZoomIn, ZoomOut, FocusNear, FocusFar, IrisOpen, IrisClose, Home, GotoPreset, SetPreset, Stop, Auxiliary, StartTour, AutoFocus, AutoIris, BacklightCompensation, InfraRed }
}
