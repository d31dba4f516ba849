// Stand-in for the iComply "Encoder Status Server" the streaming server connects to (IcomplyHost:IcomplyPort).
// Accepts the server's connection, prints each frame ([int32 big-endian length][payload]; length 0 = keep-alive,
// else serverId\0encoderName\0 01 00 <01 connected|00 disconnected>) and sends a keep-alive every 5 s.
// Usage: mono IComplyServer.exe [port]   (default 12000)
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Stubs
{
    internal static class IComplyServer
    {
        private static void Main(string[] args)
        {
            var listener = new TcpListener(IPAddress.Any, args.Length > 0 ? int.Parse(args[0]) : 12000);
            listener.Start();
            Console.WriteLine("iComply stand-in listening on port {0}", ((IPEndPoint)listener.LocalEndpoint).Port);
            while (true)
            {
                var client = listener.AcceptTcpClient();
                Console.WriteLine("connected {0}", client.Client.RemoteEndPoint);
                new Thread(() => KeepAlive(client)) { IsBackground = true }.Start();
                try
                {
                    var reader = new BinaryReader(client.GetStream());
                    while (true)
                    {
                        int length = IPAddress.NetworkToHostOrder(reader.ReadInt32());
                        byte[] payload = reader.ReadBytes(length);
                        if (length == 0)
                            Console.WriteLine("keep-alive");
                        else
                        {
                            string[] parts = Encoding.ASCII.GetString(payload, 0, length - 3).Split('\0');
                            Console.WriteLine("status server={0} encoder={1} {2}", parts[0], parts[1], payload[length - 1] == 1 ? "connected" : "disconnected");
                        }
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("disconnected ({0})", e.GetType().Name);
                }
                client.Close();
            }
        }

        private static void KeepAlive(TcpClient client)
        {
            try
            {
                while (true)
                {
                    client.GetStream().Write(new byte[4], 0, 4);
                    Thread.Sleep(5000);
                }
            }
            catch { }
        }
    }
}
