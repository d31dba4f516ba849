/*
 * Holds per-stream tunnel bookkeeping: a player connection Guid, local and encoder socket handles,
 * and the message version the client uses.
 */
using System.Net.Sockets;
using System.Runtime.InteropServices;

namespace Melledor.StreamingServer.V264.SocketTunnel
{
	internal class SocketTunnelStreamReference
	{
        public SocketTunnelStreamReference()
        {
            // -1 means no encoder socket has been assigned yet.
            EncoderSocketHandle = -1;
            // Starts at 1, which picks the V1 frame layout.
            SocketTunnelMessageVersionClient = 1;
        }

        public System.Guid PlayerConnectionID { get; set; }

        public int LocalSocketHandle { get; set; }

		public int EncoderSocketHandle { get; set; }

        public int SocketTunnelMessageVersionClient { get; set; }
	}
}
