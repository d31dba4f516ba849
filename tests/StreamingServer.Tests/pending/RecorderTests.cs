using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Melledor.StreamingServer;
using Melledor.StreamingServer.CommsMessages.Encoder;
using Melledor.StreamingServer.Events;
using Melledor.StreamingServer.V264;
using Xunit;

namespace StreamingServer.Tests
{
    public class RecorderTests
    {
        [Fact]
        public void RecorderWritesStreamInfoSiAndPacketDataInOrder()
        {
            string storage = Path.Combine(Path.GetTempPath(), "recorder-" + Guid.NewGuid().ToString("N"));
            Program.LocalSettings.VideoStoragePath = storage;
            Program.LocalSettings.MinimumFreeDiskSpaceMB = 0;
            Program.LocalSettings.RecordingRetentionPeriod = 0;
            V264LiveStream stream = ConfigManager.Instance().CreateV264LiveStream("REC-" + Guid.NewGuid().ToString("N"), "Recorded", false, "", false, false, false, 0, "", 0, 100,
                SIBehaviour.DontCheckBuffer, EncoderLicenceType.Unrestricted, false, false, new EncoderEvents(), "", false, false);
            try
            {
                var info = new Comms_StreamInfoMsg(new byte[] { (byte)EncoderMsgType.VIDEO_STREAM_INFO_MSG, 0, 1 });
                var si = new Comms_SIInitMsg(new byte[] { (byte)EncoderMsgType.SI_INIT_MSG, 0, 1, 0, 0, 0, 1, 9 });
                var packets = Enumerable.Range(1, 3).Select(i => new Comms_PacketDataMsg(0, (uint)i, new byte[] { (byte)i })).ToList();

                using (Recorder recorder = new Recorder(stream, new List<Comms_StreamInfoMsg> { info }, new List<Comms_SIInitMsg> { si }))
                {
                    packets.ForEach(recorder.AddPacketData);
                }

                string file = Directory.GetFiles(Path.Combine(storage, stream.Guid)).Single();
                List<byte[]> records = new List<byte[]>();
                using (BinaryReader reader = new BinaryReader(File.OpenRead(file)))
                {
                    while (reader.BaseStream.Position < reader.BaseStream.Length)
                        records.Add(reader.ReadBytes(IPAddress.NetworkToHostOrder(reader.ReadInt32())));
                }
                Assert.Equal(new[] { info.RawData, si.RawData }.Concat(packets.Select(p => p.RawData)), records);
            }
            finally
            {
                ConfigManager.Instance().RemoveStream(stream.Guid, false);
                Directory.Delete(storage, true);
            }
        }
    }
}
