/*
 * Wraps a byte array as event data for PTZTranslator's MessageEvent handlers.
 */
using System;

namespace Melledor.StreamingServer.PTZ
{
    class ByteEventArgs : EventArgs
    {
        public byte[] Bytes { get; private set; }

        public ByteEventArgs(byte[] bytes)
        {
            Bytes = bytes;
        }
    }
}
