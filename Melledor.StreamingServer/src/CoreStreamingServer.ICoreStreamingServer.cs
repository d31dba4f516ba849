/*
 * Implements the server's control interface as a thin façade. Most members forward to the
 * ConfigManager singleton, PlayerConnectionManager, Program's licences and local settings, or
 * Settings.Default. The constructor subscribes to those singletons' events and re-raises them as
 * this class's own events, sometimes after first hooking a stream or disconnecting player
 * sessions. Stream state and encryption changes reach listeners only through HookStream, so every
 * stream must pass through it once. StartPlayerListeners hooks the streams present at start, and
 * the StreamAdded and StreamReplaced handlers hook later ones. Replication reads and writes users,
 * V264 live streams and client licences through the same forwarding methods, so their events fire
 * as usual.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Security.Cryptography.X509Certificates;
using Melledor.StreamingServer.AlertServer;
using Melledor.StreamingServer.Communication;
using Melledor.StreamingServer.Events;
using Melledor.StreamingServer.icomply;
using Melledor.StreamingServer.Licences;
using Melledor.StreamingServer.Properties;
using Melledor.StreamingServer.V264;

namespace Melledor.StreamingServer
{
    /// <summary>
    /// ICoreStreamingServer: each member delegates to ConfigManager, PlayerConnectionManager,
    /// LocalUserSettings, Program and the settings; the events are raised from theirs.
    /// </summary>
    internal partial class CoreStreamingServer : ICoreStreamingServer
    {
        /// <summary>
        /// Every handler here is an anonymous delegate, so none can be unsubscribed by reference. A
        /// second instance would make each event fire once per instance.
        /// </summary>
        public CoreStreamingServer()
        {
            ConfigManager configManager = ConfigManager.Instance();
            // A new stream is hooked before StreamAdded is raised, so its state changes already
            // reach StreamStateChange while listeners react to the add. StreamCountChanged follows
            // both an add and a remove.
            configManager.StreamAdded += delegate (Stream s) { HookStream(s); ConfigManager_StreamAddedEvent(s); StreamCountChanged(this, EventArgs.Empty); };
            configManager.StreamRemoved += delegate (Stream s) { ConfigManager_StreamRemovedEvent(s); StreamCountChanged(this, EventArgs.Empty); };
            // The replacement is hooked only when it is a different object. If the same object
            // comes back it keeps its earlier hook and is not hooked a second time.
            configManager.StreamReplaced += delegate (Stream a, Stream b) { if (a != b) HookStream(b); ConfigManager_StreamReplacedEvent(a, b); };
            configManager.UserAdded += delegate (User u) { ConfigManager_UserAddedEvent(u); };
            configManager.UserRemoved += delegate (User u) { ConfigManager_UserRemovedEvent(u); };
            configManager.UserUpdated += delegate (User u) { ConfigManager_UserUpdatedEvent(u); };
            // The user's affected player sessions are disconnected through PlayerConnectionManager
            // before listeners hear of the change. The removed dynamic stream below works the same
            // way.
            configManager.UserStreamsChanged += delegate (User u) { PlayerConnectionManager.Instance.DisconnectUnAuthenticatedStreams(u.Guid); ConfigManager_UserStreamsChangedEvent(u); };
            configManager.UserDynamicStreamChanged += delegate (User u) { ConfigManager_UserDynamicStreamChangedEvent(u); };
            configManager.UserDynamicStreamAdded += delegate (User u) { ConfigManager_UserDynamicStreamAddedEvent(u); };
            configManager.UserDynamicStreamRemoved += delegate (User u) { PlayerConnectionManager.Instance.DisconnectDynamicStreams(u.Guid); ConfigManager_UserDynamicStreamRemovedEvent(u); };

            PlayerConnectionManager.Instance.ClientConnected += PlayerConnectionManager_ClientConnected;
            PlayerConnectionManager.Instance.ClientDisconnected += PlayerConnectionManager_ClientDisconnected;
            // A capability change is reported through the same StreamStateChange event as a state
            // change, so listeners cannot tell the two apart.
            ConnectionManager.Instance.StreamCapabilitiesChangedEvent += delegate (Stream s) { StreamStateChange(s); };

            IComplyConnection.Instance.Connected += delegate { IComply_ConnectedEvent(this, EventArgs.Empty); };
            IComplyConnection.Instance.Disconnected += delegate { IComply_DisconnectedEvent(this, EventArgs.Empty); };
            AlertServerConnection.Instance.Connected += delegate { AlertServer_ConnectedEvent(this, EventArgs.Empty); };
            AlertServerConnection.Instance.Disconnected += delegate { AlertServer_DisconnectedEvent(this, EventArgs.Empty); };
        }

        /// <summary>
        /// The client's StatusChanged is subscribed before the connection is announced. A status
        /// change raised while listeners handle the connection is therefore already forwarded.
        /// </summary>
        private void PlayerConnectionManager_ClientConnected(PlayerConnection client)
        {
            client.StatusChanged += PlayerConnection_StatusChanged;
            PlayerConnectionManager_PlayerConnectedEvent(client);
        }

        /// <summary>
        /// Unsubscribing stops a disconnected client from raising further PlayerStatusChange events
        /// through this server and drops this server's reference from its event list.
        /// </summary>
        private void PlayerConnectionManager_ClientDisconnected(PlayerConnection client)
        {
            client.StatusChanged -= PlayerConnection_StatusChanged;
            PlayerConnectionManager_PlayerDisconnectedEvent(client);
        }

        private void PlayerConnection_StatusChanged(PlayerConnection client)
        {
            PlayerConnectionManager_PlayerStatusChangeEvent(client);
        }

        #region Events

        /// <summary>
        /// Every event starts with an empty handler, so raising it needs no null check even when
        /// nothing has subscribed.
        /// </summary>
        public event StreamEventHandler StreamStateChange = delegate { };
        public event EventHandler StreamCountChanged = delegate { };
        public event EventHandler AlertServer_ConnectedEvent = delegate { };
        public event EventHandler AlertServer_DisconnectedEvent = delegate { };
        public event EventHandler IComply_ConnectedEvent = delegate { };
        public event EventHandler IComply_DisconnectedEvent = delegate { };
        public event StreamEventHandler ConfigManager_StreamAddedEvent = delegate { };
        public event StreamEventHandler ConfigManager_StreamRemovedEvent = delegate { };
        public event StreamReplacedEventHandler ConfigManager_StreamReplacedEvent = delegate { };
        public event UserEventHandler ConfigManager_UserAddedEvent = delegate { };
        public event UserEventHandler ConfigManager_UserRemovedEvent = delegate { };
        public event UserEventHandler ConfigManager_UserStreamsChangedEvent = delegate { };
        public event UserEventHandler ConfigManager_UserDynamicStreamChangedEvent = delegate { };
        public event UserEventHandler ConfigManager_UserDynamicStreamAddedEvent = delegate { };
        public event UserEventHandler ConfigManager_UserDynamicStreamRemovedEvent = delegate { };
        public event UserEventHandler ConfigManager_UserUpdatedEvent = delegate { };
        public event PlayerConnectionEventHandler PlayerConnectionManager_PlayerConnectedEvent = delegate { };
        public event PlayerConnectionEventHandler PlayerConnectionManager_PlayerDisconnectedEvent = delegate { };
        public event PlayerConnectionEventHandler PlayerConnectionManager_PlayerStatusChangeEvent = delegate { };
        public event StreamEventHandler Stream_EncryptionStatusChanged = delegate { };
        public event EventHandler CoreStreamingServer_Start = delegate { };

        #endregion

        /// <summary>
        /// Runs Start first and raises CoreStreamingServer_Start only after it returns. If Start
        /// throws, the event is not raised.
        /// </summary>
        public void StartMainCore()
        {
            Start();
            CoreStreamingServer_Start(this, EventArgs.Empty);
        }

        /// <summary>
        /// Starts the core only when StreamingServerService.Server is null; otherwise it does
        /// nothing.
        /// </summary>
        public void EnsureCoreIsRunning()
        {
            if (StreamingServerService.Server == null)
            {
                StartMainCore();
            }
        }

        /// <summary>
        /// Writes the whole ConfigManager configuration, not just the most recent change.
        /// </summary>
        public void Save()
        {
            ConfigManager.Instance().Save();
        }

        public string GetServerName()
        {
            return Dns.GetHostName();
        }

        /// <summary>
        /// Returns the unicast addresses of every interface as text, not interface names. Loopback
        /// and IPv6 addresses are included where present.
        /// </summary>
        public string[] GetNetworkInterfaces()
        {
            return NetworkInterface.GetAllNetworkInterfaces()
                .SelectMany(n => n.GetIPProperties().UnicastAddresses)
                .Select(a => a.Address.ToString()).ToArray();
        }

        #region Streams

        public Stream[] GetStreams()
        {
            return ConfigManager.Instance().GetStreams();
        }

        public void RemoveStream(string guid)
        {
            ConfigManager.Instance().RemoveStream(guid);
        }

        /// <summary>
        /// Forwards every argument unchanged to ConfigManager. The new stream is hooked by the
        /// StreamAdded handler, not here.
        /// </summary>
        public V264LiveStream CreateV264LiveStream(string id, string name, bool secureConnectionOnly, string notificationEmails,
            bool notifyEncoderConnections, bool notifyEncoderAlarms, bool enableOutputs, int gps2TcpPort, string vproxyAddress, int vproxyPort,
            int incomingBufferLen, SIBehaviour siBehaviour, EncoderLicenceType licenceType, bool isPoolLicence, bool isRecording,
            EncoderEvents encoderEvents, string mobileApplictionConfigXml, bool luiLicenced)
        {
            return ConfigManager.Instance().CreateV264LiveStream(id, name, secureConnectionOnly, notificationEmails,
                notifyEncoderConnections, notifyEncoderAlarms, enableOutputs, gps2TcpPort, vproxyAddress, vproxyPort, incomingBufferLen,
                siBehaviour, licenceType, isPoolLicence, isRecording, encoderEvents, mobileApplictionConfigXml, luiLicenced);
        }

        public V264LiveStream UpdateV264LiveStream(string currentId, string newId, string name, bool secureConnectionOnly,
            string notificationEmails, bool notifyEncoderConnections, bool notifyEncoderAlarms, bool enableOutputs, int gps2TcpPort,
            string vproxyAddress, int vproxyport, int incomingBufferLen, SIBehaviour siBehaviour, EncoderLicenceType licenceType,
            bool isPoolLicence, bool isRecording, EncoderEvents encoderEvents, string mobileApplictionConfigXml, bool luiLicenced, bool luiLicencedRevoked)
        {
            return ConfigManager.Instance().UpdateV264LiveStream(currentId, newId, name, secureConnectionOnly, notificationEmails,
                notifyEncoderConnections, notifyEncoderAlarms, enableOutputs, gps2TcpPort, vproxyAddress, vproxyport, incomingBufferLen,
                siBehaviour, licenceType, isPoolLicence, isRecording, encoderEvents, mobileApplictionConfigXml, luiLicenced, luiLicencedRevoked);
        }

        /// <summary>
        /// Attaches this server's forwarding handlers to one stream. Calling it twice on the same
        /// stream would forward each change twice.
        /// </summary>
        private void HookStream(Stream stream)
        {
            stream.StreamStateChange += delegate (Stream s, StreamState newState, StreamState oldState)
            {
                StreamStateChange(s);
                // iComply hears only of moves into or out of Connected, and only for streams with
                // EnableOutputs set. Entering Connected sends true and leaving it sends false; a
                // change between two other states sends nothing.
                if (s.EnableOutputs && (newState == StreamState.Connected || oldState == StreamState.Connected))
                {
                    IComplyConnection.Instance.SendEncoderStatus(s.Name, newState == StreamState.Connected);
                }
            };
            // Only V264 live streams report encryption changes. The sender is cast with as, so a
            // sender that is not a Stream reaches listeners as null.
            V264LiveStream liveStream = stream as V264LiveStream;
            if (liveStream != null)
            {
                liveStream.EncryptionStatusChanged += delegate (object s) { Stream_EncryptionStatusChanged(s as Stream); };
            }
        }

        /// <summary>
        /// Opens the player ports; the streams loaded at start report their encryption status.
        /// </summary>
        private void StartPlayerListeners()
        {
            // Streams already loaded by ConfigManager are hooked here, before ConnectionManager
            // starts accepting connections.
            foreach (Stream stream in GetStreams())
            {
                HookStream(stream);
            }
            ConnectionManager.Instance.Start();
        }

        /// <summary>
        /// An unknown GUID is ignored and nothing is saved. Otherwise the flag is set and the whole
        /// configuration is saved at once.
        /// </summary>
        public void UpdateStreamRecordingStatus(string streamGuid, bool recording)
        {
            Stream stream = ConfigManager.Instance().GetStreamFromGuid(streamGuid);
            if (stream != null)
            {
                stream.Recording = recording;
                Save();
            }
        }

        public string[] GetUnknownEncoders()
        {
            return ConfigManager.Instance().GetUnknownEncoders();
        }

        public void ClearUnknownEncoders()
        {
            ConfigManager.Instance().ClearUnknownEncoders();
        }

        public bool ClearRevokedEncoder(string key)
        {
            return ConfigManager.Instance().ClearRevokedEncoder(key);
        }

        #endregion

        #region Users

        public User[] GetUsers()
        {
            return ConfigManager.Instance().GetUsers();
        }

        /// <summary>
        /// The save flag is passed through to ConfigManager unchanged.
        /// </summary>
        public User UpdateUserStreams(string guid, List<string> streams, bool save)
        {
            return ConfigManager.Instance().UpdateUserStreams(guid, streams, save);
        }

        public User UpdateUserStreams(string guid, List<string> streams)
        {
            return ConfigManager.Instance().UpdateUserStreams(guid, streams);
        }

        public User CreateUser(string name, string password, List<string> streams, string dynamicStream, bool allowPTZ, bool allowProfile,
            bool allowInput, bool allowFileAccess, bool allowEventAccess, bool allowFileDelete, bool allowEventDelete, bool allowAlarmOutput,
            bool allowAudioOutput, bool allowUserConfiguration, bool allowAdmin, bool allowRecordControl, bool allowLocalRecord,
            bool allowLocalSnapshot, bool allowEncryptionServices, bool allowRemoteServices, string mobileApplictionConfigXml, bool isSuperUser,
            bool allowVB1xViewer, bool allowWebViewer, bool allowWebAdvancedViewer)
        {
            return ConfigManager.Instance().CreateUser(name, password, streams, dynamicStream, allowPTZ, allowProfile, allowInput, allowFileAccess,
                allowEventAccess, allowFileDelete, allowEventDelete, allowAlarmOutput, allowAudioOutput, allowUserConfiguration, allowAdmin,
                allowRecordControl, allowLocalRecord, allowLocalSnapshot, allowEncryptionServices, allowRemoteServices, mobileApplictionConfigXml,
                isSuperUser, allowVB1xViewer, allowWebViewer, allowWebAdvancedViewer);
        }

        public User UpdateUser(string guid, string name, string newPassword, bool allowPTZ, bool allowProfile, bool allowInput,
            bool allowFileAccess, bool allowEventAccess, bool allowFileDelete, bool allowEventDelete, bool allowAlarmOutput, bool allowAudioOutput,
            bool allowUserConfiguration, bool allowAdmin, bool allowRecordControl, bool allowLocalRecord, bool allowLocalSnapshot,
            bool allowEncryptionServices, bool allowRemoteServices, string mobileApplictionConfigXml, bool isSuperUser, bool allowVB1xViewer,
            bool allowWebViewer, bool allowWebAdvancedViewer)
        {
            return ConfigManager.Instance().UpdateUser(guid, name, newPassword, allowPTZ, allowProfile, allowInput, allowFileAccess,
                allowEventAccess, allowFileDelete, allowEventDelete, allowAlarmOutput, allowAudioOutput, allowUserConfiguration, allowAdmin,
                allowRecordControl, allowLocalRecord, allowLocalSnapshot, allowEncryptionServices, allowRemoteServices, mobileApplictionConfigXml,
                isSuperUser, allowVB1xViewer, allowWebViewer, allowWebAdvancedViewer);
        }

        public User RemoveUser(string guid)
        {
            return ConfigManager.Instance().RemoveUser(guid);
        }

        public void RemoveUserDynamicStream(string userGuid)
        {
            ConfigManager.Instance().RemoveDynamicStreamFromUserId(userGuid);
        }

        public void SetUserDynamicStreamByGuid(string userGuid, string streamGuid)
        {
            ConfigManager.Instance().SetUserIdDynamicStreamGuid(userGuid, streamGuid);
        }

        #endregion

        #region Players

        /// <summary>
        /// The list comes from PlayerConnectionManager as it stands at the time of the call.
        /// </summary>
        public List<PlayerConnection> GetPlayerConnections()
        {
            return PlayerConnectionManager.Instance.GetPlayerConnections();
        }

        public void DisconnectPlayerConnection(PlayerConnection playerConnection)
        {
            PlayerConnectionManager.Instance.Disconnect(playerConnection);
        }

        #endregion

        #region Replication

        /// <summary>
        /// The three lists are new, but they hold the live objects. Only streams that are
        /// V264LiveStream are included, and the result is always true.
        /// </summary>
        public bool GetReplicationData(out List<User> users, out List<V264LiveStream> liveStreams, out List<ClientLicence> clientLicences)
        {
            users = GetUsers().ToList();
            liveStreams = GetStreams().OfType<V264LiveStream>().ToList();
            clientLicences = Program.ClientLicences.ToList();
            return true;
        }

        /// <summary>
        /// Streams are matched by GUID and users by name: existing ones are updated, the others
        /// created. The client licences are replaced.
        /// </summary>
        public bool SetReplicationData(List<User> users, List<V264LiveStream> liveStreams, List<ClientLicence> clientLicences)
        {
            // Each incoming stream is matched by GUID. On update the GUID is passed as both the
            // current and the new id, so the id is not changed; on create it is the id argument.
            // LUI_LicencedRevoked is carried over only on update.
            foreach (V264LiveStream s in liveStreams)
            {
                if (ConfigManager.Instance().GetStreamFromGuid(s.Guid) != null)
                {
                    UpdateV264LiveStream(s.Guid, s.Guid, s.Name, s.SecureConnectionOnly, s.NotificationEmails, s.NotifyEncoderConnections,
                        s.NotifyEncoderAlarms, s.EnableOutputs, s.GPS2TCPPort, s.VproxyAddress, s.VproxyPort, s.IncomingBufferLen, s.SIBehaviour,
                        s.EncoderLicenceType, s.IsPoolLicence, s.Recording, s.EncoderEvents, s.MobileApplictionConfigXml, s.LUI_Licenced, s.LUI_LicencedRevoked);
                }
                else
                {
                    CreateV264LiveStream(s.Guid, s.Name, s.SecureConnectionOnly, s.NotificationEmails, s.NotifyEncoderConnections,
                        s.NotifyEncoderAlarms, s.EnableOutputs, s.GPS2TCPPort, s.VproxyAddress, s.VproxyPort, s.IncomingBufferLen, s.SIBehaviour,
                        s.EncoderLicenceType, s.IsPoolLicence, s.Recording, s.EncoderEvents, s.MobileApplictionConfigXml, s.LUI_Licenced);
                }
            }
            foreach (User u in users)
            {
                // The user list is read again on each pass. A user created earlier in this loop is
                // therefore found when a later entry has the same name, and is updated rather than
                // created twice.
                User existing = GetUsers().FirstOrDefault(x => x.Name == u.Name);
                if (existing == null)
                {
                    // A new user gets its stream list and dynamic stream in the same call.
                    CreateUser(u.Name, u.Password, u.Streams, u.DynamicStream, u.AllowPTZ, u.AllowProfile, u.AllowInput, u.AllowFileAccess,
                        u.AllowEventAccess, u.AllowFileDelete, u.AllowEventDelete, u.AllowAlarmOutput, u.AllowAudioOutput, u.AllowUserConfiguration,
                        u.AllowAdmin, u.AllowRecordControl, u.AllowLocalRecord, u.AllowLocalSnapshot, u.AllowEncryptionServices, u.AllowRemoteServices,
                        u.MobileApplictionConfigXml, u.IsSuperUser, u.AllowVB1XViewer, u.AllowWebViewer, u.AllowWebAdvancedViewer);
                }
                else
                {
                    // An existing user keeps its own GUID. The incoming Password is passed as the
                    // new password, and the dynamic stream is left as it was.
                    UpdateUser(existing.Guid, u.Name, u.Password, u.AllowPTZ, u.AllowProfile, u.AllowInput, u.AllowFileAccess,
                        u.AllowEventAccess, u.AllowFileDelete, u.AllowEventDelete, u.AllowAlarmOutput, u.AllowAudioOutput, u.AllowUserConfiguration,
                        u.AllowAdmin, u.AllowRecordControl, u.AllowLocalRecord, u.AllowLocalSnapshot, u.AllowEncryptionServices, u.AllowRemoteServices,
                        u.MobileApplictionConfigXml, u.IsSuperUser, u.AllowVB1XViewer, u.AllowWebViewer, u.AllowWebAdvancedViewer);
                    // UpdateUser takes no stream list, so the user's streams are set in this
                    // second call.
                    UpdateUserStreams(existing.Guid, u.Streams);
                }
            }
            // The licences are replaced, not merged: any absent from the incoming list are
            // dropped, and an empty list leaves none. The result is saved once, after all adds.
            Program.ClientLicences.Clear();
            foreach (ClientLicence licence in clientLicences)
            {
                Program.ClientLicences.Add(licence);
            }
            SaveClientLicences();
            return true;
        }

        #endregion

        #region Licences

        /// <summary>
        /// Matches by Value rather than by reference, so a copy received from elsewhere can remove
        /// the stored licence. The licences are saved only when something was removed, and false is
        /// returned when no match exists.
        /// </summary>
        public bool RemoveClientLicence(ClientLicence client)
        {
            ClientLicence existing = Program.ClientLicences.FirstOrDefault(x => x.Value == client.Value);
            bool removed = existing != null && Program.ClientLicences.Remove(existing);
            if (removed)
            {
                SaveClientLicences();
            }
            return removed;
        }

        public void SaveClientLicences()
        {
            Program.ClientLicences.Save();
        }

        public ServerLicence ServerLicence { get { return Program.ServerLicence; } }
        public ClientLicences ClientLicences { get { return Program.ClientLicences; } }
        public X509Certificate2 Certificate { get { return Program.Certificate; } }
        public bool LicenseIsValid { get { return Program.ServerLicence.Status == LicenceStatus.Valid; } }
        public bool LicenceExpired { get; set; }
        public bool VProxyLicenceExpired { get; set; }
        /// <summary>
        /// Sums the six encoder limits; pool concurrency is not part of the total. For example,
        /// limits of 2, 1, 0, 3, 0 and 4 give 10.
        /// </summary>
        public int MaxEncoders
        {
            get
            {
                ServerLicence l = Program.ServerLicence;
                return l.MaxUnrestrictedEncoders + l.MaxVB3XEncoders + l.MaxVB2XEncoders + l.MaxVB1XEncoders + l.MaxVB1XBodycamEncoders + l.MaxVB1XPoolEncoders;
            }
        }
        public int MaxUnrestrictedEncoders { get { return Program.ServerLicence.MaxUnrestrictedEncoders; } }
        public int MaxVB3XEncoders { get { return Program.ServerLicence.MaxVB3XEncoders; } }
        public int MaxVB2XEncoders { get { return Program.ServerLicence.MaxVB2XEncoders; } }
        public int MaxVB1XBodycamEncoders { get { return Program.ServerLicence.MaxVB1XBodycamEncoders; } }
        public int MaxVB1XEncoders { get { return Program.ServerLicence.MaxVB1XEncoders; } }
        public int MaxVB1XPoolEncoders { get { return Program.ServerLicence.MaxVB1XPoolEncoders; } }
        public int MaxVB1XPoolConcurrency { get { return Program.ServerLicence.MaxVB1XPoolConcurrency; } }
        public int AdminLicenceCount { get { return Program.ServerLicence.AdminLicenceCount; } }
        public bool AllowPGPEncryption { get { return Program.ServerLicence.AllowPGPEncryption; } }

        #endregion

        #region Settings

        /// <summary>
        /// AlertServerEnabled and AlertServerEnable read the same setting, as do IcomplyEnabled and
        /// IcomplyEnable.
        /// </summary>
        public bool AlertServerEnabled { get { return Settings.Default.AlertServerEnable; } }
        public bool IcomplyEnabled { get { return Settings.Default.IcomplyEnable; } }
        public bool AlertServerEnable { get { return Settings.Default.AlertServerEnable; } }
        public bool IcomplyEnable { get { return Settings.Default.IcomplyEnable; } }
        public bool GPSForwardEnable { get { return Settings.Default.GPSForwardEnable; } }
        public bool SentinelEnable { get { return Settings.Default.SentinelEnable; } }
        public bool GPS2TCPEnable { get { return Settings.Default.GPS2TCPEnable; } }
        public bool TitanEnable { get { return Settings.Default.TitanEnable; } }
        public bool ShowClientLicences { get { return Settings.Default.ShowClientLicences; } }
        public string DefaultChannelName { get { return Settings.Default.DefaultChannelName; } }
        public StringCollection ClientApplicationList { get { return Settings.Default.ClientApplicationList; } }
        public SocketType EncoderConnections { get { return Settings.Default.EncoderConnections; } }
        public SocketType PlayerConnections { get { return Settings.Default.PlayerConnections; } }
        public int PlayerPort { get { return Settings.Default.PlayerPort; } }
        public int PlayerSecurePort { get { return Settings.Default.PlayerSecurePort; } }
        public int EncoderPort { get { return Settings.Default.EncoderPort; } }
        public int EncoderSecurePort { get { return Settings.Default.EncoderSecurePort; } }
        /// <summary>
        /// Both descriptions are built from the current settings on each read.
        /// </summary>
        public string PlayerPortDescription { get { return PortDescription(PlayerConnections, PlayerPort, PlayerSecurePort); } }
        public string StreamPortDescription { get { return PortDescription(EncoderConnections, EncoderPort, EncoderSecurePort); } }
        public bool VProxyMulticastEnabled { get { return Settings.Default.VProxyMulticastEnabled; } }
        public string VProxyMulticastAddress { get { return Settings.Default.VProxyMulticastAddress; } }
        public int VProxyMulticastPort { get { return Settings.Default.VProxyMulticastPort; } }

        /// <summary>
        /// Describes the ports that are open for a socket type. SSL with secure port 8443 gives
        /// "8443 (SSL)", and Both with 8080 and 8443 gives "8080, 8443 (SSL)". Any other type shows
        /// only the plain port.
        /// </summary>
        private static string PortDescription(SocketType socketType, int port, int securePort)
        {
            switch (socketType)
            {
                case SocketType.SSL:
                    return string.Format("{0} (SSL)", securePort);
                case SocketType.Both:
                    return string.Format("{0}, {1} (SSL)", port, securePort);
                default:
                    return port.ToString();
            }
        }

        /// <summary>
        /// Reads all six recording values from Program.LocalSettings in one call.
        /// </summary>
        public void GetRecordingInfo(out string videoDataStoragePath, out int videoDurationMinutes, out int minumumDiskSpaceMB,
            out bool overwriteOldestRecordings, out int recordingRetentionPeriod, out string externalHostName)
        {
            LocalUserSettings s = Program.LocalSettings;
            videoDataStoragePath = s.VideoStoragePath;
            videoDurationMinutes = s.VideoDurationInMinutes;
            minumumDiskSpaceMB = s.MinimumFreeDiskSpaceMB;
            overwriteOldestRecordings = s.OverwriteOldestRecordings;
            recordingRetentionPeriod = s.RecordingRetentionPeriod;
            externalHostName = s.ExternalHostName;
        }

        /// <summary>
        /// Writes all six values and then saves once. To change only one value, read the current
        /// ones with GetRecordingInfo first.
        /// </summary>
        public void SetRecordingInfo(string videoDataStoragePath, int videoDurationMinutes, int minumumDiskSpaceMB,
            bool overwriteOldestRecordings, int recordingRetentionPeriod, string externalHostName)
        {
            LocalUserSettings s = Program.LocalSettings;
            s.VideoStoragePath = videoDataStoragePath;
            s.VideoDurationInMinutes = videoDurationMinutes;
            s.MinimumFreeDiskSpaceMB = minumumDiskSpaceMB;
            s.OverwriteOldestRecordings = overwriteOldestRecordings;
            s.RecordingRetentionPeriod = recordingRetentionPeriod;
            s.ExternalHostName = externalHostName;
            s.Save();
        }

        public void GetSettingsInfo(out bool sendClientMobileConfiguration, out bool sendEncoderMobileConfiguration)
        {
            sendClientMobileConfiguration = Program.LocalSettings.SendClientConfiguration;
            sendEncoderMobileConfiguration = Program.LocalSettings.SendEncoderConfiguration;
        }

        /// <summary>
        /// Both flags are set before the single save, so they are persisted together.
        /// </summary>
        public void SetSettingsInfo(bool sendClientMobileConfiguration, bool sendEncoderMobileConfiguration)
        {
            Program.LocalSettings.SendClientConfiguration = sendClientMobileConfiguration;
            Program.LocalSettings.SendEncoderConfiguration = sendEncoderMobileConfiguration;
            Program.LocalSettings.Save();
        }

        public void GetSecondaryServiceSettings(out bool autoAddEncoder)
        {
            autoAddEncoder = Program.LocalSettings.AutoAddEncoder;
        }

        /// <summary>
        /// The flag is saved as soon as it is set.
        /// </summary>
        public void SetSecondaryServiceSettings(bool autoAddEncoder)
        {
            Program.LocalSettings.AutoAddEncoder = autoAddEncoder;
            Program.LocalSettings.Save();
        }

        /// <summary>
        /// Program applies the logging values; this class stores none of them.
        /// </summary>
        public void SetLoggingInfo(int activityLogDays, TraceLevel level, bool logEncoderTraffic, bool logPlayerTraffic)
        {
            Program.SetLoggingInfo(activityLogDays, level, logEncoderTraffic, logPlayerTraffic);
        }

        public void GetLoggingInfo(out int activityLogDays, out TraceLevel level, out bool logEncoderTraffic, out bool logPlayerTraffic)
        {
            Program.GetLoggingInfo(out activityLogDays, out level, out logEncoderTraffic, out logPlayerTraffic);
        }

        #endregion
    }
}
