using System.Collections.Generic;
using Melledor.StreamingServer.CommsMessages;
using Melledor.StreamingServer.CommsMessages.PTT;

namespace Melledor.StreamingServer.V264
{
    /// <summary>
    /// Push-to-talk on one stream. One talker at a time holds the channel: a player, whose audio
    /// goes to the encoder, or the encoder itself, whose audio goes to the players. Everyone else
    /// is told the channel's status. Nothing is granted until the encoder has sent its PTT init.
    /// </summary>
    internal class PttSessionManager
    {
        private V264LiveStream _stream;
        private List<PlayerConnection> _playerConnections = new List<PlayerConnection>();
        private object _talker;
        private Comms_PTTInitMsg _initMsg;
        private object _lock = new object();

        public PttSessionManager(V264LiveStream stream)
        {
            _stream = stream;
        }

        /// <summary>
        /// The encoder supports push-to-talk with this codec; the players are told it.
        /// </summary>
        public void Init(byte codec)
        {
            Globals.MyLock(_lock, "_lock", () =>
            {
                _initMsg = new Comms_PTTInitMsg(codec);
                SendToPlayers(_initMsg, null);
            });
        }

        public void AddPlayerConnection(PlayerConnection playerConnection)
        {
            Globals.MyLock(_lock, "_lock", () =>
            {
                if (!_playerConnections.Contains(playerConnection))
                {
                    _playerConnections.Add(playerConnection);
                }
                if (_initMsg != null)
                {
                    playerConnection.TrySend(_initMsg);
                    if (_talker != null && _talker != playerConnection)
                    {
                        playerConnection.TrySend(new Comms_PTTStatusMsg(PTTStatus.Busy));
                    }
                }
            });
        }

        /// <summary>
        /// A player asks to talk: the first gets the channel and the encoder is asked to play its
        /// audio; while the channel is held the asker is told it is busy.
        /// </summary>
        public void RequestStart(PlayerConnection playerConnection)
        {
            Globals.MyLock(_lock, "_lock", () =>
            {
                if (_initMsg == null)
                {
                    playerConnection.TrySend(new Comms_PTTStatusMsg(PTTStatus.Unavailable));
                }
                else if (_talker != null && _talker != playerConnection)
                {
                    playerConnection.TrySend(new Comms_PTTStatusMsg(PTTStatus.Busy));
                }
                else
                {
                    _talker = playerConnection;
                    _stream.SafeSendToEncoder(new Comms_PTTRequestMsg(true));
                    playerConnection.TrySend(new Comms_PTTStatusMsg(PTTStatus.OK));
                    SendToPlayers(new Comms_PTTStatusMsg(PTTStatus.Busy), playerConnection);
                }
            });
        }

        /// <summary>
        /// The encoder asks to talk to the players.
        /// </summary>
        public void RequestStart(V264LiveStream stream)
        {
            Globals.MyLock(_lock, "_lock", () =>
            {
                if (_talker != null && _talker != stream)
                {
                    stream.SafeSendToEncoder(new Comms_PTTStatusMsg(PTTStatus.Busy));
                }
                else
                {
                    _talker = stream;
                    stream.SafeSendToEncoder(new Comms_PTTStatusMsg(PTTStatus.OK));
                    SendToPlayers(new Comms_PTTStatusMsg(PTTStatus.Busy), null);
                }
            });
        }

        public void RequestStop(PlayerConnection playerConnection)
        {
            Globals.MyLock(_lock, "_lock", () =>
            {
                if (_talker == playerConnection)
                {
                    _stream.SafeSendToEncoder(new Comms_PTTRequestMsg(false));
                    Release();
                }
            });
        }

        /// <summary>
        /// A player has left the stream: its talk ends as its stop would end it, and nothing more
        /// is sent to it.
        /// </summary>
        public void RemovePlayerConnection(PlayerConnection playerConnection)
        {
            Globals.MyLock(_lock, "_lock", () =>
            {
                _playerConnections.Remove(playerConnection);
                RequestStop(playerConnection);
            });
        }

        public void RequestStop(V264LiveStream stream)
        {
            Globals.MyLock(_lock, "_lock", () =>
            {
                if (_talker == stream)
                {
                    Release();
                }
            });
        }

        /// <summary>
        /// Audio from the player holding the channel goes to the encoder; anyone else's is dropped.
        /// </summary>
        public void SendPTTDataMsg(PlayerConnection playerConnection, Comms_PTTDataMsg msg)
        {
            if (_talker == playerConnection)
            {
                _stream.SafeSendToEncoder(msg);
            }
        }

        /// <summary>
        /// Audio from the encoder, while it holds the channel, goes to every player.
        /// </summary>
        public void SendPTTDataMsg(V264LiveStream stream, Comms_PTTDataMsg msg)
        {
            Globals.MyLock(_lock, "_lock", () =>
            {
                if (_talker == stream)
                {
                    SendToPlayers(msg, null);
                }
            });
        }

        /// <summary>
        /// The encoder has gone: the players are told push-to-talk is unavailable.
        /// </summary>
        public void Clear()
        {
            Globals.MyLock(_lock, "_lock", () =>
            {
                SendToPlayers(new Comms_PTTStatusMsg(PTTStatus.Unavailable), null);
                _playerConnections.Clear();
                _talker = null;
                _initMsg = null;
            });
        }

        private void Release()
        {
            _talker = null;
            SendToPlayers(new Comms_PTTStatusMsg(PTTStatus.Free), null);
        }

        /// <summary>
        /// Sends to every player but one; a player whose connection has closed is dropped, and
        /// gives up the channel if it held it.
        /// </summary>
        private void SendToPlayers(Comms_CommsMsg msg, PlayerConnection except)
        {
            foreach (PlayerConnection playerConnection in _playerConnections.ToArray())
            {
                if (playerConnection != except && !playerConnection.TrySend(msg))
                {
                    _playerConnections.Remove(playerConnection);
                    if (_talker == playerConnection)
                    {
                        _stream.SafeSendToEncoder(new Comms_PTTRequestMsg(false));
                        _talker = null;
                    }
                }
            }
        }
    }
}
