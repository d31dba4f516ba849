// Stand-in for the SMTP server the streaming server's notification mails go to (system.net/mailSettings).
// Accepts plain SMTP (no TLS, no AUTH) and writes each mail it receives to <dir>/mail_<n>.eml.
// Usage: mono SmtpSink.exe [port] [dir]   (default 25 and the current folder)
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Stubs
{
    internal class SmtpSink
    {
        private readonly TcpListener _listener;
        private readonly string _dir;
        private int _count;

        public SmtpSink(int port, string dir)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
            _dir = dir;
        }

        public int Port { get { return ((IPEndPoint)_listener.LocalEndpoint).Port; } }

        public void Start()
        {
            _listener.Start();
            new Thread(() => { while (true) { var c = _listener.AcceptTcpClient(); new Thread(() => { try { Serve(c); } catch (IOException) { } }) { IsBackground = true }.Start(); } }) { IsBackground = true }.Start();
        }

        private void Serve(TcpClient client)
        {
            using (client)
            {
                var reader = new StreamReader(client.GetStream());
                var writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\r\n" };
                writer.WriteLine("220 localhost SMTP stand-in");
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    // Only the first four characters decide the command. The arguments of MAIL
                    // FROM and RCPT TO are dropped, unlike a standard SMTP server, which records
                    // them as the envelope, so the saved .eml holds only the message data and no
                    // sender or recipient envelope.
                    string cmd = line.Length >= 4 ? line.Substring(0, 4).ToUpperInvariant() : line.ToUpperInvariant();
                    // DATA is accepted even when no MAIL or RCPT came before it, where a standard
                    // SMTP server answers 503 (bad sequence of commands).
                    if (cmd == "DATA")
                    {
                        writer.WriteLine("354 end with <CRLF>.<CRLF>");
                        var mail = new System.Text.StringBuilder();
                        while ((line = reader.ReadLine()) != null && line != ".")
                            mail.AppendLine(line.StartsWith("..") ? line.Substring(1) : line);
                        string file = Path.Combine(_dir, string.Format("mail_{0}.eml", Interlocked.Increment(ref _count)));
                        string part = Path.GetTempFileName();   // whole mails only appear in the folder
                        File.WriteAllText(part, mail.ToString());
                        File.Move(part, file);
                        Console.WriteLine("mail written to {0}", file);
                        writer.WriteLine("250 OK");
                    }
                    else if (cmd == "QUIT")
                    {
                        writer.WriteLine("221 bye");
                        return;
                    }
                    else if (cmd == "EHLO" || cmd == "HELO" || cmd == "MAIL" || cmd == "RCPT" || cmd == "RSET" || cmd == "NOOP")
                        writer.WriteLine("250 OK");
                    else
                        writer.WriteLine("502 not implemented");
                }
            }
        }

        private static void Main(string[] args)
        {
            var sink = new SmtpSink(args.Length > 0 ? int.Parse(args[0]) : 25, args.Length > 1 ? args[1] : ".");
            sink.Start();
            Console.WriteLine("SMTP stand-in listening on port {0}", sink.Port);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
