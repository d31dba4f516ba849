using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace StreamingServer.Tests
{
    /// <summary>The server ports' framing ([int32 big-endian length][message]) and free loopback ports.</summary>
    internal static class Wire
    {
        public static byte[] Int(int value) => BitConverter.GetBytes(IPAddress.HostToNetworkOrder(value));

        /// <summary>A string as the messages carry it: [int32 big-endian length][ASCII].</summary>
        public static byte[] Str(string text) => Int(text.Length).Concat(Encoding.ASCII.GetBytes(text)).ToArray();

        /// <summary>Message bytes: a number as one byte, byte[] as is, a string as Str gives it.</summary>
        public static byte[] Bytes(params object[] parts) => parts.SelectMany(p => p is string ? Str((string)p) : p is byte[] ? (byte[])p : new[] { Convert.ToByte(p) }).ToArray();

        /// <summary>Sends the parts as one framed message.</summary>
        public static void Send(TcpClient client, params byte[][] parts)
        {
            byte[] message = parts.SelectMany(p => p).ToArray();
            client.GetStream().Write(Int(message.Length).Concat(message).ToArray(), 0, 4 + message.Length);
        }

        public static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
