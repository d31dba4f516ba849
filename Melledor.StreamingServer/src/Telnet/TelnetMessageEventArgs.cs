/*
 * Carries one text message as event data, fixed when the object is constructed.
 */
using System;

namespace Melledor.StreamingServer.Telnet
{
    internal class TelnetMessageEventArgs : EventArgs
    {
        public TelnetMessageEventArgs(string message)
        {
            Message = message;
        }

        public string Message { get; }
    }
}
