/*
 * Receives encoder UDP packets, puts them back in order per channel, and turns complete frames
 * into messages for the owning encoder connection. Add runs on the caller's thread. It drops
 * packets from the wrong address or session, decrypts when AES is configured, and maps the 16-bit
 * encoder timestamp onto a 32-bit running time before queuing the packet. A worker thread started
 * by the constructor takes packets off that queue one at a time. It inserts each one into its
 * channel's ordered list, asks the encoder to resend gaps, assembles frames, and sends periodic
 * status reports with a bandwidth estimate. The queue is guarded by locking the list itself, and
 * the channel map by _objectLock; Dispose only signals the worker, which frees the events and
 * crypto objects as it exits.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading;
using Melledor.Common;
using Melledor.StreamingServer.CommsMessages;
using Melledor.StreamingServer.CommsMessages.Encoder;
using Melledor.StreamingServer.CommsMessages.Encoder.UDP;
using Melledor.StreamingServer.Properties;
using Melledor.StreamingServer.V264;

namespace Melledor.StreamingServer.Udp
{
    internal class UdpSession : IDisposable
    {
        /// <summary>
        /// Stops a second Dispose call from signalling again.
        /// </summary>
        private bool _disposedValue;
        private readonly V264EncoderConnection _v264EncoderConnection;
        /// <summary>
        /// Index 0 of the worker's wait array, so once it is signalled the worker loop ends, even
        /// when packets are also waiting.
        /// </summary>
        private readonly ManualResetEvent _terminateEvent = new ManualResetEvent(false);
        /// <summary>
        /// Add sets this and GetNextPacket resets it once the queue is found empty. Both happen
        /// under the same lock as the list change, so a packet added between the check and the
        /// reset cannot be missed.
        /// </summary>
        private readonly ManualResetEvent _packetReceivedEvent = new ManualResetEvent(false);
        /// <summary>
        /// FIFO hand-off from Add to the worker thread; every access that changes it goes through
        /// Globals.MyLock on the list.
        /// </summary>
        private readonly List<UdpSessionPacket> _packets = new List<UdpSessionPacket>();
        /// <summary>
        /// Per-channel reorder state keyed by channel id. GetUdpChannel creates entries lazily and
        /// Reset clears them; an empty map tells the worker a fresh start is under way.
        /// </summary>
        private readonly Dictionary<byte, UdpChannel> _udpChannels = new Dictionary<byte, UdpChannel>();
        /// <summary>
        /// Non-null only when encryption is enabled and key creation succeeded; while it is null,
        /// DecryptPacket hands packets back unchanged.
        /// </summary>
        private AesCryptoServiceProvider _aes;
        /// <summary>
        /// Created on the first encrypted packet and kept between packets only when the transform
        /// reports it can be reused; otherwise it is disposed after each packet.
        /// </summary>
        private ICryptoTransform _decryptor;
        /// <summary>
        /// Guards _udpChannels and _firstTime against Reset running alongside the worker.
        /// </summary>
        public object _objectLock = new object();
        /// <summary>
        /// Makes the next packet in Add take its time from the wall clock instead of from a
        /// timestamp delta; set again by Reset.
        /// </summary>
        private bool _firstTime = true;

        public UdpSession(V264EncoderConnection v264EncoderConnection, ushort id)
        {
            _v264EncoderConnection = v264EncoderConnection;
            Id = id;
            // CreateEncryptionKey reads the _v264EncoderConnection field, not its parameter, so
            // the field must be assigned first.
            EncryptionKey = CreateEncryptionKey(v264EncoderConnection);
            _terminateEvent = new ManualResetEvent(false);
            _packetReceivedEvent = new ManualResetEvent(false);
            // A new Thread is a foreground thread by default, so this worker keeps running until
            // Dispose signals the terminate event.
            var thread = new Thread(RunThread);
            thread.Start();
        }

        /// <summary>
        /// 255 means no channel has been assigned. IsAudio and IsVideo compare against these ids,
        /// and Add drops packets whose channel matches neither the audio nor the video id.
        /// </summary>
        public byte IntraChannelId { get; set; } = 255;

        public byte VideoChannelId { get; set; } = 255;

        public byte AudioChannelId { get; set; } = 255;

        /// <summary>
        /// Starts at construction; ReceivedTime, report timing and bandwidth windows are all in
        /// milliseconds of this clock.
        /// </summary>
        public Stopwatch Stopwatch { get; } = Stopwatch.StartNew();

        public ushort Id { get; }

        /// <summary>
        /// Zero makes IsIntra use the H.264 NAL type test; any other value uses the HEVC NAL type
        /// test.
        /// </summary>
        public byte VideoStreamFormat { get; set; }

        /// <summary>
        /// Starting 30000 ms in the past makes the first packet take the resync branch in Add. A
        /// first packet received at 5 ms gives an elapsed time of 30005, so Timestamp moves from 0
        /// to 30005.
        /// </summary>
        public long LastPacketReceivedTime { get; set; } = -30000;

        /// <summary>
        /// 16-bit encoder timestamp of the newest in-order packet; signed deltas for later packets
        /// are measured from it.
        /// </summary>
        public ushort LastPacketTimestamp { get; set; }

        /// <summary>
        /// 32-bit running time built by adding timestamp deltas; it is copied into each packet's
        /// ElapsedTime, so it does not wrap the way the 16-bit encoder timestamp does.
        /// </summary>
        public uint Timestamp { get; set; }

        /// <summary>
        /// AES key bytes for the session, or null when encryption is off or setup failed.
        /// </summary>
        public byte[] EncryptionKey { get; set; }

        /// <summary>
        /// After this, the next Add resyncs timing from the wall clock. The next packet the worker
        /// takes also finds the channel map empty, so it resets the bandwidth calculator and starts
        /// new reorder lists.
        /// </summary>
        public void Reset()
        {
            Globals.MyLock(_objectLock, nameof(_objectLock), () =>
            {
                _firstTime = true;
                _udpChannels.Clear();
            });
        }

        #region DISPOSE

        // This code added to correctly implement the disposable pattern.
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    // Only signals the worker. The thread disposes the events and crypto objects
                    // itself once it leaves its loop, and this call does not wait for that to
                    // happen.
                    _terminateEvent?.Set();
                }

                _disposedValue = true;
            }
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            Dispose(true);
        }

        #endregion

        /// <summary>
        /// Builds an AES-256 CBC decryptor without padding when both the setting and the licence
        /// allow it, and returns the key the provider generates. The IV is the upper-cased StreamId
        /// in ASCII, cut or zero-filled to 16 bytes: "ab" gives 'A','B' followed by 14 zero bytes.
        /// On any exception the provider is discarded and null is returned, so packets then pass
        /// through undecrypted.
        /// </summary>
        private byte[] CreateEncryptionKey(V264EncoderConnection v264EncoderConnection)
        {
            try
            {
                // The size is in bytes here; 32 bytes becomes a 256-bit KeySize below.
                var keySize = Settings.Default.EncoderUdpEncrypt && Program.ServerLicence.AllowSSL ? 32 : 0;

                if (keySize > 0)
                {
                    _aes = new AesCryptoServiceProvider {KeySize = keySize * 8, Padding = PaddingMode.None, Mode = CipherMode.CBC};
                    var iv = new byte[16];
                    var b = System.Text.Encoding.ASCII.GetBytes(_v264EncoderConnection.StreamId.ToUpper());
                    // Stream ids longer than 16 bytes are cut to the IV length; shorter ones leave
                    // the remaining bytes zero.
                    Buffer.BlockCopy(b, 0, iv, 0, Math.Min(b.Length, iv.Length));

                    _aes.IV = iv;
                    _aes.Padding = PaddingMode.None;
                    return _aes.Key;
                }
            }
            catch (Exception ex)
            {
                Program.Trace(TraceLevel.Error, "UdpSession::CreateEncryptionKey failed: {0}", ex.Message);
                _aes?.Dispose();
                _aes = null;
            }
            return null;
        }

        /// <summary>
        /// Steps run in this order: drop null, drop a packet whose sender IP differs from the TCP
        /// connection's, drop a wrong session id, decrypt, stamp the arrival time, derive
        /// ElapsedTime, drop unknown channels, then queue and wake the worker. Any exception is
        /// logged when traffic logging is on and the packet is lost.
        /// </summary>
        public void Add(UdpSessionPacket packet, IPEndPoint ipEndpoint)
        {
            try
            {
                if (packet == null)
                {
                    return;
                }
                // Only the IP address is compared, not the port. If the connection or its endpoint
                // is null, the comparison is against null and the packet is dropped.
                if (!ipEndpoint.Address.Equals(_v264EncoderConnection?.IPEndPoint?.Address))
                {
                    if (DailyTraceSwitch.Instance.Level >= TraceLevel.Error && Settings.Default.LogEncoderTraffic)
                    {
                        Program.Trace($@"E#({_v264EncoderConnection.StreamName}) UDP ** Remote address mismatch tcp={_v264EncoderConnection?.IPEndPoint} udp={ipEndpoint}");
                    }
                    return;
                }

                // The session id is checked before decryption; DecryptPacket leaves the first two
                // bytes of Data as they are.
                if (Id != packet.SessionId)
                {
                    if (DailyTraceSwitch.Instance.Level >= TraceLevel.Verbose && Settings.Default.LogEncoderTraffic)
                    {
                        Program.Trace($@"E#({_v264EncoderConnection.StreamName}) UDP ** Invalid session id - {packet.SessionId} != {Id}");
                    }
                    return;
                }

                // DecryptPacket can return a new packet object, so timing fields must be set on
                // the returned object and not on the original.
                packet = DecryptPacket(packet);
                packet.ReceivedTime = Stopwatch.ElapsedMilliseconds;
                var ellapsedTime = packet.ReceivedTime - LastPacketReceivedTime;
                // When no timestamp base exists yet, or after a silence of at least 30 s, the
                // 16-bit encoder timestamp may have wrapped. Timestamp then advances by the
                // wall-clock gap instead: a packet at 45000 ms after one at 10000 ms adds 35000.
                if (_firstTime || ellapsedTime >= 30000)
                {
                    LastPacketTimestamp = packet.Timestamp;
                    Timestamp += (uint) ellapsedTime;
                    packet.ElapsedTime = Timestamp;
                    _firstTime = false;
                }
                else
                {
                    // The short cast gives a wrap-aware signed difference: a last timestamp of
                    // 65530 and a new one of 10 yield 16, not -65520.
                    var timestampDelta = (short) (packet.Timestamp - LastPacketTimestamp);
                    if (timestampDelta < 0)
                    {
                        // A late packet gets a time before Timestamp and does not move the base.
                        // The negative short wraps through uint, so Timestamp 1000 with delta -40
                        // gives 960.
                        packet.ElapsedTime = Timestamp + (uint) timestampDelta;
                    }
                    else
                    {
                        LastPacketTimestamp = packet.Timestamp;
                        Timestamp += (uint) timestampDelta;
                        packet.ElapsedTime = Timestamp;
                    }
                }

                // Updated for every packet that reaches this point, late ones included, so the 30
                // s silence test measures from the last packet of any kind.
                LastPacketReceivedTime = packet.ReceivedTime;

                // Runs after the timing update, so a packet on an unknown channel still moves
                // LastPacketTimestamp and Timestamp before it is dropped.
                if (packet.ChannelId != AudioChannelId && packet.ChannelId != VideoChannelId)
                {
                    if (DailyTraceSwitch.Instance.Level >= TraceLevel.Verbose && Settings.Default.LogEncoderTraffic)
                    {
                        Program.Trace($@"E#({_v264EncoderConnection.StreamName}) UDP ** SID={packet.SessionId} Unknown CHANNEL ID - {packet.ChannelId}");
                    }
                    return;
                }

                // Adding and signalling share the lock that GetNextPacket uses for its empty-queue
                // reset.
                Globals.MyLock(_packets, nameof(_packets), () =>
                {
                    _packets.Add(packet);
                    _packetReceivedEvent.Set();
                });
            }
            catch (Exception exception)
            {
                if (DailyTraceSwitch.Instance.Level >= TraceLevel.Error && Settings.Default.LogEncoderTraffic)
                {
                    Program.Trace("E#(" + _v264EncoderConnection.StreamName + ") UDP ** Exception - " + exception.Message);
                }
            }
        }

        /// <summary>
        /// Waits up to 10 ms at a time for a packet or for termination. On a timeout or an empty
        /// queue, it sends a status report if packets arrived and 2 s have passed since the last
        /// report or missing-packet message. Otherwise it handles exactly one packet per pass:
        /// order it, request missing packets, update bandwidth, assemble and deliver complete
        /// frames, and stop the connection when a channel falls 15 s behind.
        /// </summary>
        private void RunThread()
        {
            // A single-packet gap request held back for one packet, so a packet that arrived
            // slightly out of order can cancel it.
            Comms_UdpMissingPacketsMsg nextProcess = null;
            // Time of the last status report or missing-packet message; the send helpers update it
            // through ref, which restarts both the 1 s and 2 s report intervals.
            var currentTimestamp = Stopwatch.ElapsedMilliseconds;
            var bwCalc = new BandwidthCalculator
            {
                LastCalcTime = currentTimestamp,
                EncoderName = _v264EncoderConnection.StreamName
            };
            List<Comms_CommsMsg> messages = null;
            UdpSessionPacket latestPacket = null;
            var haveReceivedPackets = false;
            var waitHandles = new WaitHandle[] {_terminateEvent, _packetReceivedEvent};
            int waitResult;

            // WaitAny returns the lowest signalled index, so termination wins even while packets
            // are waiting.
            while ((waitResult = WaitHandle.WaitAny(waitHandles, 10)) != 0)
            {
                UdpSessionPacket packet = null;
                if (waitResult == WaitHandle.WaitTimeout ||
                    (packet = GetNextPacket()) == null)
                {
                    if (haveReceivedPackets && StatusReportTimeElapsed(2000, currentTimestamp))
                    {
                        // Extrapolates the newest packet's encoder timestamp by the local time
                        // since it arrived, cut to 16 bits. A timestamp of 1000 received at 5000
                        // ms, reported at 5300 ms, gives 1300.
                        SendStatusReportMessage((ushort) (latestPacket.Timestamp + (Stopwatch.ElapsedMilliseconds - latestPacket.ReceivedTime)), bwCalc, ref currentTimestamp);
                        haveReceivedPackets = false;
                    }
                    continue;
                }
                haveReceivedPackets = true;
                // if it's the first packet (after a reset), then reset the time
                if (_udpChannels.Count.Equals(0))
                {
                    bwCalc.Reset(Stopwatch.ElapsedMilliseconds);
                }

                // Counts the length of the decrypted packet including its header;
                // BandwidthCalculator.Get turns this into the measured net rate.
                bwCalc.BytesReceived += packet.Data.Length;
                var udpChannel = GetUdpChannel(packet, packet.ChannelId == AudioChannelId);
                // -1 means InsertPacketInQueue dropped the packet as late or duplicate; the index
                // is still passed to the trace below, which prints nothing for -1.
                var insertIndex = InsertPacketInQueue(packet, udpChannel);

                if (nextProcess != null)
                {
                    // If this packet's sequence is one below the held-back one, it fills the
                    // single gap and the request is dropped. Example: expected 10, got 11 (held
                    // back), then 10 arrives: (byte)(11-1) is 10, so no request is sent.
                    if ((byte) (nextProcess.SequenceReceived - 1) != packet.SequenceNo)
                    {
                        SendMissingPacketMessage(nextProcess.ChannelNo, nextProcess.SequenceReceived, nextProcess.TimestampReceived, nextProcess.MissingPackets, ref currentTimestamp);
                    }

                    nextProcess = null;
                }

                if (DailyTraceSwitch.Instance.Level >= TraceLevel.Verbose && Settings.Default.LogEncoderTraffic)
                {
                    // debugging
                    Program.Trace("E#(" + _v264EncoderConnection.StreamName + ") " + $@"UDP ** {Stopwatch.ElapsedMilliseconds} " +
                                  $@"{packet.SessionId}-{packet.ChannelId}-{packet.Timestamp}-{packet.SequenceNo} " + (packet.StartMark ? "^" : " ") + (packet.EndMark ? "*" : " ") +
                                  " " + (insertIndex == -1 ? string.Empty : PrintUdpChannelDebugInfo(udpChannel, insertIndex)) + (IsVideo(packet.ChannelId) && IsIntra(packet.NalByte) ? "I" : string.Empty) + " " + $@"LEN={packet.Data.Length} ");
                }

                if (insertIndex == -1)
                {
                    continue;
                }

                // A packet that did not land at the tail filled an earlier slot. Only tail packets
                // advance latestPacket and ExpectedSeqNo.
                var retransmission = insertIndex != udpChannel.Packets.Count - 1;
                var sequential = false;

                if (!retransmission)
                {
                    latestPacket = packet;

                    sequential = packet.SequenceNo == udpChannel.ExpectedSeqNo;
                    if (!sequential)
                    {
                        if (IsVideo(udpChannel.Id))
                        {
                            // Request missing packet for video
                            if (!packet.StartMark || !packet.EndMark || packet.ChannelId != VideoChannelId || !IsIntra(packet.NalByte))
                            {
                                // A gap of one waits briefly. If more packets are already queued,
                                // the request is held back for the next pass; otherwise it is sent
                                // now. Larger gaps are requested at once, with the count wrapping:
                                // expected 250 and got 3 requests (byte)(3-250) = 9 packets.
                                if ((byte) (packet.SequenceNo - udpChannel.ExpectedSeqNo) == 1)
                                {
                                    Thread.Sleep(Program.LocalSettings.UdpCheckForOutofSequenceBufferedPacketSleepMS);

                                    if (_packets.Count > 0)
                                    {
                                        nextProcess = new Comms_UdpMissingPacketsMsg(udpChannel.Id,
                                            packet.SequenceNo,
                                            packet.Timestamp,
                                            (byte)(packet.SequenceNo - udpChannel.ExpectedSeqNo));
                                    }
                                    else
                                        SendMissingPacketMessage(udpChannel.Id, packet.SequenceNo, packet.Timestamp, (byte)(packet.SequenceNo - udpChannel.ExpectedSeqNo), ref currentTimestamp);
                                }
                                else
                                    SendMissingPacketMessage(udpChannel.Id, packet.SequenceNo, packet.Timestamp, (byte)(packet.SequenceNo - udpChannel.ExpectedSeqNo), ref currentTimestamp);
                            }
                        }
                        else
                        {
                            // possible duplicate audio packet
                            if (udpChannel.LastProcessed != null && packet.SequenceNo == (byte) (udpChannel.LastProcessed.SequenceNo + 2))
                            {
                                InsertDuplicateAudioPacket(packet, udpChannel, insertIndex);
                            }
                        }
                    }

                    // Advances past the newest packet whether or not a gap was seen; 255 wraps to
                    // 0.
                    udpChannel.ExpectedSeqNo = (byte) (packet.SequenceNo + 1);
                }

                bwCalc.Add(packet, retransmission, sequential);

                var packetCount = 0;
                // Index of the start-mark packet of the frame that now holds the new packet, or -1
                // if that frame's start is not yet queued. Any older packets before it are
                // discarded once frames starting there are delivered.
                var ignoredPackets = FindStartMarkIndex(insertIndex, udpChannel);

                if (ignoredPackets != -1)
                {
                    var blockingPacketIndex = -1;
                    var ignorePacketLoss = false;
                    // No loss lies before the frame start when it is at the head and directly
                    // follows the last processed packet, or when it is sequence 0 on a channel
                    // that has processed nothing yet.
                    if (ignoredPackets == 0)
                    {
                        if (udpChannel.LastProcessed != null)
                        {
                            if (1 == (byte) (udpChannel.Packets[ignoredPackets].SequenceNo - udpChannel.LastProcessed.SequenceNo))
                            {
                                ignorePacketLoss = true;
                            }
                        }
                        else
                        {
                            if (udpChannel.Packets[ignoredPackets].SequenceNo == 0)
                            {
                                ignorePacketLoss = true;
                            }
                        }
                    }

                    // Audio is always assembled, and video only when nothing is missing before the
                    // start or the frame begins with an intra NAL; a video frame after a loss
                    // waits for the next intra frame.
                    if (IsAudio(udpChannel.Id) || ignorePacketLoss || (IsVideo(udpChannel.Id) && IsIntra(udpChannel.Packets[ignoredPackets].NalByte)))
                    {
                        packetCount = ProcessChannel(ignoredPackets, udpChannel, out messages, out blockingPacketIndex);
                        if (packetCount > 0)
                        {
                            if (messages != null)
                            {
                                foreach (var message in messages)
                                {
                                    _v264EncoderConnection.UdpMessageReceived(message);
                                }
                            }

                            // LastProcessed becomes the last packet of the delivered frames. It is
                            // read before RemoveRange because the removal shifts the indexes.
                            udpChannel.LastProcessed = udpChannel.Packets[ignoredPackets + (packetCount - 1)];
                            udpChannel.Packets.RemoveRange(0, ignoredPackets + packetCount);
                            // ProcessChannel's blocking index refers to the list before removal,
                            // so it is rebased. Example: 2 skipped, 3 processed, blocker at 7
                            // gives 2, so LastGood is Packets[1]. When there was no blocker, the
                            // index equals the new count, so LastGood is the last queued packet.
                            blockingPacketIndex -= ignoredPackets + packetCount;
                            udpChannel.LastGood = blockingPacketIndex < 1 ? udpChannel.LastProcessed : udpChannel.Packets[blockingPacketIndex - 1];
                        }
                        else if (ignorePacketLoss)
                        {
                            // Index 0 holds the start mark here and ProcessChannel never stops on
                            // it, so the blocking index is at least 1.
                            udpChannel.LastGood = udpChannel.Packets[blockingPacketIndex - 1];
                        }

                        // Reports every second, or at once when a retransmitted packet completed
                        // video and the channel's queue is empty or begins right after
                        // LastProcessed.
                        if (StatusReportTimeElapsed(1000, currentTimestamp) || (packetCount > 0 && retransmission && IsVideo(udpChannel.Id) &&
                                                                                (udpChannel.Packets.Count.Equals(0) || udpChannel.Packets[0].SequenceNo - udpChannel.LastProcessed.SequenceNo == 1)))
                        {
                            SendStatusReportMessage((ushort) (latestPacket.Timestamp + (Stopwatch.ElapsedMilliseconds - latestPacket.ReceivedTime)), bwCalc, ref currentTimestamp);
                        }
                    }
                }

                if (DailyTraceSwitch.Instance.Level >= TraceLevel.Verbose && Settings.Default.LogEncoderTraffic)
                {
                    Program.Trace($@"E#({_v264EncoderConnection.StreamName}) UDP ** {Stopwatch.ElapsedMilliseconds} " +
                                  $@"{packet.SessionId}-{packet.ChannelId}-{packet.Timestamp}-{packet.SequenceNo} PKTS PROCESSED={packetCount} IGNORED={ignoredPackets} LAST={(udpChannel.LastProcessed != null ? $@"{udpChannel.LastProcessed.Timestamp}-{udpChannel.LastProcessed.SequenceNo}" : "")} NEXT-SEQ={udpChannel.ExpectedSeqNo} ");
                }

                // When the newest queued packet is 15000 ms or more past the last processed one,
                // in wrap-aware encoder time, the connection is stopped.
                if (udpChannel.Packets.Count > 0 && udpChannel.LastProcessed != null)
                {
                    if ((short) (udpChannel.Packets[udpChannel.Packets.Count - 1].Timestamp - udpChannel.LastProcessed.Timestamp) >= 15000)
                    {
                        if (DailyTraceSwitch.Instance.Level >= TraceLevel.Warning && Settings.Default.LogEncoderTraffic)
                        {
                            Program.Trace($@"E#({_v264EncoderConnection.StreamName}) UDP ** {Stopwatch.ElapsedMilliseconds} {packet.SessionId}-{packet.ChannelId} QUITTING - QUEUELENGTH={(short) (udpChannel.Packets[udpChannel.Packets.Count - 1].Timestamp - udpChannel.LastProcessed.Timestamp)})");
                        }
                        _v264EncoderConnection.Stop();
                    }
                }
            }

            // Reached only after the terminate event is seen; Add can still be running on another
            // thread until the owner stops calling it.
            _terminateEvent.Dispose();
            _packetReceivedEvent.Dispose();
            _aes?.Dispose();
            _decryptor?.Dispose();
        }

        /// <summary>
        /// Builds the one missing audio packet and inserts it before the packet just queued. A
        /// single-frame packet is reused whole. With two or more frames, the packet's first frame
        /// is used when the last processed packet had one frame. When the last processed packet had
        /// two frames, its tail from the second frame onward is joined with this packet's first
        /// frame. Any other frame count inserts nothing.
        /// </summary>
        private void InsertDuplicateAudioPacket(UdpSessionPacket packet, UdpChannel udpChannel, int insertIndex)
        {
            var lastFrames = GetAudioFrameIndeces(udpChannel.LastProcessed);
            var thisFrames = GetAudioFrameIndeces(packet);

            byte[] data = null;

            if (thisFrames.Count == 1)
            {
                data = packet.Data;
            }
            else if (thisFrames.Count >= 2)
            {
                if (lastFrames.Count == 1)
                {
                    // The copy keeps this packet's header plus its first length byte and first
                    // frame, since thisFrames[1] is the offset of the second length byte.
                    data = new byte[thisFrames[1]];
                    Buffer.BlockCopy(packet.Data, 0, data, 0, thisFrames[1]);
                }
                else if (lastFrames.Count == 2)
                {
                    // Layout: this packet's header, then LastProcessed's bytes from its second
                    // length byte to the end, then this packet's first length byte and frame.
                    data = new byte[UdpSessionPacket.HeaderSize + (udpChannel.LastProcessed.Data.Length - lastFrames[1]) + (thisFrames[1] - thisFrames[0])];
                    Buffer.BlockCopy(packet.Data, 0, data, 0, UdpSessionPacket.HeaderSize);
                    Buffer.BlockCopy(udpChannel.LastProcessed.Data, lastFrames[1], data, UdpSessionPacket.HeaderSize, udpChannel.LastProcessed.Data.Length - lastFrames[1]);
                    Buffer.BlockCopy(packet.Data, thisFrames[0], data, UdpSessionPacket.HeaderSize + (udpChannel.LastProcessed.Data.Length - lastFrames[1]), thisFrames[1] - thisFrames[0]);
                }
                else
                {
                    // audio appears duff
                }
            }

            if (data != null)
            {
                // Sequence is one below this packet, and the timestamp is midway: 1000 and 1040
                // give 1020. ElapsedTime and ReceivedTime are interpolated the same way.
                var newPacket = new UdpSessionPacket((byte) (packet.SequenceNo - 1), (ushort) (udpChannel.LastProcessed.Timestamp + ((packet.Timestamp - udpChannel.LastProcessed.Timestamp) / 2)), data);
                newPacket.ElapsedTime = udpChannel.LastProcessed.ElapsedTime + ((packet.ElapsedTime - udpChannel.LastProcessed.ElapsedTime) / 2);
                newPacket.ReceivedTime = udpChannel.LastProcessed.ReceivedTime + ((packet.ReceivedTime - udpChannel.LastProcessed.ReceivedTime) / 2);
                udpChannel.Packets.Insert(insertIndex, newPacket);
            }
        }

        /// <summary>
        /// Returns the offsets of the length bytes of the length-prefixed frames after the header.
        /// A zero length byte means the rest is padding and stops the scan. Example: after the
        /// header, the bytes 3,a,b,c,2,d,e give [H, H+4], where the second frame ends on the last
        /// byte. A null packet gives an empty list.
        /// </summary>
        private List<int> GetAudioFrameIndeces(UdpSessionPacket packet)
        {
            if (packet != null)
            {
                var retVal = new List<int>();
                for (var j = UdpSessionPacket.HeaderSize; j < packet.Data.Length; j++)
                {
                    retVal.Add(j);
                    if (packet.Data[j] == 0)
                    {
                        // rest of this packet is padding
                        return retVal;
                    }
                    else
                    {
                        j += packet.Data[j];
                        if (j == packet.Data.Length - 1)
                        {
                            return retVal;
                        }
                    }
                }
            }
            return new List<int>();
        }

        /// <summary>
        /// Decrypts in place from offset 2. Whole 16-byte blocks are decrypted as one CBC chain,
        /// and the chain ends with TransformFinalBlock. If bytes are left over, the last 16 bytes
        /// of the array are decrypted again as a separate CBC block from the IV. That window
        /// overlaps the last full block, so it must run after the chain. Example: 42 bytes give
        /// blocks at 2 and 18, then the window at 26–41. Fewer than 16 bytes after the prefix are
        /// left as they are.
        /// </summary>
        private UdpSessionPacket DecryptPacket(UdpSessionPacket packet)
        {
            if (_aes == null)
            {
                return packet;
            }

            try
            {
                if (_decryptor == null)
                {
                    // Once TransformFinalBlock has run, a reusable decryptor starts the next
                    // packet from the IV again, so keeping it across packets does not carry chain
                    // state over.
                    _decryptor = _aes.CreateDecryptor(_aes.Key, _aes.IV);
                }

                var data = packet.Data;
                var blocks = (data.Length - 2) / _decryptor.InputBlockSize;
                var remainingBytes = (data.Length - 2) % _decryptor.InputBlockSize;

                if (blocks > 1)
                {
                    // NOTE: .net's TransformBlock() method does not actually do the decryption of any of the data
                    //       which if fine as it's TransformFinalBlock() that does it all. However, TransformBlock()
                    //       updates its internal state ready for TransformFinalBlock() so we do need to call it.
                    for (var i = 0; i < blocks - 1; i++)
                    {
                        _decryptor.TransformBlock(data, 2 + (i * _decryptor.InputBlockSize), _decryptor.InputBlockSize, data, 2 + (i * _decryptor.InputBlockSize));
                    }
                }
                if (blocks >= 1)
                {
                    // NOTE: .net's TransformFinalBlock() is not effected by TransformBlock() the way TransformBlock()
                    //       is effected by the same call, so we have to use the return value.
                    Array.Copy(_decryptor.TransformFinalBlock(data, 2 + _decryptor.InputBlockSize * (blocks - 1), _decryptor.InputBlockSize), 0, data, 2 + _decryptor.InputBlockSize * (blocks - 1), _decryptor.InputBlockSize);
                }

                // decrypt the trailing bytes that are < inputBlocksize
                if (remainingBytes > 0 && data.Length >= _decryptor.InputBlockSize + 2)
                {
                    // NOTE: we don't want to effect _decryptor internal state
                    // so copy out the last block as a whole using a separate decryptor, decrypt it
                    // and grab the number of decrypted bytes we require
                    ICryptoTransform decryptor = null;
                    try
                    {
                        // The reusable decryptor has just finished its final block, so it can
                        // decrypt the standalone tail; otherwise a temporary one is created and
                        // disposed.
                        decryptor = _decryptor.CanReuseTransform ? _decryptor : _aes.CreateDecryptor(_aes.Key, _aes.IV);
                        Array.Copy(decryptor.TransformFinalBlock(data, data.Length - decryptor.InputBlockSize, decryptor.InputBlockSize), 0, data, data.Length - decryptor.InputBlockSize, decryptor.InputBlockSize);
                    }
                    finally
                    {
                        if (!_decryptor.CanReuseTransform && decryptor != null)
                        {
                            decryptor.Dispose();
                        }
                    }
                }

                // The decrypted bytes are parsed into a new packet, which replaces the original in
                // Add.
                return new UdpSessionPacket(data);
            }
            finally
            {
                // A non-reusable decryptor serves only one packet and is created again for the
                // next.
                if (_decryptor != null && !_decryptor.CanReuseTransform)
                {
                    _decryptor.Dispose();
                    _decryptor = null;
                }
            }
        }
        private bool StatusReportTimeElapsed(int milliseconds, long lastReportSentTime)
        {
            return Stopwatch.ElapsedMilliseconds - lastReportSentTime >= milliseconds;
        }

        /// <summary>
        /// Bandwidth is computed only when at least 750 ms of data has gathered; otherwise 0 is
        /// sent and the accumulators keep filling. GetStatusReportMsg returns null when no channel
        /// exists, and that value is passed on unchanged.
        /// </summary>
        private void SendStatusReportMessage(ushort latestPacketTime, BandwidthCalculator bwCalc, ref long lastReportSentTime)
        {
            var nowTimestamp = Stopwatch.ElapsedMilliseconds;
            var bw = nowTimestamp - bwCalc.LastCalcTime >=750 ? bwCalc.Get(nowTimestamp) : (ushort)0;
            _v264EncoderConnection.SendMessage(GetStatusReportMsg(bw, latestPacketTime, _udpChannels));
            lastReportSentTime = nowTimestamp;
        }

        /// <summary>
        /// This is traced without a level check, so every request is logged. It also restarts the
        /// status-report interval, so frequent requests put off the periodic report.
        /// </summary>
        private void SendMissingPacketMessage(byte channelId, byte sequenceNo, ushort timestamp, byte missingPackets, ref long lastReportSentTime)
        {
            Program.Trace("E#({0}) UDP ** S->E: MissingPacket before {1},{2} {3} items", _v264EncoderConnection.StreamName, timestamp, sequenceNo, missingPackets);
            _v264EncoderConnection.SendMessage(new Comms_UdpMissingPacketsMsg(channelId, sequenceNo, timestamp, missingPackets));
            lastReportSentTime = Stopwatch.ElapsedMilliseconds;
        }

        /// <summary>
        /// Pops the oldest packet, or resets the wake event when the queue is empty so the next
        /// WaitAny blocks until Add signals.
        /// </summary>
        private UdpSessionPacket GetNextPacket()
        {
            UdpSessionPacket item = null;
            Globals.MyLock(_packets, nameof(_packets), () =>
            {
                if (_packets.Count > 0)
                {
                    item = _packets[0];
                    _packets.RemoveAt(0);
                }
                else
                {
                    _packetReceivedEvent.Reset();
                }
            });
            return item;
        }

        private UdpChannel GetUdpChannel(UdpSessionPacket item, bool ignorePacketLoss)
        {
            return GetUdpChannel(item.ChannelId, ignorePacketLoss);
        }

        /// <summary>
        /// Creates a channel the first time its id is seen, under the same lock Reset uses to clear
        /// the map.
        /// </summary>
        private UdpChannel GetUdpChannel(byte channelId, bool ignorePacketLoss)
        {
            UdpChannel udpChannel = null;
            Globals.MyLock(_objectLock, nameof(_objectLock), () =>
            {
                if (!_udpChannels.TryGetValue(channelId, out udpChannel))
                {
                    _udpChannels.Add(channelId, udpChannel = new UdpChannel(channelId));
                }
            });
            return udpChannel;
        }

        /// <summary>
        /// Keeps the channel list ordered by wrap-aware timestamp, then by wrap-aware sequence
        /// within one timestamp, and returns where the packet went. It returns -1 and drops the
        /// packet when it is older than LastProcessed, has LastProcessed's timestamp with a
        /// sequence not after it, or has the same timestamp and sequence as a queued packet.
        /// </summary>
        private int InsertPacketInQueue(UdpSessionPacket packet, UdpChannel udpChannel)
        {
            if (packet == null || udpChannel == null)
            {
                return -1;
            }

            short timestampDelta = 0;

            if (udpChannel.LastProcessed != null)
            {
                timestampDelta = (short) (packet.Timestamp - udpChannel.LastProcessed.Timestamp);
                if (timestampDelta < 0)
                {
                    if (DailyTraceSwitch.Instance.Level >= TraceLevel.Verbose && Settings.Default.LogEncoderTraffic)
                    {
                        Program.Trace(
                            $@"E#({_v264EncoderConnection.StreamName}) UDP ** {Stopwatch.ElapsedMilliseconds} " +
                            $@"{packet.SessionId}-{packet.ChannelId}-{packet.Timestamp}-{packet.SequenceNo} " +
                            $@"WARNING packet.Timestamp({packet.Timestamp}) - udpChannel.LastProcessed.Timestamp({udpChannel.LastProcessed.Timestamp}) = {timestampDelta}");
                    }

                    return -1;
                }
                else if (timestampDelta == 0 && (sbyte) (packet.SequenceNo - udpChannel.LastProcessed.SequenceNo) <= 0)
                {
                    if (DailyTraceSwitch.Instance.Level >= TraceLevel.Verbose && Settings.Default.LogEncoderTraffic)
                    {
                        Program.Trace($@"E#({_v264EncoderConnection.StreamName}) UDP ** {Stopwatch.ElapsedMilliseconds} " +
                                      $@"{packet.SessionId}-{packet.ChannelId}-{packet.Timestamp}-{packet.SequenceNo} " +
                                      $@"WARNING DUPLICATE DATA={packet.Data.Length}");
                    }

                    return -1;
                }
            }

            // An empty list takes the packet as its only entry, index 0.
            if (udpChannel.Packets.Count.Equals(0))
            {
                udpChannel.Packets.Add(packet);
                return 0;
            }

            // Compared with the newest queued packet first, since most packets arrive in order and
            // are simply appended.
            var referenceDelta = (short) (packet.Timestamp - udpChannel.Packets[udpChannel.Packets.Count - 1].Timestamp);

            if (referenceDelta > 0)
            {
                udpChannel.Packets.Add(packet);
                return udpChannel.Packets.Count - 1;
            }

            if (referenceDelta == 0)
            {
                // These are the forward and backward distances between sequence numbers. Last 10
                // and new 12 give 2 against 254, so the packet is after the last and is appended.
                // Equal distances happen for the same number, and also when the numbers are
                // exactly 128 apart; both are dropped as retransmits. A larger forward distance
                // falls through to the search.
                var seqDelta = (byte) (packet.SequenceNo - udpChannel.Packets[udpChannel.Packets.Count - 1].SequenceNo);
                var rev1Seq = (byte) (udpChannel.Packets[udpChannel.Packets.Count - 1].SequenceNo - packet.SequenceNo);
                if (seqDelta < rev1Seq)
                {
                    udpChannel.Packets.Add(packet);
                    return udpChannel.Packets.Count - 1;
                }

                if (seqDelta == rev1Seq)
                {
                    if (DailyTraceSwitch.Instance.Level >= TraceLevel.Warning)
                    {
                        Program.Trace($@"E#({_v264EncoderConnection.StreamName}) UDP ** {Stopwatch.ElapsedMilliseconds} " +
                                      $@"{packet.SessionId}-{packet.ChannelId}-{packet.Timestamp}-{packet.SequenceNo} " +
                                      $@"WARNING RETRANSMIT DATA={packet.Data.Length}");
                    }

                    return -1;
                }
            }

            // node is in the middle of the list
            if (timestampDelta <= Math.Abs(referenceDelta))
            {
                for (var i = 0; i < udpChannel.Packets.Count; i++)
                {
                    var delta = (short) (packet.Timestamp - udpChannel.Packets[i].Timestamp);

                    // The forward search inserts before the first packet that is later in
                    // timestamp, or equal in timestamp and later in sequence.
                    if (delta < 0)
                    {
                        udpChannel.Packets.Insert(i, packet);
                        return i;
                    }

                    if (delta == 0)
                    {
                        var rev2Seq = (byte) (udpChannel.Packets[i].SequenceNo - packet.SequenceNo);
                        var seqDelta = (byte) (packet.SequenceNo - udpChannel.Packets[i].SequenceNo);
                        if (rev2Seq < seqDelta)
                        {
                            udpChannel.Packets.Insert(i, packet);
                            return i;
                        }

                        if (seqDelta == rev2Seq)
                        {
                            // drop repeated packet as we should have processed the duplicate packet
                            if (DailyTraceSwitch.Instance.Level >= TraceLevel.Info && Settings.Default.LogEncoderTraffic)
                            {
                                Program.Trace($@"E#({_v264EncoderConnection.StreamName}) UDP ** {Stopwatch.ElapsedMilliseconds} " +
                                              $@"{packet.SessionId}-{packet.ChannelId}-{packet.Timestamp}-{packet.SequenceNo} " +
                                              $@"WARNING RETRANSMITDATA={packet.Data.Length}");
                            }

                            return -1;
                        }
                    }
                }

                // should never get here
                if (DailyTraceSwitch.Instance.Level >= TraceLevel.Warning && Settings.Default.LogEncoderTraffic)
                {
                    Program.Trace($@"E#({_v264EncoderConnection.StreamName}) UDP ** {Stopwatch.ElapsedMilliseconds} {packet.SessionId}-{packet.ChannelId}-{packet.SequenceNo}-{packet.Timestamp} ERROR DATA={packet.Data.Length} FORWARD SEARCH FAILED TO ADD");
                }
            }
            else
            {
                // Starts one before the tail, because the tail was already compared above.
                for (var i = udpChannel.Packets.Count - 2; i >= 0; i--)
                {
                    var delta = (short) (packet.Timestamp - udpChannel.Packets[i].Timestamp);

                    if (delta > 0)
                    {
                        udpChannel.Packets.Insert(i + 1, packet);
                        return i + 1;
                    }

                    if (delta == 0)
                    {
                        var seqDelta = (byte) (packet.SequenceNo - udpChannel.Packets[i].SequenceNo);
                        var rev2Seq = (byte) (udpChannel.Packets[i].SequenceNo - packet.SequenceNo);
                        if (seqDelta < rev2Seq)
                        {
                            udpChannel.Packets.Insert(i + 1, packet);
                            return i + 1;
                        }

                        if (rev2Seq == seqDelta)
                        {
                            if (DailyTraceSwitch.Instance.Level >= TraceLevel.Info && Settings.Default.LogEncoderTraffic)
                            {
                                Program.Trace($@"E#({_v264EncoderConnection.StreamName}) UDP ** {Stopwatch.ElapsedMilliseconds} " +
                                              $@"{packet.SessionId}-{packet.ChannelId}-{packet.Timestamp}-{packet.SequenceNo} " +
                                              $@"WARNING RETRANSMIT DATA={packet.Data.Length}");
                            }

                            return -1;
                        }
                    }
                }

                // node must be at the start of the channel's packet list
                udpChannel.Packets.Insert(0, packet);
                return 0;
            }
            return -1;
        }

        /// <summary>
        /// Walks back from the packet while each earlier packet's sequence is exactly one less, and
        /// returns the first start mark found. Example: 5(start),6,7 from index 2 gives 0, while
        /// 5,7 gives -1. A gap or reaching the head without a start also gives -1.
        /// </summary>
        private int FindStartMarkIndex(int itemIndex, UdpChannel udpChannel)
        {
            if (itemIndex < 0)
            {
                return -1;
            }

            if (itemIndex >= udpChannel.Packets.Count)
            {
                return -1;
            }

            var passedPkt = udpChannel.Packets[itemIndex];
            if (passedPkt.StartMark)
            {
                return itemIndex;
            }

            for (var i = itemIndex - 1; i >= 0; i--)
            {
                var pkt = udpChannel.Packets[i];
                // if sequence numbers don't match, then we don't have a start mark for the current frame
                if ((byte) (passedPkt.SequenceNo - pkt.SequenceNo) != 1)
                {
                    return -1;
                }

                if (pkt.StartMark)
                {
                    return i;
                }

                passedPkt = pkt;
            }

            return -1;
        }

        /// <summary>
        /// Scans from a start mark and delivers each complete start-to-end run of consecutive
        /// sequence numbers as messages. It returns how many packets those runs used. The scan
        /// stops at a gap, at a packet outside any frame, or at a new start before the open frame
        /// ended. blockingPacketIndex is where it stopped, or the list count when it reached the
        /// end. Packets of an unfinished frame are not counted and stay queued.
        /// </summary>
        private int ProcessChannel(int startIndex, UdpChannel udpChannel, out List<Comms_CommsMsg> messages, out int blockingPacketIndex)
        {
            messages = null;

            blockingPacketIndex = -1;

            if (udpChannel == null)
            {
                return 0;
            }

            if (startIndex < 0 || startIndex >= udpChannel.Packets.Count)
            {
                return 0;
            }

            var nextProcess = -1;
            // The first packet is always a start mark, which overwrites this before any comparison
            // reads it.
            byte sequenceNo = 255;
            var totalPacketsProcessed = 0;

            var endIndex = startIndex;
            for (; endIndex < udpChannel.Packets.Count; endIndex++)
            {
                var packet = udpChannel.Packets[endIndex];

                if (packet.StartMark)
                {
                    // encountering multiple frames as a result of packet loss or
                    // fec overrun (not sure which), so if the frames are unrelated, then process the channel
                    if (nextProcess != -1)
                    {
                        blockingPacketIndex = endIndex;
                        break;
                    }

                    nextProcess = endIndex;
                    // if sequence numbers don't match, then we need to break from the processing loop
                    if (endIndex != startIndex && (byte) (packet.SequenceNo - sequenceNo) != 1)
                    {
                        blockingPacketIndex = endIndex;
                        break;
                    }

                    sequenceNo = packet.SequenceNo;
                }

                // checked for start and end marks before unblocking the start mark
                if (nextProcess == -1)
                {
                    blockingPacketIndex = endIndex;
                    break;
                }
                // if sequence numbers don't match, then we need to break from the processing loop
                if (!packet.StartMark)
                {
                    if ((byte) (packet.SequenceNo - sequenceNo) != 1)
                    {
                        blockingPacketIndex = endIndex;
                        break;
                    }

                    sequenceNo = packet.SequenceNo;
                }

                if (packet.EndMark)
                {
                    var startPacket = udpChannel.Packets[nextProcess];
                    if (messages == null)
                    {
                        messages = new List<Comms_CommsMsg>();
                    }

                    if (IsVideo(udpChannel.Id))
                    {
                        // count the number of bytes needed to make up our frame
                        var dataLen = 0;
                        // The frame is the payloads of its packets joined without headers: three
                        // 1400-byte packets give 3×(1400−HeaderSize) bytes.
                        for (var j = nextProcess; j < endIndex + 1; j++)
                        {
                            dataLen += udpChannel.Packets[j].Data.Length - UdpSessionPacket.HeaderSize;
                        }

                        // copy the data for our frame(s) into this array
                        var data = new byte[dataLen];
                        var k = 0;
                        for (var j = nextProcess; j < endIndex + 1; j++)
                        {
                            Buffer.BlockCopy(udpChannel.Packets[j].Data, UdpSessionPacket.HeaderSize, data, k, udpChannel.Packets[j].Data.Length - UdpSessionPacket.HeaderSize);
                            k += udpChannel.Packets[j].Data.Length - UdpSessionPacket.HeaderSize;
                        }

                        // An intra frame is sent as three messages: an empty message on
                        // IntraChannelId, then the frame, then, when an audio channel is assigned,
                        // an empty audio message. GetUdpChannel creates the audio channel entry if
                        // it does not exist yet.
                        if (IsIntra(startPacket.NalByte))
                        {
                            messages.Add(new Comms_PacketDataMsg(IntraChannelId, startPacket.ElapsedTime, new byte[0]));
                            messages.Add(new Comms_PacketDataMsg(udpChannel.Id, startPacket.ElapsedTime, data));
                            if (AudioChannelId != 255)
                            {
                                var elapsedTime = startPacket.ElapsedTime;
                                var lastProcessed = GetUdpChannel(AudioChannelId, true)?.LastProcessed;
                                // entry on each 10,20,30 BOUNDARY
                                if (lastProcessed != null)
                                {
                                    var frameIndeces = GetAudioFrameIndeces(GetUdpChannel(AudioChannelId, true)?.LastProcessed);
                                    if (frameIndeces.Count > 0)
                                    {
                                        // The empty audio message is placed just after the frames
                                        // of the last processed audio packet: ElapsedTime 5000
                                        // with 3 frames gives 5041. If no audio has been
                                        // processed, the video frame's time is used.
                                        elapsedTime = (uint) (lastProcessed.ElapsedTime + (20 * (frameIndeces.Count - 1) + 1));
                                    }
                                }
                                messages.Add(new Comms_PacketDataMsg(AudioChannelId, elapsedTime, new byte[0]));
                            }
                        }
                        else
                        {
                            messages.Add(new Comms_PacketDataMsg(udpChannel.Id, startPacket.ElapsedTime, data));
                        }
                    }
                    else
                    {
                        // process the audio packets
                        var dataLenRemaining = -1;
                        var dataCounter = 0;
                        byte[] data = null;
                        uint tsOffset = 0;
                        for (var j = nextProcess; j < endIndex + 1; j++)
                        {
                            for (var k = UdpSessionPacket.HeaderSize; k < udpChannel.Packets[j].Data.Length; k++)
                            {
                                // beginning of data block
                                if (dataLenRemaining == -1)
                                {
                                    dataLenRemaining = udpChannel.Packets[j].Data[k];
                                    // zero padding
                                    if (dataLenRemaining > 0)
                                    {
                                        data = new byte[dataLenRemaining];
                                        dataCounter = 0;
                                    }
                                }
                                else
                                {
                                    // end of data marker
                                    if (dataLenRemaining == 0)
                                    {
                                        dataLenRemaining = udpChannel.Packets[j].Data.Length - k;
                                        if (j < endIndex)
                                        {
                                            for (var l = j + 1; l < endIndex + 1; l++)
                                            {
                                                dataLenRemaining += udpChannel.Packets[l].Data.Length - UdpSessionPacket.HeaderSize;
                                            }
                                        }
                                        // iOS sends intra audio data with the end of data marker at the end of packet, so create a data array of zero length
                                        data = new byte[dataLenRemaining];
                                        dataCounter = udpChannel.Packets[j].Data.Length - k;
                                        Buffer.BlockCopy(udpChannel.Packets[j].Data, k, data, 0, dataCounter);

                                        if (j < endIndex)
                                        {
                                            for (var l = j + 1; l < endIndex + 1; l++)
                                            {
                                                Buffer.BlockCopy(udpChannel.Packets[l].Data, UdpSessionPacket.HeaderSize, data, dataCounter, udpChannel.Packets[l].Data.Length - UdpSessionPacket.HeaderSize);
                                                dataCounter += udpChannel.Packets[l].Data.Length - UdpSessionPacket.HeaderSize;
                                            }
                                        }

                                        messages.Add(new Comms_PacketDataMsg(udpChannel.Id, startPacket.ElapsedTime, data));
                                        // Setting j past endIndex and breaking also ends the outer
                                        // packet loop, since its j++ takes j beyond its bound.
                                        j = endIndex + 1;
                                        break;
                                    }
                                    else
                                    {
                                        if (dataCounter < data.Length)
                                        {
                                            var copyCount = Math.Min(data.Length - dataCounter, udpChannel.Packets[j].Data.Length - k);
                                            Buffer.BlockCopy(udpChannel.Packets[j].Data, k, data, dataCounter, copyCount);
                                            dataCounter += copyCount;
                                            if (dataCounter == data.Length)
                                            {
                                                // timestamp intervals of 20 ms
                                                messages.Add(new Comms_PacketDataMsg(udpChannel.Id, startPacket.ElapsedTime + tsOffset, data));
                                                dataLenRemaining = -1;
                                                tsOffset += 20;
                                            }

                                            // Moves k to the last copied byte; the loop's k++ then
                                            // lands on the next unread byte.
                                            k += copyCount - 1;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // The whole frame, from its start mark to this end mark, counts as consumed,
                    // so the caller can remove it.
                    totalPacketsProcessed += endIndex - nextProcess + 1;
                    nextProcess = -1;
                }
            }

            // With no blocker, endIndex equals the list count, which the caller treats as having
            // nothing blocked.
            if (blockingPacketIndex == -1)
            {
                blockingPacketIndex = endIndex;
            }
            return totalPacketsProcessed;
        }

        /// <summary>
        /// Trace text listing the neighbours of the inserted packet as (index)timestamp-sequence,
        /// followed by the list size. Example: "[(2)1000-5 (3)1020-6  -]4" means index 3 is the
        /// tail of four.
        /// </summary>
        private string PrintUdpChannelDebugInfo(UdpChannel udpChannel, int insertIndex)
        {
            if (udpChannel == null || insertIndex == -1 || insertIndex >= udpChannel.Packets.Count)
            {
                return "* ERROR *";
            }

            var sb = new System.Text.StringBuilder("[");
            if (insertIndex == 0)
            {
                if (udpChannel.LastProcessed != null)
                {
                    sb.Append(udpChannel.LastProcessed.Timestamp);
                    sb.Append("-");
                    sb.Append(udpChannel.LastProcessed.SequenceNo);
                }
                else
                {
                    sb.Append(" - ");
                }
            }
            else
            {
                sb.Append("(");
                sb.Append(insertIndex - 1);
                sb.Append(")");
                sb.Append(udpChannel.Packets[insertIndex - 1].Timestamp);
                sb.Append("-");
                sb.Append(udpChannel.Packets[insertIndex - 1].SequenceNo);
            }

            sb.Append(" ");

            sb.Append("(");
            sb.Append(insertIndex);
            sb.Append(")");
            sb.Append(udpChannel.Packets[insertIndex].Timestamp);
            sb.Append("-");
            sb.Append(udpChannel.Packets[insertIndex].SequenceNo);

            sb.Append(" ");

            if (insertIndex < udpChannel.Packets.Count - 1)
            {
                sb.Append("(");
                sb.Append(insertIndex + 1);
                sb.Append(")");
                sb.Append(udpChannel.Packets[insertIndex + 1].Timestamp);
                sb.Append("-");
                sb.Append(udpChannel.Packets[insertIndex + 1].SequenceNo);
            }
            else
            {
                sb.Append(" -");
            }

            sb.Append("]");
            sb.Append(udpChannel.Packets.Count);

            return sb.ToString();
        }

        /// <summary>
        /// One status for each channel that has a LastGood packet; channels without one are left
        /// out. Returns null when no channel exists.
        /// </summary>
        private Comms_UdpStatusReportMsg GetStatusReportMsg(ushort bw, ushort timestamp, Dictionary<byte, UdpChannel> udpChannels)
        {
            if (udpChannels == null || udpChannels.Count.Equals(0))
            {
                return null;
            }
            return new Comms_UdpStatusReportMsg(bw, timestamp, udpChannels.Select(x => x.Value.GetStatus()).Where(y => y != null).ToList());
        }

        private bool IsAudio(byte channelId)
        {
            return channelId == AudioChannelId;
        }

        private bool IsVideo(byte channelId)
        {
            return channelId == VideoChannelId;
        }

        /// <summary>
        /// With format 0, the low 5 bits are the H.264 NAL type, and 5 is an IDR slice. Otherwise
        /// bits 1–6 are the HEVC NAL type, where 19 and 20 are the IDR types.
        /// </summary>
        private bool IsIntra(byte b)
        {
            if (VideoStreamFormat != 0)
            {
                return ((b & 0x7e) >> 1 == 19) || ((b & 0x7e) >> 1 == 20);
            }

            return (b & 0x1f) == 0x05;
        }

        /// <summary>
        /// Reorder state for one channel. Packets holds everything not yet delivered, in order.
        /// ExpectedSeqNo is the next in-order sequence, starting at 0. LastProcessed is the last
        /// delivered packet, and LastGood is the last packet before the first unresolved gap, which
        /// status reports send to the encoder.
        /// </summary>
        private class UdpChannel
        {
            public UdpChannel(byte id)
            {
                Id = id;
            }

            public List<UdpSessionPacket> Packets { get; set; } = new List<UdpSessionPacket>();

            public byte Id { get; }

            public byte ExpectedSeqNo { get; set; }

            public UdpSessionPacket LastGood { get; set; }

            public UdpSessionPacket LastProcessed { get; set; }

            public UdpChannelStatus GetStatus()
            {
                if (LastGood == null)
                {
                    return null;
                }

                return new UdpChannelStatus(Id, LastGood.Timestamp, LastGood.SequenceNo);
            }
        }

        /// <summary>
        /// Two bandwidth estimators fed by each packet and read by Get. Estimator 1 adds up bytes
        /// and arrival gaps between consecutive packets inside a frame, plus retransmissions.
        /// Estimator 2 compares consecutive frame-start packets and treats any arrival delay beyond
        /// the timestamp spacing as time spent on the size difference. Rates are bytes×8 per
        /// millisecond, which is kbit/s.
        /// </summary>
        private class BandwidthCalculator
        {
            public string EncoderName { get; set; }
            private UdpSessionPacket LastPacket1 { get; set; }
            private long AccumulatedTime1 { get; set; }
            private int AccumulatedBytes1 { get; set; }
            private int AccumulatedPackets1 { get; set; }

            private UdpSessionPacket LastPacket2 { get; set; }
            private long AccumulatedTime2 { get; set; }
            private int AccumulatedBytes2 { get; set; }
            private int AccumulatedPackets2 { get; set; }

            private long TempAccumulatedTime2 { get; set; }
            private int TempAccumulatedBytes2 { get; set; }

            public long LastCalcTime { get; set; }
            public long BytesReceived { get; set; }

            public void Reset(long lastCalcTime)
            {
                LastCalcTime = lastCalcTime;
                BytesReceived = 0;
                AccumulatedTime1 = 0;
                AccumulatedBytes1 = 0;
                AccumulatedPackets1 = 0;
                AccumulatedTime2 = 0;
                AccumulatedBytes2 = 0;
                AccumulatedPackets2 = 0;
                TempAccumulatedTime2 = 0;
                TempAccumulatedBytes2 = 0;
            }

            public void Add(UdpSessionPacket packet, bool retransmission, bool sequential)
            {
                if (packet == null)
                {
                    return;
                }
                // retransmissions
                if (retransmission)
                {
                    // A retransmission is measured against the previous measured packet only while
                    // estimator 1 has one; otherwise it is ignored.
                    if (LastPacket1 != null)
                    {
                        AccumulatedTime1 += packet.ReceivedTime - LastPacket1.ReceivedTime;
                        AccumulatedBytes1 += packet.Data.Length + 42; // IP/UDP/MAC data
                        AccumulatedPackets1 ++;
                        LastPacket1 = packet;
                    }
                    return;
                }
                // not sequential
                if (!sequential)
                {
                    // A gap restarts estimator 1's run at this packet. An end-mark packet is the
                    // exception and leaves LastPacket1 as it was.
                    if (!packet.EndMark)
                    {
                        LastPacket1 = packet;
                    }
                    return;
                }

                if (packet.StartMark)
                {
                    LastPacket1 = packet;
                }
                else if (LastPacket1 != null)
                {
                    AccumulatedTime1 += packet.ReceivedTime - LastPacket1.ReceivedTime;
                    AccumulatedBytes1 += packet.Data.Length + 42; // IP/UDP/MAC data
                    AccumulatedPackets1++;
                    LastPacket1 = packet;
                }

                // Clearing the reference at the end of a frame means the pause between frames is
                // never counted.
                if (packet.EndMark)
                {
                    LastPacket1 = null;
                }

                if (packet.StartMark)
                {
                    if (LastPacket2 == null)
                    {
                        LastPacket2 = packet;
                    }
                    else
                    {
                        var packetDelta = packet.ReceivedTime - LastPacket2.ReceivedTime;
                        var timestampDelta = (short) (packet.Timestamp - LastPacket2.Timestamp);
                        // process timestamp difference and bytes received - try to estimate bandwidth at high bitrate
                        var delta = packet.Data.Length >= LastPacket2.Data.Length ? packetDelta - timestampDelta : timestampDelta - packetDelta;
                        // ignore -ve deltas
                        if (delta >= 0)
                        {
                            TempAccumulatedTime2 += delta;
                            TempAccumulatedBytes2 += Math.Abs(packet.Data.Length - LastPacket2.Data.Length);
                            AccumulatedPackets2 ++;
                            LastPacket2 = packet;
                        }
                        else
                        {
                            // A negative sample drops the reference, so the next start mark
                            // becomes the new reference without adding a sample.
                            LastPacket2 = null;
                        }
                    }
                }
            }

            /// <summary>
            /// netRate is the measured kb/s since the last calculation. Each estimator is used only
            /// if it is nonzero and at least netRate. Bytes and time are blended with estimator 1
            /// weighted 4 to 1. Example with only estimator 1, 5000 bytes over 10 ms:
            /// (20000/2)×8/(40/2) = 4000 kb/s. With neither estimator used, the time is 0 and the
            /// result is 0.
            /// </summary>
            public ushort Get(long now)
            {
                var modifier = 4;
                var bw = (long) 0;

                var netRate = (BytesReceived * 8) / Math.Max(1, now - LastCalcTime);

                var calc1 = (long) 0;
                if (AccumulatedBytes1 > 0)
                {
                    AccumulatedTime1 = Math.Max(1, AccumulatedTime1);
                    calc1 = (AccumulatedBytes1 * 8) / AccumulatedTime1;
                }

                var use1 = calc1 > 0 && calc1 >= netRate;

                if (DailyTraceSwitch.Instance.Level >= TraceLevel.Verbose && Settings.Default.LogEncoderTraffic)
                {
                    Program.Trace($@"E#({EncoderName}) UDP ** {now} BWCalc1 pkts={AccumulatedPackets1,2}, {AccumulatedBytes1,6}/{AccumulatedTime1,4} B/ms, {calc1,5} kb/s (actual={netRate}kb/s) {(use1 ? " " : "*")}");
                }

                // 10% estimate each way as more reliable (at high bps), but less often updated
                var calc2 = (long) 0;
                // Estimator 2 needs an average size difference of at least 100 bytes per sample;
                // smaller differences give no reading.
                if (TempAccumulatedBytes2 > 0 && TempAccumulatedBytes2 >= AccumulatedPackets2 * 100)
                {
                    TempAccumulatedTime2 = Math.Max(1, TempAccumulatedTime2);
                    calc2 = (TempAccumulatedBytes2 * 8) / TempAccumulatedTime2;
                }

                var use2 = calc2 > 0 && calc2 >= netRate;
                if (DailyTraceSwitch.Instance.Level >= TraceLevel.Verbose && Settings.Default.LogEncoderTraffic)
                {
                    Program.Trace($@"E#({EncoderName}) UDP ** {now} BWCalc2 pkts={AccumulatedPackets2,2}, {TempAccumulatedBytes2,6}/{TempAccumulatedTime2,4} B/ms, {calc2,5} kb/s (actual={netRate}kb/s) {(use2 ? " " : "*")}");
                }

                // Estimator 2's samples go into a running total that shrinks by a quarter after
                // each use, while estimator 1's totals are cleared after use.
                if (use2)
                {
                    AccumulatedBytes2 += TempAccumulatedBytes2;
                    AccumulatedTime2 += TempAccumulatedTime2;
                    if (DailyTraceSwitch.Instance.Level >= TraceLevel.Verbose && Settings.Default.LogEncoderTraffic)
                    {
                        Program.Trace($@"E#({EncoderName}) UDP ** {now} BWCalc2          {AccumulatedBytes2,6}/{AccumulatedTime2,4} B/ms, {(AccumulatedBytes2 * 8) / AccumulatedTime2,5} kb/s (actual={netRate}kb/s) {(use2 ? " " : "*")}");
                    }
                }

                // work out bw from the data we have
                var accumulatedBytes = ((use1 ? AccumulatedBytes1 : 0) * modifier + (use2 ? AccumulatedBytes2 : 0)) / 2;
                var accumulatedTime = ((use1 ? AccumulatedTime1 : 0) * modifier + (use2 ? AccumulatedTime2 : 0)) / 2;
                bw = accumulatedTime == 0 ? 0 : (accumulatedBytes * 8L) / accumulatedTime;
                var bw16 = ConvertBwToUInt16(bw);

                if (DailyTraceSwitch.Instance.Level >= TraceLevel.Verbose && Settings.Default.LogEncoderTraffic)
                {
                    Program.Trace($@"E#({EncoderName}) UDP ** {now} BWCalc           {accumulatedBytes,6}/{accumulatedTime,4} B/ms, {bw,5} kb/s bw={bw16,4:X}");
                }

                if (use1)
                {
                    AccumulatedTime1 = 0;
                    AccumulatedBytes1 = 0;
                    AccumulatedPackets1 = 0;
                }

                if (use2)
                {
                    AccumulatedTime2 = (AccumulatedTime2 * 3) / 4;
                    AccumulatedBytes2 = (AccumulatedBytes2 * 3) / 4;
                }

                AccumulatedPackets2 = 0;
                TempAccumulatedBytes2 = 0;
                TempAccumulatedTime2 = 0;

                // The window moves only when Get runs, which SendStatusReportMessage allows once
                // at least 750 ms have passed.
                LastCalcTime = now;
                BytesReceived = 0;

                return bw16;
            }

            /// <summary>
            /// Packs the rate as a 4-bit shift count over a 12-bit mantissa: each step divides by
            /// 16 while the value is 4095 or more. Example: 100000 becomes 6250, then 390 after 2
            /// steps, so the result is 390 + (2 &lt;&lt; 12) = 0x2186.
            /// </summary>
            private ushort ConvertBwToUInt16(long bw)
            {
                var divisions = (long) 0;
                while (bw >= 4095)
                {
                    bw >>= 4;
                    divisions++;
                }

                return (ushort) (bw + (divisions << 12));
            }
        }
    }
}
