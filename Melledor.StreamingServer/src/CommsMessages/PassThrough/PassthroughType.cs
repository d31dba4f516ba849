/*
 * Byte pass-through sub-types, numbered implicitly from PTZBytes at 0.
 */
namespace Melledor.StreamingServer.CommsMessages.PassThrough
{
    public enum PassthroughType : byte
    {
        PTZBytes,
        Snapshot,
        SignalStrength,
        Capabilities,
        PTZ,
        ProfileChange,
        InputChange,
        XmlMessage,
        ProfileOptions,
        /// <summary>
        /// The explicit 10 resets the numbering here, leaving 9 unused and giving the following
        /// members 11 to 22, so PreSet is 22.
        /// </summary>
        EncoderType = 10,
        CycleInputOptions,
        InputSnapshot,
        StreamText,
        SocketBytes,
        DataSaver,
        EncryptionStatusOrSet,
        EncryptionPublicKeyChange,
        SocketTunnelServices,
        FramedZoom,
        CCUID, // CCU signalling for capabillities and emulation status
        PtzLock,
        PreSet
    }
}
