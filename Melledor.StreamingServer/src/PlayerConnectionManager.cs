/*
 * Keeps the server's live client connections in one dictionary per ConnectionType, each keyed by
 * connection Id, and keeps a short history of triggered VB20 events for each stream. Add hooks a
 * connection's events, files it, raises ClientConnected, starts it and greets it. Later,
 * SocketDisconnected removes it on a thread-pool thread and raises ClientDisconnected. The stop
 * and send methods pick connections by user Guid, stream or connection type, and each read or
 * write of the two dictionaries after construction runs inside a Globals.MyLock call on
 * _objectLock. SendMessageFromStream stores triggered events, pruned by age and count, before
 * fanning a message out, and SendStoredLiveEventsToPlayer replays that history.
 * SendMessageToStream carries messages the other way, from a connection to a stream.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Melledor.StreamingServer.CommsMessages;
using Melledor.StreamingServer.CommsMessages.AlertServer;
using Melledor.StreamingServer.CommsMessages.Client;
using Melledor.StreamingServer.CommsMessages.VB20;

namespace Melledor.StreamingServer
{
    /// <summary>
    /// A single shared instance is reached through Instance; the constructor is private.
    /// </summary>
    internal class PlayerConnectionManager
    {
        /// <summary>
        /// Cap on stored triggered events per stream key. It is applied only when a new triggered
        /// event is stored in SendMessageFromStream.
        /// </summary>
        private const int MAXIMUM_STORED_LIVE_EVENTS = 60 * 60;
        /// <summary>
        /// Age limit, in minutes, for stored events. Pruning happens only when a new triggered
        /// event arrives, not when the history is read, so a replay can include older entries if no
        /// event has come in since.
        /// </summary>
        private const int MINUTES_OF_STORED_LIVE_EVENTS = 60;

        /// <summary>
        /// Created lazily on the first Instance read.
        /// </summary>
        private static PlayerConnectionManager _instance = null;
        private static object _instanceLock = new object();
        /// <summary>
        /// Connection buckets, one per ConnectionType value, each keyed by PlayerConnection.Id. A
        /// connection sits in the bucket of its current ConnectionType, so moving it on a type
        /// change is the handler's job.
        /// </summary>
        private Dictionary<ConnectionType, Dictionary<Guid, PlayerConnection>> _playerConnections = null;

        /// <summary>
        /// Triggered-event history keyed by the source stream's Guid string. Each list is appended
        /// in StoreTime order, and a key is removed once its list is empty.
        /// </summary>
        private Dictionary<string, List<StoredTriggeredEvent>> _lastTriggeredMessages = new Dictionary<string, List<StoredTriggeredEvent>>();

        /// <summary>
        /// Both events start with an empty delegate, so the raise calls in Add and
        /// ThreadSafeSocketDisconnected need no null check.
        /// </summary>
        public event PlayerConnectionEventHandler ClientConnected = delegate { };
        public event PlayerConnectionEventHandler ClientDisconnected = delegate { };

        private object _objectLock = new object();

        #region Instance Management

        public static PlayerConnectionManager Instance
        {
            get
            {
                // The null check and creation run in the delegate handed to
                // Globals.MyLockToReturnObject with _instanceLock, and the object it returns is
                // cast back to this type.
                return (PlayerConnectionManager)Globals.MyLockToReturnObject(_instanceLock, "_instanceLock", delegate ()
                {
                    if (_instance == null)
                    {
                        _instance = new PlayerConnectionManager();
                    }
                    return _instance;
                }, 32, "Instance", "C:\\sourcesafeGit\\Windows\\StreamingServer\\StreamingServerService\\PlayerConnectionManager.cs");
            }
        }

        #endregion Instance Management

        private PlayerConnectionManager()
        {
            _playerConnections = new Dictionary<ConnectionType, Dictionary<Guid, PlayerConnection>>();
            // Every enum value gets an empty bucket up front, so later code can index
            // _playerConnections[type] without a TryGetValue.
            foreach (ConnectionType connectionType in Enum.GetValues(typeof(ConnectionType)))
            {
                _playerConnections.Add(connectionType, new Dictionary<Guid, PlayerConnection>());
            }
        }

        public void Add(PlayerConnection playerConnection)
        {
            // The handlers are attached before the connection is filed and started, so a type
            // change or disconnect raised once Start runs reaches this manager.
            playerConnection.ConnectionTypeChanged += PlayerConnection_ConnectionTypeChanged;
            playerConnection.SocketDisconnected += PlayerConnection_SocketDisconnected;

            Globals.MyLock(_objectLock, "_objectLock", new Action(delegate ()
            {
                // The Id must be new within its bucket, because Dictionary.Add throws on a
                // repeated key.
                _playerConnections[playerConnection.ConnectionType].Add(playerConnection.Id, playerConnection);
            }), 61, "Add", "C:\\sourcesafeGit\\Windows\\StreamingServer\\StreamingServerService\\PlayerConnectionManager.cs");
            ClientConnected(playerConnection);

            playerConnection.Start();

            // The licence flag compares local DateTime.Now with the Expiry value, and both are
            // sent to the client together with the version.
            bool licenceExpired = DateTime.Now > Program.ServerLicence.Expiry;
            playerConnection.SendToClient(new Comms_ServerInformationMsg(Program.Version, licenceExpired, Program.ServerLicence.Expiry));
        }

        /// <summary>
        /// Replays the stored triggered events to one connection, oldest first. Only Player,
        /// Manager and WebAdvancedControl connections whose user has event access get them, and
        /// only for events whose EncoderId is in the user's Streams. These are the same event rules
        /// the private SendMessageFromStream applies to live events.
        /// </summary>
        public void SendStoredLiveEventsToPlayer(PlayerConnection playerConnection)
        {
            if (playerConnection == null)
            {
                return;
            }
            bool allowedToPlayer = false;
            switch (playerConnection.ConnectionType)
            {
                case ConnectionType.Player:
                case ConnectionType.Manager:
                case ConnectionType.WebAdvancedControl:
                    allowedToPlayer = true;
                    break;
            }

            // This check comes before the type test, so a user without event access returns here
            // whatever the connection type.
            if (!playerConnection.User.AllowEventAccess)
                return;


            if (allowedToPlayer)
            {
                List<StoredTriggeredEvent> temp = null;
                // The lists are only copied while the lock is held; sorting and sending happen
                // after the delegate returns, so sends to the client are made outside it.
                Globals.MyLock(_objectLock, "_objectLock", new Action(delegate ()
                {

                    temp = new List<StoredTriggeredEvent>();
                    foreach (String guid in _lastTriggeredMessages.Keys)
                    {
                        List<StoredTriggeredEvent> triggeredEventMessages = _lastTriggeredMessages[guid];
                        temp.AddRange(triggeredEventMessages);
                    }
                }), 94, "SendStoredLiveEventsToPlayer", "C:\\sourcesafeGit\\Windows\\StreamingServer\\StreamingServerService\\PlayerConnectionManager.cs");

                // Merges all streams into one StoreTime order. Each list is already ordered on its
                // own, so this only interleaves them. Example: stream A stored at 0 s and 2 s and
                // stream B at 1 s are sent as 0 s, 1 s, 2 s.
                temp.Sort(delegate (StoredTriggeredEvent x, StoredTriggeredEvent y)
                {
                    return x.StoreTime.CompareTo(y.StoreTime);
                });

                for (int i = 0; i < temp.Count; i++)
                {
                    StoredTriggeredEvent evt = temp[i];
                    if (playerConnection.User.Streams.Contains(evt.TriggeredEvent.EncoderId))
                    {
                        playerConnection.SendToClient(evt.TriggeredEvent);
                    }
                }
            }
        }

        /// <summary>
        /// Moves a connection to the bucket for its new type: e.OldValue names the bucket it was
        /// filed in, and e.Value names the new one.
        /// </summary>
        private void PlayerConnection_ConnectionTypeChanged(object sender, PlayerConnection.ConnectionTypeEventArgs e)
        {
            PlayerConnection playerConnection = sender as PlayerConnection;

            if (playerConnection != null)
            {
                Globals.MyLock(_objectLock, "_objectLock", new Action(delegate ()
                {
                    Dictionary<Guid, PlayerConnection> dictionary;

                    // The connection is added to the new bucket only if it was removed from the
                    // old one. A connection already taken out by ThreadSafeSocketDisconnected is
                    // therefore not filed again.
                    if (_playerConnections[e.OldValue].Remove(playerConnection.Id) && _playerConnections.TryGetValue(e.Value, out dictionary))
                    {
                        dictionary.Add(playerConnection.Id, playerConnection);
                    }
                }), 119, "PlayerConnection_ConnectionTypeChanged", "C:\\sourcesafeGit\\Windows\\StreamingServer\\StreamingServerService\\PlayerConnectionManager.cs");
            }
        }

        /// <summary>
        /// Stops every connection and empties every bucket.
        /// </summary>
        public void Clear()
        {
            Globals.MyLock(_objectLock, "_objectLock", new Action(delegate ()
            {
                Dictionary<ConnectionType, Dictionary<Guid, PlayerConnection>>.Enumerator enumerator = _playerConnections.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    foreach (PlayerConnection playerConnection in enumerator.Current.Value.Values)
                    {
                        // The handlers are removed before Stop, so any SocketDisconnected raised
                        // afterwards no longer reaches this manager, and ClientDisconnected is not
                        // raised for these connections. The buckets are emptied right here
                        // instead.
                        playerConnection.ConnectionTypeChanged -= PlayerConnection_ConnectionTypeChanged;
                        playerConnection.SocketDisconnected -= PlayerConnection_SocketDisconnected;

                        playerConnection.Stop();
                    }
                    // The inner dictionary is cleared only after its foreach ends, and the outer
                    // one is never modified, so both enumerators stay valid and each
                    // ConnectionType keeps its bucket.
                    enumerator.Current.Value.Clear();
                }
            }), 136, "Clear", "C:\\sourcesafeGit\\Windows\\StreamingServer\\StreamingServerService\\PlayerConnectionManager.cs");
        }

        /// <summary>
        /// Switches the matching connections, in every bucket, to streamName. A null or empty
        /// userGuid matches every connection that has a user.
        /// </summary>
        public void ChangeStream(string userGuid, string streamName)
        {
            Globals.MyLock(_objectLock, "_objectLock", new Action(delegate ()
            {
                foreach (ConnectionType connectionType in Enum.GetValues(typeof(ConnectionType)))
                {
                    InternalChangeStream(userGuid, streamName, _playerConnections[connectionType].Values);
                }
            }), 154, "ChangeStream", "C:\\sourcesafeGit\\Windows\\StreamingServer\\StreamingServerService\\PlayerConnectionManager.cs");
        }

        /// <summary>
        /// The caller must already be inside the _objectLock call, as ChangeStream is. Connections
        /// with no User are skipped even when userGuid is empty.
        /// </summary>
        private void InternalChangeStream(string userGuid, string streamName, ICollection<PlayerConnection> playerConnections)
        {
            foreach (PlayerConnection playerConnection in playerConnections)
            {
                if (playerConnection.User != null)
                {
                    if (string.IsNullOrEmpty(userGuid) || playerConnection.User.Guid == userGuid)
                    {
                        playerConnection.ChangeStream(streamName, true);
                    }
                }
            }
        }

        /// <summary>
        /// Stops every matching connection in each bucket. Bucket removal
        /// happens later, through the SocketDisconnected path.
        /// </summary>
        public void DisconnectUser(string userGuid)
        {
            Globals.MyLock(_objectLock, "_objectLock", new Action(delegate ()
            {
                Dictionary<ConnectionType, Dictionary<Guid, PlayerConnection>>.Enumerator enumerator = _playerConnections.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    foreach (PlayerConnection playerConnection in enumerator.Current.Value.Values)
                    {
                        if (playerConnection.User != null && playerConnection.User.Guid == userGuid)
                        {
                            // If Stop leads to SocketDisconnected, the removal is queued to the
                            // thread pool and goes through the same _objectLock, so it does not
                            // change this bucket inside the foreach.
                            playerConnection.Stop();
                        }
                    }
                }
            }), 178, "DisconnectUser", "C:\\sourcesafeGit\\Windows\\StreamingServer\\StreamingServerService\\PlayerConnectionManager.cs");
        }
        /// <summary>
        /// Returns at once. Stop runs on a thread-pool thread, and any exception it throws is
        /// swallowed there.
        /// </summary>
        public void Disconnect(PlayerConnection playerConnection)
        {
            ThreadPool.QueueUserWorkItem(delegate (object o)
            {
                ThreadSafeSocketDisconnect(playerConnection, EventArgs.Empty);
            });
        }

        /// <summary>
        /// Stops this user's connections of the streaming and pass-through types listed below when
        /// they may no longer use their stream. Player, Manager and WebAdvancedControl connections
        /// fall to the default case and are left alone.
        /// </summary>
        public void DisconnectUnAuthenticatedStreams(string userGuid)
        {
            Globals.MyLock(_objectLock, "_objectLock", new Action(delegate ()
            {
                Dictionary<ConnectionType, Dictionary<Guid, PlayerConnection>>.Enumerator enumerator = _playerConnections.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    ConnectionType key = enumerator.Current.Key;
                    switch (key)
                    {
                        case ConnectionType.None:
                        case ConnectionType.PTZPassthrough:
                        case ConnectionType.AndroidView:
                        case ConnectionType.RTSPProxy:
                        case ConnectionType.SocketPassthrough:
                        case ConnectionType.MonitorClient:
                        case ConnectionType.RTSP:
                        case ConnectionType.Onvifcontrol:
                        case ConnectionType.WebVideo:
                        case ConnectionType.WebQuery:
                            foreach (PlayerConnection playerConnection in enumerator.Current.Value.Values)
                            {
                                if (playerConnection.User != null && playerConnection.User.Guid == userGuid)
                                {
                                    // A connection that named a stream is stopped only if it has
                                    // one and the user no longer authenticates for it. A
                                    // connection that asked for the default channel is stopped
                                    // once the user has no DynamicStream.
                                    if (!playerConnection.RequestedDefaultChannel)
                                    {
                                        Stream stream = playerConnection.Stream;
                                        if (stream != null && !playerConnection.User.AuthenicateForStream(stream))
                                        {
                                            playerConnection.Stop();
                                        }
                                    }
                                    else if (string.IsNullOrEmpty(playerConnection.User.DynamicStream))
                                    {
                                        playerConnection.Stop();
                                    }
                                }
                            }
                            break;
                        default:
                            break;
                    }
                }
            }), 202, "DisconnectUnAuthenticatedStreams", "C:\\sourcesafeGit\\Windows\\StreamingServer\\StreamingServerService\\PlayerConnectionManager.cs");
        }

        /// <summary>
        /// Stops, in every bucket, this user's connections that requested the default channel.
        /// </summary>
        public void DisconnectDynamicStreams(string userGuid)
        {
            Globals.MyLock(_objectLock, "_objectLock", new Action(delegate ()
            {
                foreach (ConnectionType connectionType in Enum.GetValues(typeof(ConnectionType)))
                {
                    InternalDisconnectDynamicStreams(userGuid, _playerConnections[connectionType].Values);
                }
            }), 251, "DisconnectDynamicStreams", "C:\\sourcesafeGit\\Windows\\StreamingServer\\StreamingServerService\\PlayerConnectionManager.cs");
        }

        /// <summary>
        /// Reads the given collection without locking, so the caller must already be inside the
        /// _objectLock call, as DisconnectDynamicStreams is.
        /// </summary>
        public void InternalDisconnectDynamicStreams(string userGuid, ICollection<PlayerConnection> playerConnections)
        {
            foreach (PlayerConnection playerConnection in playerConnections)
            {
                if (playerConnection.User != null && playerConnection.User.Guid == userGuid && playerConnection.RequestedDefaultChannel)
                {
                    playerConnection.Stop();
                }
            }
        }

        /// <summary>
        /// Matches by stream name, not by object. Every connection whose StreamName equals
        /// stream.Name is stopped, in all buckets, control types included.
        /// </summary>
        public void DisconnectStreamUsers(Stream stream)
        {
            Globals.MyLock(_objectLock, "_objectLock", new Action(delegate ()
            {
                Dictionary<ConnectionType, Dictionary<Guid, PlayerConnection>>.Enumerator enumerator = _playerConnections.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    foreach (PlayerConnection playerConnection in enumerator.Current.Value.Values)
                    {
                        if (playerConnection.StreamName == stream.Name)
                        {
                            playerConnection.Stop();
                        }
                    }
                }
            }), 277, "DisconnectStreamUsers", "C:\\sourcesafeGit\\Windows\\StreamingServer\\StreamingServerService\\PlayerConnectionManager.cs");
        }

        /// <summary>
        /// The same as the six-argument overload with no extra permission filter.
        /// </summary>
        public void SendMessageFromStream(Stream stream, Comms_CommsMsg msg, bool streamingConnections, bool controlConnections, bool streamPassthroughConnections)
        {
            SendMessageFromStream(stream, msg, streamingConnections, controlConnections, streamPassthroughConnections, null);
        }

        /// <summary>
        /// Fans msg out by connection type. Streaming types and PTZPassthrough get it only when
        /// they watch this exact Stream object; control types get it whatever they watch. Each
        /// group is switched on by its flag, and del, when given, also filters by user. A null
        /// stream or msg sends nothing.
        /// </summary>
        public void SendMessageFromStream(Stream stream, Comms_CommsMsg msg, bool streamingConnections, bool controlConnections, bool streamPassthroughConnections, User.PermissionCheck del)
        {
            if (stream != null && msg != null)
            {
                Globals.MyLock(_objectLock, "_objectLock", new Action(delegate ()
                {
                    Dictionary<ConnectionType, Dictionary<Guid, PlayerConnection>>.Enumerator enumerator;

                    // History is written only on this path, so a triggered event sent with
                    // controlConnections false is never replayed later.
                    if (controlConnections)
                    {
                        Comms_TriggeredEventVB20MsgV1 MsgV1 = msg as Comms_TriggeredEventVB20MsgV1;

                        if (MsgV1 != null)
                        {
                            // One UTC timestamp serves both the age check below and the new
                            // entry's StoreTime.
                            DateTime now = DateTime.UtcNow;
                            foreach (String guid in _lastTriggeredMessages.Keys)
                            {
                                List<StoredTriggeredEvent> triggeredEventMessages = _lastTriggeredMessages[guid];
                                // Walking backwards means RemoveAt at index i only shifts entries
                                // that have already been checked. Example: removing index 2 leaves
                                // index 1 still next in line.
                                for (int i = triggeredEventMessages.Count - 1; i > -1; i--)
                                {
                                    StoredTriggeredEvent oldTriggeredEvent = triggeredEventMessages[i];
                                    // Example: with the 60-minute limit, an event stored 61
                                    // minutes before now is dropped. One stored exactly 60 minutes
                                    // before is kept, because the test is strictly greater.
                                    if (now - oldTriggeredEvent.StoreTime > new TimeSpan(0, MINUTES_OF_STORED_LIVE_EVENTS, 0))
                                    {
                                        triggeredEventMessages.RemoveAt(i);
                                    }
                                }
                            }

                            if (!(_lastTriggeredMessages.ContainsKey(stream.Guid)))
                            {
                                _lastTriggeredMessages.Add(stream.Guid, new List<StoredTriggeredEvent>());
                            }
                            _lastTriggeredMessages[stream.Guid].Add(new StoredTriggeredEvent(now, MsgV1));

                            // Keeps the newest 3600 entries and drops the oldest beyond that. For
                            // example, with 3601 entries, the entry at index 0 is removed.
                            foreach (String guid in _lastTriggeredMessages.Keys)
                            {
                                if (_lastTriggeredMessages[guid].Count > MAXIMUM_STORED_LIVE_EVENTS)
                                {
                                    _lastTriggeredMessages[guid].RemoveRange(0, _lastTriggeredMessages[guid].Count - MAXIMUM_STORED_LIVE_EVENTS);
                                }
                            }

                            // Keys are collected first, because removing from a Dictionary while
                            // enumerating its Keys throws InvalidOperationException. Only age
                            // pruning can empty a list here, since the current stream's list just
                            // gained an entry.
                            List<String> emptyEventsKeysToRemove = new List<string>();
                            foreach (String guid in _lastTriggeredMessages.Keys)
                            {
                                if (_lastTriggeredMessages[guid].Count == 0)
                                {
                                    emptyEventsKeysToRemove.Add(guid);
                                }
                            }

                            foreach (String guid in emptyEventsKeysToRemove)
                            {
                                _lastTriggeredMessages.Remove(guid);
                            }
                        }
                    }

                    // Each bucket is handled by its key. The same message can reach several
                    // buckets in one call.
                    enumerator = _playerConnections.GetEnumerator();
                    while (enumerator.MoveNext())
                    {
                        ConnectionType key = enumerator.Current.Key;
                        switch (key)
                        {
                            case ConnectionType.None:
                            case ConnectionType.AndroidView:
                            case ConnectionType.RTSPProxy:
                            case ConnectionType.MonitorClient:
                            case ConnectionType.RTSP:
                            case ConnectionType.Onvifcontrol:
                            case ConnectionType.WebVideo:
                                if (streamingConnections)
                                {
                                    // The Where filter keeps only connections whose Stream is this
                                    // same object, and ToArray turns the result into an
                                    // ICollection for the private overload.
                                    SendMessageFromStream(stream, msg, enumerator.Current.Value.Values.Where(x => x.Stream == stream).ToArray(), del);
                                }
                                break;
                            case ConnectionType.Player:
                            case ConnectionType.Manager:
                            case ConnectionType.WebAdvancedControl:
                            case ConnectionType.WebQuery:
                                if (controlConnections)
                                {
                                    // Control connections get it whichever stream they watch. The
                                    // private overload still checks stream permission and, for
                                    // triggered events, event access and the user's Streams.
                                    SendMessageFromStream(stream, msg, enumerator.Current.Value.Values, del);
                                }
                                break;
                            case ConnectionType.PTZPassthrough:
                                if (streamPassthroughConnections)
                                {
                                    SendMessageFromStream(stream, msg, enumerator.Current.Value.Values.Where(x => x.Stream == stream).ToArray(), del);
                                }
                                break;
                            // ConnectionType values not named in any case, such as
                            // SocketPassthrough, receive nothing.
                            default:
                                break;
                        }
                    }
                }), 302, "SendMessageFromStream", "C:\\sourcesafeGit\\Windows\\StreamingServer\\StreamingServerService\\PlayerConnectionManager.cs");
            }
        }

        /// <summary>
        /// Sends msg only to the connection with this Id, and only if its user authenticates for
        /// the stream. The return inside the try ends the delegate at the first bucket holding the
        /// Id, whether or not anything was sent. An exception is swallowed, and the search goes on
        /// to the next bucket.
        /// </summary>
        public void SendMessageFromStreamToSpecificPlayerConnection(Stream stream, Comms_CommsMsg msg, Guid playerConnectionId)
        {
            if (stream != null && msg != null)
            {
                Globals.MyLock(_objectLock, "_objectLock", new Action(delegate ()
                {
                    foreach (Dictionary<Guid, PlayerConnection> playersDictionary in _playerConnections.Values)
                    {
                        PlayerConnection playerConnection = null;
                        if (playersDictionary.TryGetValue(playerConnectionId, out playerConnection))
                        {
                            try
                            {
                                User user = playerConnection.User;
                                if (user != null && user.AuthenicateForStream(stream))
                                {
                                    playerConnection.SendToClient(msg);
                                }
                                return;
                            }
                            catch
                            {
                            }
                        }
                    }

                }), 394, "SendMessageFromStreamToSpecificPlayerConnection", "C:\\sourcesafeGit\\Windows\\StreamingServer\\StreamingServerService\\PlayerConnectionManager.cs");
            }
        }

        /// <summary>
        /// Filters each connection in order: a user must be present, del (if any) must approve it,
        /// and the user must authenticate for the stream. Triggered events also need event access
        /// and the EncoderId in the user's Streams. An exception for one connection is swallowed,
        /// so the remaining connections still get the message.
        /// </summary>
        private void SendMessageFromStream(Stream stream, Comms_CommsMsg msg, ICollection<PlayerConnection> playerConnections, User.PermissionCheck del)
        {
            if (stream != null && msg != null && playerConnections != null)
            {
                foreach (PlayerConnection playerConnection in playerConnections)
                {
                    try
                    {
                        User user = playerConnection.User;
                        if (user != null)
                        {
                            if (del == null || del(user))
                            {
                                if (user.AuthenicateForStream(stream))
                                {
                                    Comms_TriggeredEventVB20MsgV1 MsgV1 = msg as Comms_TriggeredEventVB20MsgV1;
                                    if (MsgV1 != null)
                                    {
                                        if (!playerConnection.User.AllowEventAccess)
                                            continue;

                                        if (playerConnection.User.Streams.Contains(MsgV1.EncoderId))
                                        {
                                            playerConnection.SendToClient(MsgV1);
                                        }
                                    }
                                    else
                                    {
                                        playerConnection.SendToClient(msg);
                                    }
                                }
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// message.Id holds the connection Id that SendMessageToStream put into the outgoing alert
        /// message, so the reply goes back to the connection that asked. An Id that is not a valid
        /// Guid makes new Guid throw, and the catch drops the message. The search stops at the
        /// first bucket holding that Id.
        /// </summary>
        public void SendAlertServerMessage(Comms_AlertServerMsg message)
        {
            Globals.MyLock(_objectLock, "_objectLock", new Action(delegate ()
            {
                try
                {
                    Guid playerConnectionId = new Guid(message.Id);
                    Dictionary<ConnectionType, Dictionary<Guid, PlayerConnection>>.Enumerator enumerator = _playerConnections.GetEnumerator();
                    while (enumerator.MoveNext())
                    {
                        PlayerConnection playerConnection = null;
                        if (enumerator.Current.Value.TryGetValue(playerConnectionId, out playerConnection))
                        {
                            playerConnection.SendToClient(message);
                            break;
                        }
                    }
                }
                catch
                {
                }
            }), 459, "SendAlertServerMessage", "C:\\sourcesafeGit\\Windows\\StreamingServer\\StreamingServerService\\PlayerConnectionManager.cs");
        }

        /// <summary>
        /// Runs the removal on a thread-pool thread, so the thread raising SocketDisconnected does
        /// not wait on _objectLock.
        /// </summary>
        private void PlayerConnection_SocketDisconnected(object sender, EventArgs e)
        {
            ThreadPool.QueueUserWorkItem(delegate (object o)
            {
                ThreadSafeSocketDisconnected(sender, e);
            });
        }

        /// <summary>
        /// Used by Disconnect. A sender that is null or not a PlayerConnection does nothing, and
        /// exceptions from Stop are swallowed.
        /// </summary>
        private void ThreadSafeSocketDisconnect(object sender, EventArgs e)
        {
            try
            {
                var pc = sender as PlayerConnection;
                pc?.Stop();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Removes the connection from the bucket of its current ConnectionType and unhooks both
        /// handlers. It then raises ClientDisconnected after the lock work is done.
        /// </summary>
        private void ThreadSafeSocketDisconnected(object sender, EventArgs e)
        {
            PlayerConnection playerConnection = sender as PlayerConnection;
            if (playerConnection != null)
            {
                Globals.MyLock(_objectLock, "_objectLock", new Action(delegate ()
                {
                    Dictionary<Guid, PlayerConnection> dictionary;
                    // After a type change, ConnectionTypeChanged has already moved the entry, so
                    // looking up the current type finds it. If the Id is missing, Remove just
                    // returns false.
                    if (_playerConnections.TryGetValue(playerConnection.ConnectionType, out dictionary))
                    {
                        dictionary.Remove(playerConnection.Id);
                    }

                    playerConnection.ConnectionTypeChanged -= PlayerConnection_ConnectionTypeChanged;
                    playerConnection.SocketDisconnected -= PlayerConnection_SocketDisconnected;
                }), 497, "ThreadSafeSocketDisconnected", "C:\\sourcesafeGit\\Windows\\StreamingServer\\StreamingServerService\\PlayerConnectionManager.cs");
                // Raised after the MyLock call has returned, so subscribers run outside the
                // _objectLock work.
                ClientDisconnected(playerConnection);
            }
        }

        /// <summary>
        /// A stream's status for the control connections (Player, Manager, WebAdvancedControl,
        /// WebQuery).
        /// </summary>
        public void SendMessageFromStream(Stream stream, Comms_CommsMsg msg)
        {
            // All three flags are fixed here: only control connections, and no pass-through.
            SendMessageFromStream(stream, msg, false, true, false);
        }

        /// <summary>
        /// As the two-argument overload; streamingConnections also sends it to the connections
        /// watching the stream.
        /// </summary>
        public void SendMessageFromStream(Stream stream, Comms_CommsMsg msg, bool streamingConnections)
        {
            SendMessageFromStream(stream, msg, streamingConnections, true, false);
        }

        /// <summary>
        /// A snapshot of every live connection.
        /// </summary>
        public List<PlayerConnection> GetPlayerConnections()
        {
            // The list is new and is filled inside the lock. Later changes to the buckets do not
            // affect it, but the PlayerConnection objects in it are the live ones.
            List<PlayerConnection> result = new List<PlayerConnection>();
            Globals.MyLock(_objectLock, "_objectLock", new Action(delegate ()
            {
                foreach (Dictionary<Guid, PlayerConnection> playersDictionary in _playerConnections.Values)
                {
                    result.AddRange(playersDictionary.Values);
                }
            }));
            return result;
        }

        /// <summary>
        /// Routes a player's VB20, pass-through, PTT, alert or stream pass-through message to the
        /// stream it names (by name, then by GUID), or else to the stream the player watches. The
        /// player's user must be allowed that stream.
        /// </summary>
        public void SendMessageToStream(PlayerConnection playerConnection, Comms_CommsMsg msg)
        {
            Comms_StreamPassthroughMsg streamPassthroughMsg = msg as Comms_StreamPassthroughMsg;
            string streamName = null;

            if (streamPassthroughMsg != null)
            {
                streamName = streamPassthroughMsg.StreamName;
                // The pass-through wrapper is unwrapped: its bytes are rebuilt into a message by
                // ServerMsg.ClientCreate. Missing bytes give null, which the guard below turns
                // into a silent drop.
                msg = streamPassthroughMsg.PassThroughBytes == null ? null : ServerMsg.ClientCreate(streamPassthroughMsg.PassThroughBytes);
            }
            else if (msg is ISupportStreamName)
            {
                streamName = ((ISupportStreamName)msg).StreamName;
            }
            else if (msg is Comms_AlertServerMsg)
            {
                // The id names the stream on the way in; it is replaced by this connection's id,
                // so that the Alert Server's answer comes back here (SendAlertServerMessage).
                Comms_AlertServerMsg alertServerMsg = (Comms_AlertServerMsg)msg;
                streamName = alertServerMsg.Id;
                msg = new Comms_AlertServerMsg(alertServerMsg.Direction, playerConnection.Id.ToString(), alertServerMsg.Data);
            }

            Stream stream = playerConnection.Stream;
            if (!string.IsNullOrEmpty(streamName))
            {
                // The string is tried first as a stream name, then as a stream Guid. If neither
                // matches, stream becomes null and the message is dropped, even when the player
                // has a stream of its own.
                stream = ConfigManager.Instance().GetStreamFromName(streamName) ?? ConfigManager.Instance().GetStreamFromGuid(streamName);
            }

            User user = playerConnection.User;
            // Every route needs a message, a stream, a user and permission for that stream. A
            // failure returns without telling the client.
            if (msg == null || stream == null || user == null || !user.AuthenicateForStream(stream))
            {
                return;
            }

            // PTT requests and PTT data go to their own Stream methods, along with the sending
            // connection. Every other message goes through Stream.SendMessage.
            if (msg is CommsMessages.PTT.Comms_PTTRequestMsg)
            {
                stream.PTTRequestReceived(playerConnection, ((CommsMessages.PTT.Comms_PTTRequestMsg)msg).Start);
            }
            else if (msg is CommsMessages.PTT.Comms_PTTDataMsg)
            {
                stream.PTTDataReceived(playerConnection, (CommsMessages.PTT.Comms_PTTDataMsg)msg);
            }
            else
            {
                stream.SendMessage(playerConnection, msg);
            }
        }
    }
}
