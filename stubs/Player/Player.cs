// Stand-in for a player (client program) of the streaming server's player port (PlayerPort / PlayerSecurePort).
// Connects, sends CONNECTION_TYPE, authenticates (plain password, or with -digest the SHA1 nonce digest;
// optional client licence), asks for the stream list, requests a stream and writes the PACKET_DATA payloads
// it receives to a file; every other message is printed. Framing: [int32 big-endian length][message].
// Usage: mono Player.exe host port user password [-licence L] [-digest] [-ssl] [-type N] [-stream NAME]
//        [-out FILE] [-seconds N]        (type default 1 = Player, out default video.bin)
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace Stubs
{
    internal static class Player
    {
        private static Stream _net;

        private static int Main(string[] args)
        {
            if (args.Length < 4)
            {
                Console.WriteLine("usage: Player.exe host port user password [-licence L] [-digest] [-ssl] [-type N] [-stream NAME] [-out FILE] [-seconds N]");
                return 2;
            }
            var opt = new Dictionary<string, string>();
            for (int i = 4; i < args.Length; i++)
            {
                bool flag = args[i] == "-digest" || args[i] == "-ssl";
                opt[args[i]] = flag ? "" : args[++i];
            }
            string user = args[2], password = args[3];
            string outFile = opt.ContainsKey("-out") ? opt["-out"] : "video.bin";

            var client = new TcpClient(args[0], int.Parse(args[1]));
            _net = client.GetStream();
            if (opt.ContainsKey("-ssl"))
            {
                var ssl = new SslStream(_net, false, (s, c, ch, e) => true);
                ssl.AuthenticateAsClient(args[0]);
                _net = ssl;
            }
            if (opt.ContainsKey("-seconds"))
            {
                new Timer(_ => Environment.Exit(0), null, int.Parse(opt["-seconds"]) * 1000, Timeout.Infinite);
            }

            Send(100, new[] { (byte)(opt.ContainsKey("-type") ? int.Parse(opt["-type"]) : 1) });

            var auth = new MemoryStream();
            WriteString(auth, user);
            if (opt.ContainsKey("-digest"))
            {
                byte[] nonce = new byte[16];
                new RNGCryptoServiceProvider().GetBytes(nonce);
                string date = DateTime.UtcNow.ToString("o");
                byte[] all = Concat(nonce, Encoding.UTF8.GetBytes(date), Encoding.UTF8.GetBytes(password));
                WriteString(auth, Convert.ToBase64String(SHA1.Create().ComputeHash(all)));
                WriteString(auth, opt.ContainsKey("-licence") ? opt["-licence"] : "");
                WriteString(auth, date);
                WriteString(auth, Convert.ToBase64String(nonce));
            }
            else
            {
                WriteString(auth, password);
                if (opt.ContainsKey("-licence"))
                    WriteString(auth, opt["-licence"]);
            }
            Send(11, auth.ToArray());
            Send(12, new byte[0]);
            if (opt.ContainsKey("-stream"))
            {
                var req = new MemoryStream();
                req.WriteByte(0);
                WriteString(req, opt["-stream"]);
                Send(2, req.ToArray());
            }

            using (var video = new FileStream(outFile, FileMode.Create))
            {
                try
                {
                    while (true)
                    {
                        byte[] msg = Receive();
                        if (msg == null)
                            break;
                        if (msg.Length == 0)
                            continue;
                        if (msg[0] == 6)
                        {
                            var r = new BinaryReader(new MemoryStream(msg, 1, msg.Length - 1));
                            byte streamId = r.ReadByte();
                            uint ts = (uint)IPAddress.NetworkToHostOrder(r.ReadInt32());
                            byte[] data = r.ReadBytes(IPAddress.NetworkToHostOrder(r.ReadInt32()));
                            video.Write(data, 0, data.Length);
                            video.Flush();
                            Console.WriteLine("PACKET_DATA stream={0} ts={1} len={2}", streamId, ts, data.Length);
                        }
                        else
                        {
                            Console.WriteLine(Describe(msg));
                        }
                    }
                }
                catch (IOException)
                {
                }
            }
            Console.WriteLine("connection closed");
            return 0;
        }

        private static string Describe(byte[] msg)
        {
            var r = new BinaryReader(new MemoryStream(msg, 1, msg.Length - 1));
            switch (msg[0])
            {
                case 3:
                    int code = IPAddress.NetworkToHostOrder(r.ReadInt32());
                    return string.Format("ERROR {0}: {1}", code, ReadString(r));
                case 7:
                    return "WAITING_FOR_SOURCE";
                case 13:
                    var sb = new StringBuilder("AVAILABLE_STREAMS");
                    int count = r.ReadByte();
                    var names = new List<string>();
                    for (int i = 0; i < count; i++)
                    {
                        names.Add(ReadString(r) + " (source " + ReadString(r) + ")");
                    }
                    for (int i = 0; i < count; i++)
                    {
                        sb.AppendFormat("\n  {0} {1}", names[i], r.ReadByte() != 0 ? "online" : "offline");
                    }
                    return sb.ToString();
                case 17:
                    return "PERMISSIONS " + BitConverter.ToString(msg, 1);
                case 18:
                    return string.Format("SERVER_INFO {0}.{1}.{2} {3}", msg[1], msg[2], msg[3], Encoding.ASCII.GetString(msg, 4, msg.Length - 4));
                default:
                    return string.Format("message type {0}, {1} bytes: {2}", msg[0], msg.Length,
                        BitConverter.ToString(msg, 0, Math.Min(msg.Length, 32)));
            }
        }

        private static void Send(byte type, byte[] body)
        {
            byte[] frame = new byte[5 + body.Length];
            Buffer.BlockCopy(BitConverter.GetBytes(IPAddress.HostToNetworkOrder(body.Length + 1)), 0, frame, 0, 4);
            frame[4] = type;
            Buffer.BlockCopy(body, 0, frame, 5, body.Length);
            _net.Write(frame, 0, frame.Length);
        }

        private static byte[] Receive()
        {
            byte[] len = ReadExactly(4);
            return len == null ? null : ReadExactly(IPAddress.NetworkToHostOrder(BitConverter.ToInt32(len, 0)));
        }

        private static byte[] ReadExactly(int count)
        {
            byte[] buffer = new byte[count];
            for (int offset = 0; offset < count;)
            {
                int read = _net.Read(buffer, offset, count - offset);
                if (read <= 0)
                    return null;
                offset += read;
            }
            return buffer;
        }

        private static void WriteString(Stream s, string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            s.Write(BitConverter.GetBytes(IPAddress.HostToNetworkOrder(bytes.Length)), 0, 4);
            s.Write(bytes, 0, bytes.Length);
        }

        private static string ReadString(BinaryReader r)
        {
            return Encoding.ASCII.GetString(r.ReadBytes(IPAddress.NetworkToHostOrder(r.ReadInt32())));
        }

        private static byte[] Concat(params byte[][] parts)
        {
            var m = new MemoryStream();
            foreach (byte[] p in parts)
                m.Write(p, 0, p.Length);
            return m.ToArray();
        }
    }
}
