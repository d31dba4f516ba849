namespace Melledor.StreamingServer.CommsMessages.PassThrough
{
    /// <summary>
    /// The command byte of a PTZ request (Comms_PTZReqPtMsgV1.Command). Starts at 1; InfraRed is 24.
    /// </summary>
    internal enum PTZRequestMessageCommand : byte { Up = 1, Down, Left, Right, UpLeft, UpRight, DownLeft, DownRight, ZoomIn, ZoomOut, FocusNear, FocusFar, IrisOpen, IrisClose, Home, GotoPreset, SetPreset, Stop, Auxiliary, StartTour, AutoFocus, AutoIris, BacklightCompensation, InfraRed }
}
