using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using Melledor.StreamingServer.CommsMessages;
using Melledor.StreamingServer.Communication;
using Melledor.StreamingServer.CommsMessages.Encoder;

namespace Melledor.StreamingServer.V264
{
    /// <summary>
    /// Records a stream into LocalSettings.VideoStoragePath\&lt;stream guid&gt;\yyyyMMdd_HHmmss.v264, a new file
    /// every VideoDurationInMinutes. Each file holds [int32 big-endian length][message bytes] records:
    /// the stream information messages, the SI init messages, then the packet data in arrival order.
    /// </summary>
    internal class Recorder : IDisposable
    {
        private readonly V264LiveStream _stream;
        private readonly List<Comms_CommsMsg> _headerMsgs = new List<Comms_CommsMsg>();
        private FileStream _file;
        private DateTime _fileStarted = DateTime.MinValue;

        public Recorder(V264LiveStream stream, List<Comms_StreamInfoMsg> streamInfoMsgs, List<Comms_SIInitMsg> siInits)
        {
            _stream = stream;
            _headerMsgs.AddRange(streamInfoMsgs);
            _headerMsgs.AddRange(siInits);
        }

        public void AddPacketData(Comms_PacketDataMsg msg)
        {
            lock (_headerMsgs)
            {
                if (DateTime.UtcNow - _fileStarted >= TimeSpan.FromMinutes(Program.LocalSettings.VideoDurationInMinutes))
                {
                    NextFile();
                }
                if (_file != null)
                {
                    Write(msg);
                }
            }
        }

        /// <summary>
        /// Closes the current file and, when there is room, opens the next one with the header
        /// messages. Without room nothing is recorded until the next piece is due.
        /// </summary>
        private void NextFile()
        {
            CloseFile();
            _fileStarted = DateTime.UtcNow;
            if (!Program.IsEnoughSpaceForRecording())
            {
                Program.Trace(TraceLevel.Warning, "E#({0}) Not enough disk space to record", _stream.Name);
                return;
            }
            try
            {
                string folder = Directory.CreateDirectory(Path.Combine(Program.LocalSettings.VideoStoragePath, _stream.Guid)).FullName;
                _file = new FileStream(Path.Combine(folder, DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".v264"), FileMode.Create, FileAccess.Write, FileShare.Read);
                Program.Trace(TraceLevel.Info, "E#({0}) Recording to {1}", _stream.Name, _file.Name);
                foreach (Comms_CommsMsg header in _headerMsgs)
                {
                    Write(header);
                }
            }
            catch (Exception e)
            {
                Program.Trace(TraceLevel.Error, "E#({0}) Recording failed: {1}", _stream.Name, e.Message);
                CloseFile();
            }
        }

        private void Write(Comms_CommsMsg msg)
        {
            byte[] frame = FramedStream.Frame(msg);
            _file.Write(frame, 0, frame.Length);
        }

        private void CloseFile()
        {
            _file?.Dispose();
            _file = null;
        }

        public void Dispose()
        {
            lock (_headerMsgs)
            {
                CloseFile();
            }
        }
    }
}
