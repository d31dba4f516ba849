/*
 * Defines the contract of the streaming server core: start, stop and save, creation and update of
 * live streams and users, licence checks, read-only and editable server settings, replication data
 * transfer, and events raised when streams, users and player connections change. The delegates fix
 * the argument shapes of those events, and StreamState lists the states a stream can be in.
 * Settings travel through paired Get and Set methods whose parameters come in the same order, so
 * values read by one can be passed straight back to the other.
 */
using System;
using System.Collections.Generic; // For Dictionary, List<>
using System.Collections.Concurrent; // For ConcurrentDictionary
using System.Collections.Specialized; // For StringCollection, Specialized.NameValueCollection
using System.Collections; // For IEnumerator
using System.Diagnostics; // For TraceSwitch
using System.ServiceProcess; // For ServiceBase
using System.Threading; // For Monitor
using System.Xml; // For XmlElement
using Melledor.StreamingServer.Filters;
using Melledor.StreamingServer.Licences;
using Melledor.StreamingServer.V264;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using Melledor.StreamingServer.Events;
using System.Security.Cryptography.X509Certificates;
using System.IO.Compression;


namespace Melledor.StreamingServer
{
    /// <summary>
    /// Method signatures for Listeners
    /// </summary>
    internal delegate void StreamEventHandler(Stream p);
    internal delegate void StreamReplacedEventHandler(Stream oldStream, Stream newStream);
    internal delegate void UserEventHandler(User p);
    /// <summary>
    /// The new state comes before the old one here, the reverse of StreamReplacedEventHandler's
    /// old-then-new order, so handlers must take care to bind by position.
    /// </summary>
    internal delegate void StreamStateChangeEventHandler(Stream p, StreamState newState, StreamState oldState);
    /// <summary>
    /// Passes the stream with a client count rather than a state.
    /// </summary>
    internal delegate void StreamStateClientEventHandler(Stream p, int clients);
    internal delegate void PlayerConnectionEventHandler(PlayerConnection client);

    #region Methods
    internal interface ICoreStreamingServer
    {
        void Start();
        void Stop();
        void Save();
        void RemoveStream(string guid);
        void DisconnectPlayerConnection(PlayerConnection playerConnection);

        /// <summary>
        /// One overload validates without a key and one validates a supplied key string; both
        /// return a ServerLicence of the type that SetServiceLicence accepts.
        /// </summary>
        Melledor.StreamingServer.Licences.ServerLicence ValidateLicence();
        Melledor.StreamingServer.Licences.ServerLicence ValidateLicence(string licenceKey);
        void SetServiceLicence(Melledor.StreamingServer.Licences.ServerLicence licence);

        #region Streams

        /// <summary>
        /// Eighteen positional parameters, many of them adjacent bools, so the compiler cannot
        /// catch two swapped flags; named arguments keep calls checkable.
        /// </summary>
        V264LiveStream CreateV264LiveStream(string id, string name, bool secureConnectionOnly, string notificationEmails, 
							bool notifyEncoderConnections, bool notifyEncoderAlarms, bool enableOutputs,
							int gps2TcpPort, string vproxyAddress, int vproxyPort, int incomingBufferLen, SIBehaviour siBehaviour, 
							EncoderLicenceType licenceType, bool isPoolLicence, bool isRecording, EncoderEvents encoderEvents, 
							string mobileApplictionConfigXml, bool luiLicenced);

        /// <summary>
        /// Takes currentId and newId where create takes a single id, and adds luiLicencedRevoked at
        /// the end; the other parameters match CreateV264LiveStream in order.
        /// </summary>
        V264LiveStream UpdateV264LiveStream(string currentId, string newId, string name, bool secureConnectionOnly,
						    string notificationEmails, bool notifyEncoderConnections, bool notifyEncoderAlarms, bool enableOutputs,
						    int gps2TcpPort, string vproxyAddress, int vproxyport, int incomingBufferLen, SIBehaviour siBehaviour, 
                            EncoderLicenceType licenceType, bool isPoolLicence, bool isRecording, EncoderEvents encoderEvents,
							string mobileApplictionConfigXml, bool luiLicenced, bool luiLicencedRevoked);
        #endregion

        #region Users

        /// <summary>
        /// Overloaded with and without a save flag, and both take a user guid and a list of stream
        /// strings.
        /// </summary>
        User UpdateUserStreams(string guid, System.Collections.Generic.List<string> streams, bool save);
        User UpdateUserStreams(string guid, System.Collections.Generic.List<string> streams);

        /// <summary>
        /// Takes a stream list and a dynamic stream, which UpdateUser does not; those are changed
        /// through UpdateUserStreams, SetUserDynamicStreamByGuid and RemoveUserDynamicStream.
        /// </summary>
        User CreateUser(
            string name, string password, System.Collections.Generic.List<string> streams, string dynamicStream, bool allowPTZ, bool allowProfile, bool allowInput, bool allowFileAccess, bool allowEventAccess,
            bool allowFileDelete, bool allowEventDelete, bool allowAlarmOutput, bool allowAudioOutput, bool allowUserConfiguration,
            bool allowAdmin, bool allowRecordControl, bool allowLocalRecord, bool allowLocalSnapshot, bool allowEncryptionServices,
            bool allowRemoteServices, string mobileApplictionConfigXml, bool isSuperUser, bool allowVB1xViewer, bool allowWebViewer, bool allowWebAdvancedViewer);
        /// <summary>
        /// Takes the user's guid and newPassword where CreateUser takes password, and the
        /// permission flags after them match CreateUser in order.
        /// </summary>
        User UpdateUser(
            string guid, string name, string newPassword, bool allowPTZ, bool allowProfile, bool allowInput, bool allowFileAccess, bool allowEventAccess, 
            bool allowFileDelete, bool allowEventDelete, bool allowAlarmOutput, bool allowAudioOutput, bool allowUserConfiguration, 
            bool allowAdmin, bool allowRecordControl, bool allowLocalRecord, bool allowLocalSnapshot, bool allowEncryptionServices, 
            bool allowRemoteServices, string mobileApplictionConfigXml, bool isSuperUser, bool allowVB1xViewer, bool allowWebViewer, bool allowWebAdvancedViewer);

        void RemoveUserDynamicStream(string userGuid);


        void SetUserDynamicStreamByGuid(string userGuid, string streamGuid);


        User RemoveUser(string guid);

        #endregion

        #region Licences

        /// <summary>
        /// Reports its outcome as a bool, and SaveClientLicences is a separate call.
        /// </summary>
        bool RemoveClientLicence(ClientLicence client);
        void SaveClientLicences();
        #endregion

        string[] GetNetworkInterfaces();
        void ServerLicenceSave();

        #region Events

        /// <summary>
        /// Typed StreamEventHandler, so subscribers receive only the stream and not the old and new
        /// StreamState that StreamStateChangeEventHandler would carry.
        /// </summary>
        event StreamEventHandler StreamStateChange;
        /// <summary>
        /// Plain EventHandler events, such as this one and the alert server and IComply events,
        /// carry only a sender and EventArgs, with no stream or user.
        /// </summary>
        event EventHandler StreamCountChanged;

        event EventHandler AlertServer_ConnectedEvent;
        event EventHandler AlertServer_DisconnectedEvent;

        event EventHandler IComply_ConnectedEvent;
        event EventHandler IComply_DisconnectedEvent;

        /// <summary>
        /// Stream additions and removals pass one stream, while a replacement passes the old stream
        /// and then the new one.
        /// </summary>
        event StreamEventHandler ConfigManager_StreamAddedEvent;
        event StreamEventHandler ConfigManager_StreamRemovedEvent;
        event StreamReplacedEventHandler ConfigManager_StreamReplacedEvent;

        /// <summary>
        /// All user events share UserEventHandler, so a subscriber can tell them apart only by
        /// which event it joined.
        /// </summary>
        event UserEventHandler ConfigManager_UserAddedEvent;
        event UserEventHandler ConfigManager_UserRemovedEvent;
        event UserEventHandler ConfigManager_UserStreamsChangedEvent;
        event UserEventHandler ConfigManager_UserDynamicStreamChangedEvent;
        event UserEventHandler ConfigManager_UserDynamicStreamAddedEvent;
        event UserEventHandler ConfigManager_UserDynamicStreamRemovedEvent;
        event UserEventHandler ConfigManager_UserUpdatedEvent;

        event PlayerConnectionEventHandler PlayerConnectionManager_PlayerConnectedEvent;
        event PlayerConnectionEventHandler PlayerConnectionManager_PlayerDisconnectedEvent;
        event PlayerConnectionEventHandler PlayerConnectionManager_PlayerStatusChangeEvent;

        event StreamEventHandler Stream_EncryptionStatusChanged;

        event EventHandler CoreStreamingServer_Start;

        #endregion

        string GetServerName();

        #region Server Settings

        #region Server settings - Read Only Form
        List<PlayerConnection> GetPlayerConnections();
        bool AlertServerEnabled { get; }
        bool IcomplyEnabled { get; }

        string PlayerPortDescription { get; }
        string StreamPortDescription { get; }

        bool ShowClientLicences { get; }

        int MaxEncoders { get; }
        bool LicenseIsValid { get; }
        /// <summary>
        /// LicenceExpired and VProxyLicenceExpired are the only members of this read-only group
        /// that have setters.
        /// </summary>
        bool LicenceExpired { get; set; }
        bool VProxyLicenceExpired { get; set; }

        int MaxUnrestrictedEncoders { get; }
        int MaxVB3XEncoders { get; }
        int MaxVB2XEncoders { get; }
        int MaxVB1XBodycamEncoders { get; }
        int MaxVB1XEncoders { get; }
        int MaxVB1XPoolEncoders { get; }
        int MaxVB1XPoolConcurrency { get; }

        bool AllowPGPEncryption { get; }
        bool GPSForwardEnable { get; }
        bool SentinelEnable { get; }
        bool AlertServerEnable { get; }
        bool GPS2TCPEnable { get; }
        bool TitanEnable { get; }
        bool IcomplyEnable { get; }
        string DefaultChannelName { get; }

        /// <summary>
        /// An implementation must assign every out parameter before it returns, so callers can read
        /// all six values after the call.
        /// </summary>
        void GetRecordingInfo(out string videoDataStoragePath, out int videoDurationMinutes, out int minumumDiskSpaceMB,
            out bool overwriteOldestRecordings, out int recordingRetentionPeriod, out string externalHostName);
        void SetRecordingInfo(string videoDataStoragePath, int videoDurationMinutes, int minumumDiskSpaceMB, 
            bool overwriteOldestRecordings, int recordingRetentionPeriod, string externalHostName);

        void GetSettingsInfo(out bool sendClientMobileConfiguration, out bool sendEncoderMobileConfiguration);
        void SetSettingsInfo(bool sendClientMobileConfiguration, bool sendEncoderMobileConfiguration);



        /// <summary>
        /// TraceLevel here is System.Diagnostics.TraceLevel, which ranges over Off, Error, Warning,
        /// Info and Verbose.
        /// </summary>
        void SetLoggingInfo(int activityLogDays, TraceLevel level, bool logEncoderTraffic, bool logPlayerTraffic);
        void GetLoggingInfo(out int activityLogDays, out TraceLevel level, out bool logEncoderTraffic, out bool logPlayerTraffic);

        void GetSecondaryServiceSettings(out bool autoAddEncoder);
        void SetSecondaryServiceSettings(bool autoAddEncoder);

        X509Certificate2 Certificate { get; }

        /// <summary>
        /// SocketType is this program's Standard, SSL or Both enum, not
        /// System.Net.Sockets.SocketType, which this file does not import.
        /// </summary>
        SocketType EncoderConnections { get; }
        int PlayerPort { get; }
        SocketType PlayerConnections { get; }
        int PlayerSecurePort { get; }
        int EncoderPort { get; }
        int EncoderSecurePort { get; }

        int AdminLicenceCount { get; }
        ServerLicence ServerLicence { get; }
        ClientLicences ClientLicences { get; }

        StringCollection ClientApplicationList { get; }
        #endregion

        #region VProxy
        bool VProxyMulticastEnabled { get; }
        string VProxyMulticastAddress { get; }
        int VProxyMulticastPort { get; }

        #endregion
        #endregion
        void StartMainCore();
        string[] GetUnknownEncoders();
        /// <summary>
        /// Even when this returns false, the language requires each out list to be assigned,
        /// possibly to null, so callers should check the bool before using the lists.
        /// </summary>
        bool GetReplicationData(out List<User> users, out List<V264LiveStream> liveStreams, out List<ClientLicence> clientLicences);
        bool SetReplicationData(List<User> users, List<V264LiveStream> liveStreams, List<ClientLicence> clientLicences);
        /// <summary>
        /// Returns arrays, unlike GetPlayerConnections, which returns a List.
        /// </summary>
        Stream[] GetStreams();
        User[] GetUsers();

        void UpdateStreamRecordingStatus(string streamGuid, bool recording);
        void EnsureCoreIsRunning();
        void ClearUnknownEncoders();
        /// <summary>
        /// Returns a bool for the given key, whereas ClearUnknownEncoders returns nothing.
        /// </summary>
        bool ClearRevokedEncoder(string key);
    }
    #endregion

    #region enums
    /// <summary>
    /// Implicit values: NotRunning is 0 and the default, CantRun 1, Running 2, Connected 3,
    /// NotEnoughLicences 4 and Errored 5.
    /// </summary>
    internal enum StreamState
    {
        NotRunning = 0, CantRun, Running, Connected, NotEnoughLicences, Errored
    }
    #endregion
}
