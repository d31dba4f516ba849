// Stand-in for an encoder (a video device) on the streaming server's EncoderPort.
// Sends STREAM_ID (the GUID given), ENCODER_INFO and XML for the licence type given (1 VB1X, 2 VB2X,
// 3 VB3X, 4 VB1X body camera), VIDEO_STREAM_INFO (one play stream, id 1), SI_INIT, then PACKET_DATA
// made from the file given (H.264 Annex-B: SPS/PPS go into SI_INIT, every other NAL unit is one
// frame; any other file is sent in 1400-byte pieces) once the server says START_SENDING (or at once
// with -now), over TCP or, with -udp, over the UDP session the server offers (lost datagrams are
// sent again when the server asks). Answers PING; prints each message it gets.
// Frames: [int32 big-endian length][message]. Usage:
//   mono Encoder.exe host port guid licenceType file [-udp] [-now]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Stubs
{
    internal class Encoder
    {
        private readonly Socket _tcp = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        private readonly object _sendLock = new object();
        private readonly ManualResetEvent _sending = new ManualResetEvent(false);
        private readonly Dictionary<byte, byte[]> _sentDatagrams = new Dictionary<byte, byte[]>();
        private UdpClient _udp;
        private IPEndPoint _udpServer;
        private ushort _session;
        private byte _seq;
        private byte[] _siInit = new byte[0];
        private List<byte[]> _frames;

        private static int Main(string[] args)
        {
            if (args.Length < 5)
            {
                Console.WriteLine("usage: Encoder.exe host port guid licenceType file [-udp] [-now]");
                return 1;
            }
            new Encoder().Run(args[0], int.Parse(args[1]), args[2], byte.Parse(args[3]), File.ReadAllBytes(args[4]), args.Contains("-udp"), args.Contains("-now"));
            return 0;
        }

        private static byte[] Int(int value) { return BitConverter.GetBytes(IPAddress.HostToNetworkOrder(value)); }

        private static byte[] Text(string s) { byte[] b = Encoding.ASCII.GetBytes(s); return Int(b.Length).Concat(b).ToArray(); }

        private void Send(params byte[][] parts)
        {
            byte[] body = parts.SelectMany(p => p).ToArray();
            lock (_sendLock) _tcp.Send(Int(body.Length).Concat(body).ToArray());
        }

        private void Run(string host, int port, string guid, byte licenceType, byte[] file, bool udp, bool now)
        {
            Split(file);
            _tcp.Connect(host, port);
            Console.WriteLine("connected to {0}:{1}", host, port);
            Send(new byte[] { 11 }, Text(guid));
            Send(new byte[] { 17, licenceType });
            Send(new byte[] { 13 }, Text(string.Format("<vars><var name=\"LICENCE\" value=\"{0}\"/><var name=\"PLATFORM\" value=\"stub\"/><var name=\"ID\" value=\"{1}\"/></vars>", licenceType, guid)));
            if (udp)
            {
                _udp = new UdpClient(new IPEndPoint(IPAddress.Any, 0));
                Send(new byte[] { 18, 0 }, BitConverter.GetBytes(IPAddress.HostToNetworkOrder((short)((IPEndPoint)_udp.Client.LocalEndPoint).Port)), new byte[] { 0, 0, 0 });
            }
            Send(new byte[] { 1, 1, 1, 2 }, Int(640), Int(480), Int(40));
            Send(new byte[] { 8, 0, 1 }, Int(_siInit.Length), _siInit);
            if (now) _sending.Set();
            // A send on a closed connection ends the video; the read below reports the close.
            new Thread(() => { try { SendVideo(); } catch (Exception) { } }) { IsBackground = true }.Start();

            try
            {
                while (true) Handle(Receive());
            }
            catch (Exception e)
            {
                Console.WriteLine("closed: {0}", e.Message);
            }
        }

        /// <summary>Annex-B start codes split the file into NAL units; SPS (7) and PPS (8) form the SI.</summary>
        private void Split(byte[] file)
        {
            List<int> starts = new List<int>();
            for (int i = 0; i + 3 <= file.Length; i++)
                if (file[i] == 0 && file[i + 1] == 0 && file[i + 2] == 1) { starts.Add(i + 3); i += 2; }
            _frames = new List<byte[]>();
            List<byte> si = new List<byte>();
            for (int n = 0; n < starts.Count; n++)
            {
                int end = n + 1 < starts.Count ? starts[n + 1] - 3 : file.Length;
                while (end > starts[n] && file[end - 1] == 0) end--;
                byte[] nal = file.Skip(starts[n]).Take(end - starts[n]).ToArray();
                byte[] unit = Int(nal.Length).Concat(nal).ToArray();
                if (nal.Length > 0 && ((nal[0] & 0x1F) == 7 || (nal[0] & 0x1F) == 8)) si.AddRange(unit); else if (nal.Length > 0) _frames.Add(unit);
            }
            if (starts.Count == 0)
                for (int i = 0; i < file.Length; i += 1400)
                    _frames.Add(file.Skip(i).Take(1400).ToArray());
            _siInit = si.ToArray();
            Console.WriteLine("{0} frames, SI {1} bytes", _frames.Count, _siInit.Length);
        }

        private byte[] Receive()
        {
            while (true)
            {
                int length = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(Read(4), 0));
                if (length > 0) return Read(length);
            }
        }

        private byte[] Read(int count)
        {
            byte[] buffer = new byte[count];
            for (int read = 0, n; read < count; read += n)
                if ((n = _tcp.Receive(buffer, read, count - read, SocketFlags.None)) == 0) throw new EndOfStreamException("by the server");
            return buffer;
        }

        private void Handle(byte[] msg)
        {
            Console.WriteLine("<- type {0}: {1}", msg[0], BitConverter.ToString(msg, 0, Math.Min(msg.Length, 32)));
            switch (msg[0])
            {
                case 4: // RESTART_SENDING
                case 9: // START_SENDING
                    _sending.Set();
                    break;
                case 10: // STOP_SENDING
                    _sending.Reset();
                    Send(new byte[] { 3 });
                    break;
                case 5: // SI_REQUEST
                    Send(new byte[] { 8, 0, 1 }, Int(_siInit.Length), _siInit);
                    break;
                case 12: // PING: answer requests
                    if (msg.Length > 5 && msg[5] == 0) { msg[5] = 1; Send(msg); }
                    break;
                case 18:
                    if (msg[1] == 0 && _udp != null) // Supported: [port BE][session BE][keyLen]
                    {
                        if (msg[6] > 0)
                        {
                            Console.WriteLine("UDP session is encrypted; staying on TCP");
                            break;
                        }
                        _session = (ushort)((msg[4] << 8) | msg[5]);
                        _udpServer = new IPEndPoint(((IPEndPoint)_tcp.RemoteEndPoint).Address, (msg[2] << 8) | msg[3]);
                        Console.WriteLine("UDP session {0} on port {1}", _session, _udpServer.Port);
                    }
                    else if (msg[1] == 2 && _udpServer != null) // MissingPackets: [ch][ts LE][seq][count]
                    {
                        for (int i = msg[6]; i > 0; i--)
                        {
                            byte[] datagram;
                            lock (_sentDatagrams)
                                if (_sentDatagrams.TryGetValue((byte)(msg[5] - i), out datagram))
                                    _udp.Send(datagram, datagram.Length, _udpServer);
                        }
                    }
                    break;
            }
        }

        private void SendVideo()
        {
            uint timestamp = 0;
            for (int i = 0; ; i = (i + 1) % Math.Max(1, _frames.Count))
            {
                _sending.WaitOne();
                if (_frames.Count == 0) return;
                byte[] frame = _frames[i];
                if (_udpServer != null)
                    SendDatagrams(frame, (ushort)timestamp);
                else
                    Send(new byte[] { 7, 1 }, Int((int)timestamp), Int(frame.Length), frame);
                timestamp += 40;
                Thread.Sleep(40);
            }
        }

        /// <summary>Datagram: [session u16 LE][channel | 0x40 start | 0x80 end][seq][timestamp u16 LE][data].</summary>
        private void SendDatagrams(byte[] frame, ushort timestamp)
        {
            for (int offset = 0; offset < frame.Length; offset += 1400)
            {
                byte flags = (byte)(1 | (offset == 0 ? 0x40 : 0) | (offset + 1400 >= frame.Length ? 0x80 : 0));
                byte[] datagram = BitConverter.GetBytes(_session).Concat(new byte[] { flags, _seq }).Concat(BitConverter.GetBytes(timestamp))
                    .Concat(frame.Skip(offset).Take(1400)).ToArray();
                lock (_sentDatagrams) _sentDatagrams[_seq++] = datagram;
                _udp.Send(datagram, datagram.Length, _udpServer);
            }
        }
    }
}
