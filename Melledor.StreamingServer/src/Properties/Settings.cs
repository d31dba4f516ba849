/*
 * Exposes the service's application-scoped configuration as typed, read-only properties on top of
 * ApplicationSettingsBase. Each getter looks up its value by property name through the base
 * indexer. The base class loads the values from the application configuration file on first
 * access, converts each stored string to the property's declared type, and caches the result. When
 * the file has no entry, the DefaultSettingValue text on the property is used instead. Callers
 * share the single synchronized Default instance, and this class declares no setters, so the
 * values can only be changed by editing the configuration file.
 */
using System.Collections.Specialized;
using System.Configuration;

namespace Melledor.StreamingServer.Properties
{
    /// <summary>
    /// Application-scoped settings, read from applicationSettings/Melledor.StreamingServer.Properties.Settings
    /// in StreamingServerService.exe.config (edited by the configuration tool).
    /// </summary>
    internal sealed partial class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized marks the instance so that the base class locks around its value lookups,
        /// letting several service threads read settings at once. The cast back to Settings holds
        /// because Synchronized hands back the same instance it was given. The static initializer
        /// runs once, before the first use of Default.
        /// </summary>
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        /// <summary>
        /// Shared entry point for every read, for example
        /// Properties.Settings.Default.MaxDailyEmailsPerStream in Stream.SendNotificationEmail;
        /// there is no other constructed instance here to read from.
        /// </summary>
        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// The stored text ("Standard" unless the file says otherwise) is converted to SocketType
        /// by the settings conversion for that type before the cast. EncoderConnections below is
        /// read the same way.
        /// </summary>
        [ApplicationScopedSetting, DefaultSettingValue("Standard")]
        public SocketType PlayerConnections { get { return (SocketType)this["PlayerConnections"]; } }

        /// <summary>
        /// Each getter unboxes what the indexer returns. The cast matches because the base class
        /// has already converted the stored string to the declared property type, here int, so
        /// "4444" arrives as the number 4444.
        /// </summary>
        [ApplicationScopedSetting, DefaultSettingValue("4444")]
        public int PlayerPort { get { return (int)this["PlayerPort"]; } }

        [ApplicationScopedSetting, DefaultSettingValue("5555")]
        public int PlayerSecurePort { get { return (int)this["PlayerSecurePort"]; } }

        /// <summary>
        /// Player and encoder connections have separate type, plain-port and secure-port settings.
        /// This lets each side be configured on its own, with defaults 4444/5555 for players and
        /// 8000/8001 for encoders.
        /// </summary>
        [ApplicationScopedSetting, DefaultSettingValue("Standard")]
        public SocketType EncoderConnections { get { return (SocketType)this["EncoderConnections"]; } }

        [ApplicationScopedSetting, DefaultSettingValue("8000")]
        public int EncoderPort { get { return (int)this["EncoderPort"]; } }

        [ApplicationScopedSetting, DefaultSettingValue("4000")]
        public int UdpBufferSizeForEncoder { get { return (int)this["UdpBufferSizeForEncoder"]; } }

        [ApplicationScopedSetting, DefaultSettingValue("8001")]
        public int EncoderSecurePort { get { return (int)this["EncoderSecurePort"]; } }

        /// <summary>
        /// Boolean settings are stored as the text "True" or "False" and converted by the bool
        /// conversion. Both UDP flags for the encoder default to on.
        /// </summary>
        [ApplicationScopedSetting, DefaultSettingValue("True")]
        public bool EncoderUdpEnable { get { return (bool)this["EncoderUdpEnable"]; } }

        [ApplicationScopedSetting, DefaultSettingValue("True")]
        public bool EncoderUdpEncrypt { get { return (bool)this["EncoderUdpEncrypt"]; } }

        [ApplicationScopedSetting, DefaultSettingValue("False")]
        public bool PlayerLogs { get { return (bool)this["PlayerLogs"]; } }

        [ApplicationScopedSetting, DefaultSettingValue("30")]
        public int EncoderTimeoutSeconds { get { return (int)this["EncoderTimeoutSeconds"]; } }

        [ApplicationScopedSetting, DefaultSettingValue("False")]
        public bool MonitorEncoderBitrate { get { return (bool)this["MonitorEncoderBitrate"]; } }

        [ApplicationScopedSetting, DefaultSettingValue("False")]
        public bool LogEncoderTraffic { get { return (bool)this["LogEncoderTraffic"]; } }

        /// <summary>
        /// Default is 20; the unit is the one the name states, and this class applies no bound to
        /// the value.
        /// </summary>
        [ApplicationScopedSetting, DefaultSettingValue("20")]
        public int MaxMessageSizeMB { get { return (int)this["MaxMessageSizeMB"]; } }

        /// <summary>
        /// Two report intervals exist: 15 by default, and 2 for the streaming case, both in the
        /// seconds the names give.
        /// </summary>
        [ApplicationScopedSetting, DefaultSettingValue("15")]
        public int ReportFrequencySeconds { get { return (int)this["ReportFrequencySeconds"]; } }

        [ApplicationScopedSetting, DefaultSettingValue("2")]
        public int ReportFrequencyStreamingSeconds { get { return (int)this["ReportFrequencyStreamingSeconds"]; } }

        [ApplicationScopedSetting, DefaultSettingValue("False")]
        public bool SortStreams { get { return (bool)this["SortStreams"]; } }

        [ApplicationScopedSetting, DefaultSettingValue("False")]
        public bool UseServerUTCTime { get { return (bool)this["UseServerUTCTime"]; } }

        [ApplicationScopedSetting, DefaultSettingValue("False")]
        public bool NoDelay { get { return (bool)this["NoDelay"]; } }

        /// <summary>
        /// String settings come back exactly as written in the file, with no trimming or validation
        /// in this class.
        /// </summary>
        [ApplicationScopedSetting, DefaultSettingValue("Streaming Server")]
        public string MainFormTitle { get { return (string)this["MainFormTitle"]; } }

        [ApplicationScopedSetting, DefaultSettingValue("Ops Channel")]
        public string DefaultChannelName { get { return (string)this["DefaultChannelName"]; } }

        [ApplicationScopedSetting, DefaultSettingValue("0")]
        public int ActivityLogDays { get { return (int)this["ActivityLogDays"]; } }

        /// <summary>
        /// Application scope together with a getter only means this flag is read here and never
        /// written back by this class. Save on the base class persists only user-scoped values.
        /// </summary>
        [ApplicationScopedSetting, DefaultSettingValue("False")]
        public bool HasLoggingLevelBeenSet { get { return (bool)this["HasLoggingLevelBeenSet"]; } }

        [ApplicationScopedSetting, DefaultSettingValue("8000")]
        public int EmailDisconnectThreshold { get { return (int)this["EmailDisconnectThreshold"]; } }

        /// <summary>
        /// Defaults to an empty string rather than null, so callers get a non-null string when the
        /// file omits it. CertificateThumbprint and LinuxAdapter below default the same way.
        /// </summary>
        [ApplicationScopedSetting, DefaultSettingValue("")]
        public string ErrorEmail { get { return (string)this["ErrorEmail"]; } }

        /// <summary>
        /// Read by Stream.SendNotificationEmail on every notification. A value of 0 turns the
        /// per-stream daily cap off; with 3, each stream queues at most three mails per local
        /// calendar day. The unsigned type keeps the value from being negative.
        /// </summary>
        [ApplicationScopedSetting, DefaultSettingValue("0")]
        public uint MaxDailyEmailsPerStream { get { return (uint)this["MaxDailyEmailsPerStream"]; } }

        [ApplicationScopedSetting, DefaultSettingValue("False")]
        public bool EmailSSL { get { return (bool)this["EmailSSL"]; } }

        [ApplicationScopedSetting, DefaultSettingValue("")]
        public string CertificateThumbprint { get { return (string)this["CertificateThumbprint"]; } }

        [ApplicationScopedSetting, DefaultSettingValue("")]
        public string LinuxAdapter { get { return (string)this["LinuxAdapter"]; } }

        /// <summary>
        /// The three TLS flags are separate settings that each default to true, so every one of
        /// them must be turned off individually in the file.
        /// </summary>
        [ApplicationScopedSetting, DefaultSettingValue("True")]
        public bool AllowTLS10 { get { return (bool)this["AllowTLS10"]; } }

        [ApplicationScopedSetting, DefaultSettingValue("True")]
        public bool AllowTLS11 { get { return (bool)this["AllowTLS11"]; } }

        [ApplicationScopedSetting, DefaultSettingValue("True")]
        public bool AllowTLS12 { get { return (bool)this["AllowTLS12"]; } }

        [ApplicationScopedSetting, DefaultSettingValue("True")]
        public bool ShowClientLicences { get { return (bool)this["ShowClientLicences"]; } }

        /// <summary>
        /// The default text is an XML-serialized, empty list of strings. A missing entry therefore
        /// yields an empty StringCollection, and callers can iterate it without a null check.
        /// </summary>
        [ApplicationScopedSetting, DefaultSettingValue("<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n<ArrayOfString xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" />")]
        public StringCollection ClientApplicationList { get { return (StringCollection)this["ClientApplicationList"]; } }

        [ApplicationScopedSetting, DefaultSettingValue("False")]
        public bool AlertServerEnable { get { return (bool)this["AlertServerEnable"]; } }

        [ApplicationScopedSetting, DefaultSettingValue("localhost")]
        public string AlertServerHost { get { return (string)this["AlertServerHost"]; } }

        [ApplicationScopedSetting, DefaultSettingValue("4499")]
        public int AlertServerPort { get { return (int)this["AlertServerPort"]; } }

        [ApplicationScopedSetting, DefaultSettingValue("10")]
        public int AlertServerTimeout { get { return (int)this["AlertServerTimeout"]; } }

        [ApplicationScopedSetting, DefaultSettingValue("False")]
        public bool GPSForwardEnable { get { return (bool)this["GPSForwardEnable"]; } }

        [ApplicationScopedSetting, DefaultSettingValue("localhost")]
        public string GPSForwardHost { get { return (string)this["GPSForwardHost"]; } }

        [ApplicationScopedSetting, DefaultSettingValue("4555")]
        public int GPSForwardPort { get { return (int)this["GPSForwardPort"]; } }

        [ApplicationScopedSetting, DefaultSettingValue("localhost")]
        public string GPSForwardServerId { get { return (string)this["GPSForwardServerId"]; } }

        /// <summary>
        /// Kept as plain text rather than a typed value, so any comparison against it is a string
        /// comparison. The default is the text "None".
        /// </summary>
        [ApplicationScopedSetting, DefaultSettingValue("None")]
        public string ServerMode { get { return (string)this["ServerMode"]; } }

        [ApplicationScopedSetting, DefaultSettingValue("44444")]
        public int ServerModeUdpPort { get { return (int)this["ServerModeUdpPort"]; } }

        [ApplicationScopedSetting, DefaultSettingValue("False")]
        public bool SentinelEnable { get { return (bool)this["SentinelEnable"]; } }

        [ApplicationScopedSetting, DefaultSettingValue("localhost")]
        public string SentinelServerId { get { return (string)this["SentinelServerId"]; } }

        [ApplicationScopedSetting, DefaultSettingValue("127.0.0.1")]
        public string SentinelHost1 { get { return (string)this["SentinelHost1"]; } }

        [ApplicationScopedSetting, DefaultSettingValue("80")]
        public int SentinelPort1 { get { return (int)this["SentinelPort1"]; } }

        /// <summary>
        /// Unlike SentinelHost1, the second host defaults to an empty string, while both ports
        /// default to 80.
        /// </summary>
        [ApplicationScopedSetting, DefaultSettingValue("")]
        public string SentinelHost2 { get { return (string)this["SentinelHost2"]; } }

        [ApplicationScopedSetting, DefaultSettingValue("80")]
        public int SentinelPort2 { get { return (int)this["SentinelPort2"]; } }

        [ApplicationScopedSetting, DefaultSettingValue("60")]
        public int SentinelGPSInterval { get { return (int)this["SentinelGPSInterval"]; } }

        [ApplicationScopedSetting, DefaultSettingValue("False")]
        public bool GPS2TCPEnable { get { return (bool)this["GPS2TCPEnable"]; } }

        [ApplicationScopedSetting, DefaultSettingValue("False")]
        public bool TitanEnable { get { return (bool)this["TitanEnable"]; } }

        [ApplicationScopedSetting, DefaultSettingValue("44445")]
        public int TitanPort { get { return (int)this["TitanPort"]; } }

        [ApplicationScopedSetting, DefaultSettingValue("False")]
        public bool IcomplyEnable { get { return (bool)this["IcomplyEnable"]; } }

        [ApplicationScopedSetting, DefaultSettingValue("localhost")]
        public string IcomplyServerId { get { return (string)this["IcomplyServerId"]; } }

        [ApplicationScopedSetting, DefaultSettingValue("127.0.0.1")]
        public string IcomplyHost { get { return (string)this["IcomplyHost"]; } }

        [ApplicationScopedSetting, DefaultSettingValue("12000")]
        public int IcomplyPort { get { return (int)this["IcomplyPort"]; } }

        [ApplicationScopedSetting, DefaultSettingValue("False")]
        public bool ReplicationActive { get { return (bool)this["ReplicationActive"]; } }

        /// <summary>
        /// WCFBindingAddressPort and ServerBroadcastPort are independent numbers, 8060 and 8262 by
        /// default, with no check here against the other ports.
        /// </summary>
        [ApplicationScopedSetting, DefaultSettingValue("8060")]
        public int WCFBindingAddressPort { get { return (int)this["WCFBindingAddressPort"]; } }

        [ApplicationScopedSetting, DefaultSettingValue("8262")]
        public int ServerBroadcastPort { get { return (int)this["ServerBroadcastPort"]; } }

        [ApplicationScopedSetting, DefaultSettingValue("True")]
        public bool IsLogonRequired { get { return (bool)this["IsLogonRequired"]; } }

        /// <summary>
        /// Multicast is off by default. The address and port below are used only through callers
        /// that read them, and this class does not tie them to the enable flag.
        /// </summary>
        [ApplicationScopedSetting, DefaultSettingValue("False")]
        public bool VProxyMulticastEnabled { get { return (bool)this["VProxyMulticastEnabled"]; } }

        [ApplicationScopedSetting, DefaultSettingValue("239.1.2.3")]
        public string VProxyMulticastAddress { get { return (string)this["VProxyMulticastAddress"]; } }

        [ApplicationScopedSetting, DefaultSettingValue("4444")]
        public int VProxyMulticastPort { get { return (int)this["VProxyMulticastPort"]; } }

        /// <summary>
        /// Telnet is off by default. Its port defaults to 23 and its TelnetAuth flag to false, and
        /// the three are read independently.
        /// </summary>
        [ApplicationScopedSetting, DefaultSettingValue("False")]
        public bool TelnetEnabled { get { return (bool)this["TelnetEnabled"]; } }

        [ApplicationScopedSetting, DefaultSettingValue("23")]
        public int TelnetPort { get { return (int)this["TelnetPort"]; } }

        [ApplicationScopedSetting, DefaultSettingValue("False")]
        public bool TelnetAuth { get { return (bool)this["TelnetAuth"]; } }

        /// <summary>
        /// A string defaulting to empty. The StreamEvent type describes it as a serialized list of
        /// stream event rules that the configuration tool keeps here.
        /// </summary>
        [ApplicationScopedSetting, DefaultSettingValue("")]
        public string StreamEvents { get { return (string)this["StreamEvents"]; } }

        /// <summary>
        /// The Vb20 flags all default to false, so each behaviour stays off unless the file enables
        /// it explicitly.
        /// </summary>
        [ApplicationScopedSetting, DefaultSettingValue("False")]
        public bool UseVb20HackMissingSI { get { return (bool)this["UseVb20HackMissingSI"]; } }

        [ApplicationScopedSetting, DefaultSettingValue("False")]
        public bool UseVb20HackIntraMarker { get { return (bool)this["UseVb20HackIntraMarker"]; } }

        [ApplicationScopedSetting, DefaultSettingValue("False")]
        public bool UseVb20HackTimestamp { get { return (bool)this["UseVb20HackTimestamp"]; } }

        /// <summary>
        /// Unsigned, with a default of 90000. The value is returned unchanged, and any range rule
        /// is left to the code that reads it.
        /// </summary>
        [ApplicationScopedSetting, DefaultSettingValue("90000")]
        public uint Vb20HackTimestampThreshold { get { return (uint)this["Vb20HackTimestampThreshold"]; } }

        [ApplicationScopedSetting, DefaultSettingValue("False")]
        public bool UseVb20HackFixSinglePacketDownload { get { return (bool)this["UseVb20HackFixSinglePacketDownload"]; } }
    }
}
