/*
 * Moves a player through three states kept in mClientQueuePositions: absent, attached with a null
 * queue position, and joined with a position in mDataQueue. AttachPlayerConnection adds the entry.
 * ServePlayerConnection is called repeatedly; it joins the queue on the first call where JoinQueue
 * succeeds, sends the start-up messages and then drains buffered frames. DetachPlayerConnection
 * removes the entry and the queue position, and stops sending when no player is left and nothing
 * is recording.
 */
using System.Collections.Generic;
using System.Linq;
using Melledor.StreamingServer.CommsMessages;
using Melledor.StreamingServer.CommsMessages.Client;
using Melledor.StreamingServer.CommsMessages.Encoder;
using Melledor.StreamingServer.Utility;

namespace Melledor.StreamingServer.V264
{
    /// <summary>
    /// The player side: a PlayerConnection attaches (an entry in mClientQueuePositions with no
    /// position yet), joins the queue once the stream is ready, and pulls the buffered frames.
    /// </summary>
    internal partial class V264LiveStream : Stream
    {
        /// <summary>
        /// Attaches a player. Returns whether the stream is ready for players; when it is not the
        /// player waits for the source.
        /// </summary>
        internal bool AttachPlayerConnection(PlayerConnection pc)
        {
            Globals.MyLock(_mClientQueuePositionsLock, "_mClientQueuePositionsLock", delegate
            {
                if (!mClientQueuePositions.ContainsKey(pc))
                {
                    // Null marks the player as attached but not yet in the queue; attaching twice
                    // keeps the existing entry.
                    mClientQueuePositions.Add(pc, null);
                }
            });
            return mReadyForPlayers;
        }

        internal void DetachPlayerConnection(PlayerConnection pc)
        {
            RollingDataBuffer.QueuePosition qp = null;
            Globals.MyLock(_mClientQueuePositionsLock, "_mClientQueuePositionsLock", delegate
            {
                if (mClientQueuePositions.TryGetValue(pc, out qp))
                {
                    mClientQueuePositions.Remove(pc);
                }
            });
            // The position leaves the data queue outside the map lock; a player that never joined
            // has no position to remove.
            if (qp != null)
            {
                mDataQueue.RemoveQueuePosition(qp);
            }
            // Read once into a local so the null check and the call use the same manager.
            PttSessionManager pttSessionManager = mPttSessionManager;
            if (pttSessionManager != null)
            {
                pttSessionManager.RemovePlayerConnection(pc);
            }

            // Checked under _lockObject, the lock that StartSendingCheck and JoinQueue run under
            // in ServePlayerConnection, so stopping does not interleave with a join.
            Globals.MyLock(_lockObject, "_lockObject", delegate
            {
                bool noPlayers = false;
                Globals.MyLock(_mClientQueuePositionsLock, "_mClientQueuePositionsLock", delegate
                {
                    noPlayers = mClientQueuePositions.Count == 0;
                });
                // While recording, the stream keeps receiving even with no players.
                if (noPlayers && !_isRecording)
                {
                    StopSendingCheck();
                }
            });
        }

        /// <summary>
        /// Run on the player's own thread: joins the queue when the stream becomes ready (sending
        /// the stream information, SI_INIT and the cached status first), then, while the player is
        /// streaming, sends every frame buffered since its last call.
        /// </summary>
        internal void ServePlayerConnection(PlayerConnection pc, bool streaming)
        {
            RollingDataBuffer.QueuePosition qp = null;
            bool attached = false;
            Globals.MyLock(_mClientQueuePositionsLock, "_mClientQueuePositionsLock", delegate
            {
                // A missing entry means the player was detached or never attached, so there is
                // nothing to serve.
                attached = mClientQueuePositions.TryGetValue(pc, out qp);
            });
            if (!attached)
            {
                return;
            }

            try
            {
                // A null position means the player has not joined the queue yet.
                if (qp == null)
                {
                    List<Comms_StreamInfoMsg> streamInfoMsgs = null;
                    List<CommsMessages.Encoder.Comms_SIInitMsg> siInits = null;
                    Globals.MyLock(_lockObject, "_lockObject", delegate
                    {
                        // The messages are copied under the lock and sent after it is released,
                        // with the SI inits ordered by SeqNo.
                        StartSendingCheck();
                        qp = JoinQueue(pc);
                        streamInfoMsgs = new List<Comms_StreamInfoMsg>(mStreamInfoMsgs);
                        siInits = mSiInits.OrderBy(x => x.SeqNo).ToList();
                    });
                    // JoinQueue gave no position, so the entry stays null and a later call tries
                    // again.
                    if (qp == null)
                    {
                        return;
                    }
                    // The player may have been detached between the two locks; in that case the
                    // new position is removed again so it does not stay in the data queue.
                    Globals.MyLock(_mClientQueuePositionsLock, "_mClientQueuePositionsLock", delegate
                    {
                        attached = mClientQueuePositions.ContainsKey(pc);
                        if (attached)
                        {
                            mClientQueuePositions[pc] = qp;
                        }
                    });
                    if (!attached)
                    {
                        mDataQueue.RemoveQueuePosition(qp);
                        return;
                    }

                    foreach (Comms_StreamInfoMsg streamInfoMsg in streamInfoMsgs)
                    {
                        // Cloned so the cached message keeps its bytes; only the first byte, the
                        // message type, is rewritten for the client.
                        byte[] bytes = (byte[])streamInfoMsg.RawData.Clone();
                        bytes[0] = (byte)ClientMsgType.STREAM_INFO_MSG;
                        pc.SendToClient(new Comms_CommsMsg(bytes));
                    }
                    if (siInits.Count > 0)
                    {
                        pc.SendToClient(new CommsMessages.Client.Comms_SIInitMsg(siInits.Select(x => x.Data).ToArray()));
                    }
                    // Start-up messages go before any frame, because frames are only sent in the
                    // streaming step below.
                    SendCachedMessages(pc);
                    SendCapsMessage(pc, _lastCapabilitiesResponseMsg);
                }

                if (streaming)
                {
                    DataFrame frame;
                    // Drains until Dequeue returns null; the next call resumes from the same
                    // position.
                    while ((frame = qp.Dequeue()) != null)
                    {
                        PacketDataFrame packet = frame as PacketDataFrame;
                        if (packet != null)
                        {
                            pc.SendToClient(new CommsMessages.Client.Comms_PacketDataMsg(packet.StreamId, packet.TimeStamp, packet.Data));
                        }
                        else
                        {
                            FrameIdDataFrame frameId = (FrameIdDataFrame)frame;
                            pc.SendToClient(new CommsMessages.Client.Comms_RawFrameIdMsg(frameId.StreamId, frameId.TimeStamp, frameId.FrameId));
                        }
                    }
                }
            }
            catch
            {
                // SendToClient has closed the connection, which detaches it.
            }
        }
    }
}
