// Stand-in for the Alert Server the streaming server connects to (AlertServerHost:AlertServerPort).
// Listens for the server, prints every alert message it gets ([int32 BE length][message] frames),
// and answers each one with the answer text it is given, addressed to the message's id.
// Usage: mono AlertServer.exe [port] [answer]   (defaults 4499, no answer)
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Melledor.StreamingServer.CommsMessages.AlertServer;

namespace AlertServerStub
{
    static class Program
    {
        static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 4499;
            string answer = args.Length > 1 ? args[1] : null;
            TcpListener listener = new TcpListener(IPAddress.Any, port);
            listener.Start();
            Console.WriteLine("Alert Server stand-in listening on port {0}", port);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Serve(client, answer)).Start();
            }
        }

        static void Serve(TcpClient client, string answer)
        {
            Console.WriteLine("CONNECTED {0}", client.Client.RemoteEndPoint);
            try
            {
                BinaryReader reader = new BinaryReader(client.GetStream());
                while (true)
                {
                    int length = IPAddress.NetworkToHostOrder(reader.ReadInt32());
                    if (length == 0)
                        continue;
                    byte[] bytes = reader.ReadBytes(length);
                    if (bytes.Length < length)
                        break;
                    Comms_AlertServerMsg msg = bytes[0] == 65 ? new Comms_AlertServerMsg(bytes) : null;
                    Console.WriteLine(msg != null ? "GOT " + msg : "GOT type " + bytes[0] + ", " + length + " bytes");
                    if (msg != null && answer != null)
                    {
                        byte[] reply = new Comms_AlertServerMsg(msg.Direction, msg.Id, answer).RawData;
                        client.GetStream().Write(BitConverter.GetBytes(IPAddress.HostToNetworkOrder(reply.Length)), 0, 4);
                        client.GetStream().Write(reply, 0, reply.Length);
                        Console.WriteLine("SENT answer to {0}", msg.Id);
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("ERROR {0}", e.Message);
            }
            Console.WriteLine("DISCONNECTED");
            client.Close();
        }
    }
}
