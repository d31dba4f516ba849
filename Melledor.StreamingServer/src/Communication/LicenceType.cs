namespace Melledor.StreamingServer.Communication
{
    /// <summary>
    /// Licence type codes an encoder reports (ENCODER_INFO), as held in a byte.
    /// </summary>
    internal static class LicenceType
    {
        public const byte None = 0x00;
        /// <summary> An Android device counts as a VB1X body camera (code 0x04). </summary>
        public const byte Android = 0x04;
    }
}
