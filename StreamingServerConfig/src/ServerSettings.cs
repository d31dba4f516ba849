/*
 * Reads and edits a loaded application configuration XML document in memory, then writes the whole
 * document back to the same path on Save. It covers three areas: the server's applicationSettings
 * section, the first trace switch under system.diagnostics, and the system.net SMTP mail settings.
 * Each public property maps to one setting or attribute; its getter returns a coded default when
 * the item is absent, and its setter creates any missing elements on the way. Typed overloads of a
 * small set of get/set helpers turn text into bool, int, uint, enum and string values and back.
 * Stream events and the certificate password are stored as Base64 text, the password after
 * encryption. Before writing, Save also makes sure a WCF client binding and endpoint exist.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Melledor.StreamingServer;
using Melledor.StreamingServer.Comms.Common.VB20;
using Melledor.StreamingServer.CommsMessages.VB20;

namespace StreamingServerConfig
{
    /// <summary>
    /// Manages the reading and writing of the Streaming Server Settings from and to the app.config xml file
    /// </summary>
    internal class ServerSettings
    {
        #region Data Member Declarations

        /// <summary>
        /// Path the document was loaded from; Save overwrites this same file.
        /// </summary>
        private string _path;
        /// <summary>
        /// The whole configuration document. Every property reads and writes nodes of this one
        /// in-memory tree, so edits are kept only until Save writes them or the instance is
        /// dropped.
        /// </summary>
        private XmlDocument _xmlDocument;

        #endregion Data Member Declarations

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ServerSettings"/> class.
        /// </summary>
        /// <param name="path">The path.</param>
        public ServerSettings(string path)
        {
            // Load throws for a missing file or malformed XML before any node lookup, so
            // construction fails instead of giving an instance with no document.
            _xmlDocument = new XmlDocument();            
            _path = path;
            _xmlDocument.Load(_path);
            // Absolute XPath to the settings section. Every server-setting helper searches
            // relative to this node, so it has to be found here.
            ServerSettingsNode = _xmlDocument.SelectSingleNode("/configuration/applicationSettings/Melledor.StreamingServer.Properties.Settings");

            // Both required nodes are checked at construction, so later helpers use them without
            // further null checks; a file lacking either one is rejected as a whole.
            if (ServerSettingsNode == null)
            {
                throw new ArgumentException("Invalid settings file");
            }

            // Only the first add element under switches is taken, so DailyTraceSwitch edits
            // whichever switch comes first in the file.
            SystemDiagnositcsNode = _xmlDocument.SelectSingleNode("/configuration/system.diagnostics/switches/add");

            if (SystemDiagnositcsNode == null)
            {
                throw new ArgumentException("Invalid settings file");
            }
        }

        /// <summary>
        /// Set once by the constructor and never reassigned. All setting lookups search below this
        /// node, and all new setting elements are appended to it.
        /// </summary>
        private XmlNode ServerSettingsNode { get; set; }
        private XmlNode SystemDiagnositcsNode { get; set; }

        #endregion Constructors

        #region System Diagnostics

        /// <summary>
        /// Read from and written to the value attribute of the switch element, not the settings
        /// section. That attribute has to be present, or both the getter and the setter fail on a
        /// null attribute.
        /// </summary>
        public int DailyTraceSwitch
        {
            get { return GetDiagnosticValue(); }
            set { SetDiagnosticValue(value); }
        }

        private int GetDiagnosticValue()
        {
            // Fallback for when no switch node is held, which the constructor's check rules out
            // once an instance exists.
            int result = 2;
            if (SystemDiagnositcsNode != null)
                int.TryParse(SystemDiagnositcsNode.Attributes["value"].Value, out result);
            return result;
        }

        /// <summary>
        /// Writes the integer as decimal text, e.g. 4 becomes "4".
        /// </summary>
        private void SetDiagnosticValue(int value)
        {
            if (SystemDiagnositcsNode != null)
            {
                SystemDiagnositcsNode.Attributes["value"].Value = value.ToString();
            }
        }

        #endregion System Diagnostics

        #region Server Settings

        #region Connections

        /// <summary>
        /// Enum setting stored by member name; the SocketType reader below keeps Standard when the
        /// stored text is not an exact member name.
        /// </summary>
        public SocketType PlayerConnections
        {
            get { return GetServerSettingValue("PlayerConnections", SocketType.Standard); }
            set { SetServerSettingValue("PlayerConnections", value); }
        }

        /// <summary>
        /// Like every int property here, a missing setting or empty value text yields the coded
        /// default, here 4444.
        /// </summary>
        public int PlayerPort
        {
            get { return GetServerSettingValue("PlayerPort", 4444); }
            set { SetServerSettingValue("PlayerPort", value); }
        }

        public int PlayerSecurePort
        {
            get { return GetServerSettingValue("PlayerSecurePort", 5555); }
            set { SetServerSettingValue("PlayerSecurePort", value); }
        }

        public SocketType EncoderConnections
        {
            get { return GetServerSettingValue("EncoderConnections", SocketType.Standard); }
            set { SetServerSettingValue("EncoderConnections", value); }
        }

        public int EncoderPort
        {
            get { return GetServerSettingValue("EncoderPort", 8000); }
            set { SetServerSettingValue("EncoderPort", value); }
        }

        public int UdpBufferSizeForEncoder
        {
            get { return GetServerSettingValue("UdpBufferSizeForEncoder", 4000); }
            set { SetServerSettingValue("UdpBufferSizeForEncoder", value); }
        }

        public int EncoderSecurePort
        {
            get { return GetServerSettingValue("EncoderSecurePort", 8001); }
            set { SetServerSettingValue("EncoderSecurePort", value); }
        }

        /// <summary>
        /// Bool settings are written as "True" or "False"; reading goes through bool.TryParse, so
        /// "true" or "TRUE" in the file also read as true.
        /// </summary>
        public bool EncoderUdpEnable
        {
            get { return GetServerSettingValue("EncoderUdpEnable", true); }
            set { SetServerSettingValue("EncoderUdpEnable", value); }
        }

        public bool EncoderUdpEncrypt
        {
            get { return GetServerSettingValue("EncoderUdpEncrypt", true); }
            set { SetServerSettingValue("EncoderUdpEncrypt", value); }
        }

        public bool PlayerLogs
        {
            get { return GetServerSettingValue("PlayerLogs", false); }
            set { SetServerSettingValue("PlayerLogs", value); }
        }
        #endregion Connections

        #region Encoder Settings

        public int EncoderTimeoutSeconds
        {
            get { return GetServerSettingValue("EncoderTimeoutSeconds", 30); }
            set { SetServerSettingValue("EncoderTimeoutSeconds", value); }
        }

        public bool MonitorEncoderBitrate
        {
            get { return GetServerSettingValue("MonitorEncoderBitrate", false); }
            set { SetServerSettingValue("MonitorEncoderBitrate", value); }
        }

        public bool LogEncoderTraffic
        {
            get { return GetServerSettingValue("LogEncoderTraffic", false); }
            set { SetServerSettingValue("LogEncoderTraffic", value); }
        }
        #endregion Encoder Settings

        #region Server Configuration

        public int MaxMessageSizeMB
        {
            get { return GetServerSettingValue("MaxMessageSizeMB", 20); }
            set { SetServerSettingValue("MaxMessageSizeMB", value); }
        }

        public int ReportFrequencySeconds
        {
            get { return GetServerSettingValue("ReportFrequencySeconds", 15); }
            set { SetServerSettingValue("ReportFrequencySeconds", value); }
        }

        public int ReportFrequencyStreamingSeconds
        {
            get { return GetServerSettingValue("ReportFrequencyStreamingSeconds", 2); }
            set { SetServerSettingValue("ReportFrequencyStreamingSeconds", value); }
        }

        public bool SortStreams
        {
            get { return GetServerSettingValue("SortStreams", false); }
            set { SetServerSettingValue("SortStreams", value); }
        }

        public bool UseServerUTCTime
        {
            get { return GetServerSettingValue("UseServerUTCTime", false); }
            set { SetServerSettingValue("UseServerUTCTime", value); }
        }

        public bool NoDelay
        {
            get { return GetServerSettingValue("NoDelay", false); }
            set { SetServerSettingValue("NoDelay", value); }
        }

        #endregion Server Configuration

        #region GUI

        /// <summary>
        /// If the setting element exists with an empty value, the string reader returns "" rather
        /// than "Streaming Server". The default applies only when the setting or its value element
        /// is missing.
        /// </summary>
        public string MainFormTitle
        {
            get { return GetServerSettingValue("MainFormTitle", "Streaming Server"); }
            set { SetServerSettingValue("MainFormTitle", value); }
        }

        public string DefaultChannelName
        {
            get { return GetServerSettingValue("DefaultChannelName", "Ops Channel"); }
            set { SetServerSettingValue("DefaultChannelName", value); }
        }

        public int ActivityLogDays
        {
            get { return GetServerSettingValue("ActivityLogDays", 0); }
            set { SetServerSettingValue("ActivityLogDays", value); }
        }
        #endregion GUI

        #region Email Alerts
        
        /// <summary>
        /// Gets or sets the email disconnect threshold.
        /// </summary>
        /// <value>
        /// The email disconnect threshold.
        /// </value>
        public int EmailDisconnectThreshold
        {
            // Stored among the server settings like the other ints. The SMTP host, port, user,
            // password and sender that follow live instead as attributes on the system.net mail
            // elements.
            get { return GetServerSettingValue("EmailDisconnectThreshold", 8000); }
            set { SetServerSettingValue("EmailDisconnectThreshold", value); }
        }

        /// <summary>
        /// Gets or sets the error email.
        /// </summary>
        /// <value>
        /// The error email.
        /// </value>
        public string ErrorEmail
        {
            get { return GetServerSettingValue("ErrorEmail", string.Empty); }
            set { SetServerSettingValue("ErrorEmail", value); }
        }

        /// <summary>
        /// Reading goes through CreateSMTPNetworkNode, which adds
        /// system.net/mailSettings/smtp/network when missing. Even a getter call can therefore add
        /// empty elements that Save then writes out.
        /// </summary>
        public string EmailHost
        {
            get { return GetSMTPNetworkAttributeValue("host", string.Empty); }
            set { SetSMTPNetworkAttributeValue("host", value); }
        }

        /// <summary>
        /// Port 25 is the default in both directions. The getter returns 25 when no port attribute
        /// exists, and the setter removes the attribute for 25 instead of writing it. Setting 25
        /// drops the attribute and a later get still gives 25, while 587 is written as "587".
        /// </summary>
        public int EmailPort
        {
            get { return GetSMTPNetworkAttributeValue("port", 25); }
            set { SetSMTPNetworkAttributeValue("port", value == 25 ? null : value.ToString()); }
        }

        /// <summary>
        /// Passing null removes the userName attribute; an empty string keeps the attribute with
        /// empty text.
        /// </summary>
        public string EmailUser
        {
            get { return GetSMTPNetworkAttributeValue("userName", string.Empty); }
            set { SetSMTPNetworkAttributeValue("userName", value); }
        }

        /// <summary>
        /// Same null-removes, empty-keeps rule as the user name.
        /// </summary>
        public string EmailPass
        {
            get { return GetSMTPNetworkAttributeValue("password", string.Empty); }
            set { SetSMTPNetworkAttributeValue("password", value); }
        }

        /// <summary>
        /// Held on the smtp element itself, not on its network child, so it uses the SMTP-level
        /// helpers.
        /// </summary>
        public string EmailFrom
        {
            get { return GetSMTPAttributeValue("from", string.Empty); }
            set { SetSMTPAttributeValue("from", value); }
        }

        /// <summary>
        /// The 0u literal selects the uint overload of the reader. A plain 0 would pick the int
        /// overload, whose result cannot be returned as uint.
        /// </summary>
        public uint MaxDailyEmailsPerStream
        {
            get { return GetServerSettingValue("MaxDailyEmailsPerStream", 0u); }
            set { SetServerSettingValue("MaxDailyEmailsPerStream", value); }
        }

        #endregion Email Alerts

        #region Security

        /// <summary>
        /// Stored as plain text in the settings section, unlike the certificate password below.
        /// </summary>
        public string CertificateThumbprint
        {
            get { return GetServerSettingValue("CertificateThumbprint", string.Empty); }
            set { SetServerSettingValue("CertificateThumbprint", value); }
        }

        /// <summary>
        /// Stored under the setting named LinuxAdapter as Base64 of encrypted ASCII bytes. The
        /// getter and setter pass the same password and salt to HelperEDStream, and both must match
        /// or values written by one cannot be read by the other.
        /// </summary>
        public string CertificatePassword
        {
            get
            {
                try
                {
                    // An absent setting and an empty one both give "" here, so no decryption is
                    // attempted for them.
                    string value = GetServerSettingValue("LinuxAdapter", "");
                    if (value == null || value.Length == 0)
                    {
                        return "";
                    }
                    // Text that is not valid Base64 throws FormatException, which the catch below
                    // turns into "".
                    byte[] encbytes = Convert.FromBase64String(value);
                    string password = "<encryption-password>";
                    byte[] salt = new byte[16];
                    byte[] decbytes = Melledor.StreamingServer.HelperEDStream.Decrypt(encbytes, password, salt);
                    return Encoding.ASCII.GetString(decbytes);
                }
                catch (Exception)
                {
                    // Any failure in decoding or decryption reads as no password rather than an
                    // error, so callers cannot tell a missing value from an unreadable one.
                    return "";
                }
            }
            set
            {
                try
                {
                    // Clearing stores an empty value and keeps the setting element, rather than
                    // removing it.
                    if (value == null || value.Length == 0)
                    {
                        SetServerSettingValue("LinuxAdapter", "");
                        return;
                    }
                    // Encoding.ASCII replaces every non-ASCII character with '?', so such a
                    // password is stored altered; e.g. "pässword" later reads back as "p?ssword".
                    byte[] bytes = Encoding.ASCII.GetBytes(value);
                    string password = "<encryption-password>";
                    byte[] salt = new byte[16];
                    string base64 = Convert.ToBase64String(Melledor.StreamingServer.HelperEDStream.Encrypt(bytes, password, salt));
                    // If encryption throws, the empty catch below swallows it and the previously
                    // stored value stays as it was.
                    SetServerSettingValue("LinuxAdapter", base64);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// All three TLS flags default to true when their settings are absent.
        /// </summary>
        public bool AllowTLS10
        {
            get { return GetServerSettingValue("AllowTLS10", true); }
            set { SetServerSettingValue("AllowTLS10", value); }
        }

        public bool AllowTLS11
        {
            get { return GetServerSettingValue("AllowTLS11", true); }
            set { SetServerSettingValue("AllowTLS11", value); }
        }

        public bool AllowTLS12
        {
            get { return GetServerSettingValue("AllowTLS12", true); }
            set { SetServerSettingValue("AllowTLS12", value); }
        }
        #endregion Security

        #region Client Applications

        public bool ShowClientLicences
        {
            get { return GetServerSettingValue("ShowClientLicences", true); }
            set { SetServerSettingValue("ShowClientLicences", value); }
        }

        /// <summary>
        /// Read from the string elements inside an XML-serialized ArrayOfString under the setting's
        /// value; an absent setting gives an empty array.
        /// </summary>
        public string[] ClientApplicationList
        {
            get { return GetServerSettingArrayValues("ClientApplicationList"); }
            // Replaces the whole list, writing entries in array order.
            set { SetServerSettingArrayValues("ClientApplicationList", value); }
        }

        #endregion Client Applications

        #region External Interfaces

        public bool EmailSSL
        {
            get { return GetServerSettingValue("EmailSSL", false); }
            set { SetServerSettingValue("EmailSSL", value); }
        }

        public bool AlertServerEnable
        {
            get { return GetServerSettingValue("AlertServerEnable", false); }
            set { SetServerSettingValue("AlertServerEnable", value); }
        }

        public string AlertServerHost
        {
            get { return GetServerSettingValue("AlertServerHost", "localhost"); }
            set { SetServerSettingValue("AlertServerHost", value); }
        }

        public int AlertServerPort
        {
            get { return GetServerSettingValue("AlertServerPort", 4499); }
            set { SetServerSettingValue("AlertServerPort", value); }
        }

        public int AlertServerTimeout
        {
            get { return GetServerSettingValue("AlertServerTimeout", 10); }
            set { SetServerSettingValue("AlertServerTimeout", value); }
        }
        public bool GPSForwardEnable
        {
            get { return GetServerSettingValue("GPSForwardEnable", false); }
            set { SetServerSettingValue("GPSForwardEnable", value); }
        }

        public string GPSForwardHost
        {
            get { return GetServerSettingValue("GPSForwardHost", "localhost"); }
            set { SetServerSettingValue("GPSForwardHost", value); }
        }

        public int GPSForwardPort
        {
            get { return GetServerSettingValue("GPSForwardPort", 4555); }
            set { SetServerSettingValue("GPSForwardPort", value); }
        }

        public string GPSForwardServerId
        {
            get { return GetServerSettingValue("GPSForwardServerId", "localhost"); }
            set { SetServerSettingValue("GPSForwardServerId", value); }
        }

        /// <summary>
        /// Free text with a default of "None"; nothing here limits it to particular mode names.
        /// </summary>
        public string ServerMode
        {
            get { return GetServerSettingValue("ServerMode", "None"); }
            set { SetServerSettingValue("ServerMode", value); }
        }

        public int ServerModeUdpPort
        {
            get { return GetServerSettingValue("ServerModeUdpPort", 44444); }
            set { SetServerSettingValue("ServerModeUdpPort", value); }
        }

        public bool SentinelEnable
        {
            get { return GetServerSettingValue("SentinelEnable", false); }
            set { SetServerSettingValue("SentinelEnable", value); }
        }

        public string SentinelServerId
        {
            get { return GetServerSettingValue("SentinelServerId", "localhost"); }
            set { SetServerSettingValue("SentinelServerId", value); }
        }

        public string SentinelHost1
        {
            get { return GetServerSettingValue("SentinelHost1", "127.0.0.1"); }
            set { SetServerSettingValue("SentinelHost1", value); }
        }

        public int SentinelPort1
        {
            get { return GetServerSettingValue("SentinelPort1", 80); }
            set { SetServerSettingValue("SentinelPort1", value); }
        }

        /// <summary>
        /// Unlike SentinelHost1, this defaults to an empty string, so an unset second host reads as
        /// "".
        /// </summary>
        public string SentinelHost2
        {
            get { return GetServerSettingValue("SentinelHost2", ""); }
            set { SetServerSettingValue("SentinelHost2", value); }
        }

        public int SentinelPort2
        {
            get { return GetServerSettingValue("SentinelPort2", 80); }
            set { SetServerSettingValue("SentinelPort2", value); }
        }

        public int SentinelGPSInterval
        {
            get { return GetServerSettingValue("SentinelGPSInterval", 60); }
            set { SetServerSettingValue("SentinelGPSInterval", value); }
        }

        public bool GPS2TCPEnable
        {
            get { return GetServerSettingValue("GPS2TCPEnable", false); }
            set { SetServerSettingValue("GPS2TCPEnable", value); }
        }

        public bool TitanEnable
        {
            get { return GetServerSettingValue("TitanEnable", false); }
            set { SetServerSettingValue("TitanEnable", value); }
        }

        public int TitanPort
        {
            get { return GetServerSettingValue("TitanPort", 44445); }
            set { SetServerSettingValue("TitanPort", value); }
        }

        public bool IcomplyEnable
        {
            get { return GetServerSettingValue("IcomplyEnable", false); }
            set { SetServerSettingValue("IcomplyEnable", value); }
        }

        public string IcomplyServerId
        {
            get { return GetServerSettingValue("IcomplyServerId", "localhost"); }
            set { SetServerSettingValue("IcomplyServerId", value); }
        }

        public string IcomplyHost
        {
            get { return GetServerSettingValue("IcomplyHost", "127.0.0.1"); }
            set { SetServerSettingValue("IcomplyHost", value); }
        }

        public int IcomplyPort
        {
            get { return GetServerSettingValue("IcomplyPort", 12000); }
            set { SetServerSettingValue("IcomplyPort", value); }
        }
        #endregion External Interfaces

        #region Replication

        public bool ReplicationActive
        {
            get { return GetServerSettingValue("ReplicationActive", false); }
            set { SetServerSettingValue("ReplicationActive", value); }
        }

        public int WCFBindingAddressPort
        {
            get { return GetServerSettingValue("WCFBindingAddressPort", 8060); }
            set { SetServerSettingValue("WCFBindingAddressPort", value); }
        }

        public int ServerBroadcastPort
        {
            get { return GetServerSettingValue("ServerBroadcastPort", 8262); }
            set { SetServerSettingValue("ServerBroadcastPort", value); }
        }

        #endregion Replication

        #region VNA

        public bool IsLogonRequired
        {
            get { return GetServerSettingValue("IsLogonRequired", true); }
            set { SetServerSettingValue("IsLogonRequired", value); }
        }

        public bool VProxyMulticastEnabled
        {
            get { return GetServerSettingValue("VProxyMulticastEnabled", false); }
            set { SetServerSettingValue("VProxyMulticastEnabled", value); }
        }

        public string VProxyMulticastAddress
        {
            get { return GetServerSettingValue("VProxyMulticastAddress", "239.1.2.3"); }
            set { SetServerSettingValue("VProxyMulticastAddress", value); }
        }

        public int VProxyMulticastPort
        {
            get { return GetServerSettingValue("VProxyMulticastPort", 4444); }
            set { SetServerSettingValue("VProxyMulticastPort", value); }
        }
        #endregion VNA

        #region Telnet Interface

        public bool TelnetEnabled
        {
            get { return GetServerSettingValue("TelnetEnabled", false); }
            set { SetServerSettingValue("TelnetEnabled", value); }
        }

        public int TelnetPort
        {
            get { return GetServerSettingValue("TelnetPort", 23); }
            set { SetServerSettingValue("TelnetPort", value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [telnet authentication].
        /// </summary>
        /// <value>
        /// <c>true</c> if [telnet authentication]; otherwise, <c>false</c>.
        /// </value>
        public bool TelnetAuth
        {
            get { return GetServerSettingValue("TelnetAuth", false); }
            set { SetServerSettingValue("TelnetAuth", value); }
        }

        #endregion

        #region StreamEvents

        /// <summary>
        /// Gets the stream event list.
        /// </summary>
        /// <param name="base64">The base64.</param>
        /// <returns></returns>
        public BindingList<StreamEvent> GetStreamEventList(string base64)
        {
            // Returned unchanged if anything below fails, so bad input yields an empty list rather
            // than an exception.
            BindingList<StreamEvent> list = new BindingList<StreamEvent>();
            try
            {
                // A null or non-Base64 argument throws here, and the method then returns the empty
                // list.
                byte[] data = Convert.FromBase64String(base64);
                MemoryStream stream = new MemoryStream();
                // The binder limits which types Deserialize may create. Only this reader sets one,
                // since serializing does not look types up by name.
                BinaryFormatter formatter = new BinaryFormatter { Binder = new StreamEventListBinder() };
                // The bytes are written first and the position is then rewound to 0, because
                // Deserialize reads from the stream's current position.
                stream.Write(data, 0, data.Length);
                stream.Seek(0, SeekOrigin.Begin);
                // A stream that names any type outside the binder's list raises
                // SerializationException; the empty catch turns that into an empty list as well.
                list = (BindingList<StreamEvent>) formatter.Deserialize(stream);
            }
            catch (Exception)
            {
            }
            return list;
        }

        /// <summary>
        /// Lets the formatter make only the types of a stream event list, so that a StreamEvents value
        /// edited in the configuration file can make no other object.
        /// </summary>
        private class StreamEventListBinder : SerializationBinder
        {
            /// <summary>
            /// BindingList&lt;T&gt; keeps its items in an inner List&lt;T&gt;, which the formatter
            /// must also create, so both collection types are listed. Any other type named in the
            /// stream is refused, and a list holding such a type loads as empty.
            /// </summary>
            private static readonly Type[] _allowed = { typeof(BindingList<StreamEvent>), typeof(List<StreamEvent>), typeof(StreamEvent), typeof(TriggeredEventTypes) };

            public override Type BindToType(string assemblyName, string typeName)
            {
                // Rebuilds an assembly-qualified name from the two parts. Type.GetType returns
                // null when it cannot resolve the name, and null is not in the array, so
                // unresolvable names are refused too.
                Type type = Type.GetType(string.Format("{0}, {1}", typeName, assemblyName));
                if (!_allowed.Contains(type))
                {
                    throw new SerializationException("Not a stream event list type: " + typeName);
                }
                return type;
            }
        }

        /// <summary>
        /// Gets the base64 string from stream event list.
        /// </summary>
        /// <param name="list">The list.</param>
        /// <returns></returns>
        public string GetBase64StringFromStreamEventList(BindingList<StreamEvent> list)
        {
            try
            {
                // On any failure the method returns "" instead of throwing.
                BinaryFormatter formatter = new BinaryFormatter();
                MemoryStream stream = new MemoryStream();
                formatter.Serialize(stream, list);
                // ToArray copies the whole buffer regardless of the stream position, so no rewind
                // is needed before encoding.
                return Convert.ToBase64String(stream.ToArray());
            }
            catch (Exception)
            {
            }
            return "";
        }

        /// <summary>
        /// Gets or sets the stream events.
        /// </summary>
        /// <value>
        /// The stream events.
        /// </value>
        public string StreamEvents
        {
            // Returns the raw Base64 text. Callers decode it with GetStreamEventList and produce
            // it with GetBase64StringFromStreamEventList.
            get
            {
                BindingList<StreamEvent> list = new BindingList<StreamEvent>();
                try
                {
                    return GetServerSettingValue("StreamEvents", "");
                }
                catch (Exception)
                {
                }
                return "";
            }
            set
            {
                try
                {                    
                    // Setting null or "" empties the value element through the string writer.
                    SetServerSettingValue("StreamEvents", value);
                }
                catch (Exception)
                {
                }
            }
        }
        #endregion StreamEvents
        #endregion Server Settings

        #region Writer

        /// <summary>
        /// Nothing reaches disk until this runs; every property setter only changes the in-memory
        /// document.
        /// </summary>
        public void Save()
        {
            XmlWriterSettings settings = new XmlWriterSettings()
                {
                    Indent = true,                    
                };
            // XmlWriter.Create opens the file for writing at this point, replacing its contents
            // with what the document then writes.
            using (var writer = XmlWriter.Create(_path, settings))
            {
                // Runs inside the using block but before Save, so the WCF client section is part
                // of what gets written.
                CheckServiceModelSettingsExist();
                _xmlDocument.Save(writer);
            }
        }
        #endregion Writer

        #region Helpers

        /// <summary>
        /// A missing element or empty text keeps the default; otherwise bool.TryParse decides,
        /// accepting "True", "false" and other casings.
        /// </summary>
        private bool GetServerSettingValue(string settingName, bool defaultValue)
        {
            bool result = defaultValue;
            XmlNode node = GetServerSettingValueNode(settingName);
            if (node != null && !string.IsNullOrEmpty(node.InnerText))
                bool.TryParse(node.InnerText, out result);
            return result;
        }

        /// <summary>
        /// Reader for the SocketType properties.
        /// </summary>
        private SocketType GetServerSettingValue(string settingName, SocketType defaultValue)
        {
            SocketType result = defaultValue;
            XmlNode node = GetServerSettingValueNode(settingName);
            // Enum.IsDefined with a string matches member names exactly. Text such as "1" or a
            // name in the wrong case is not defined, so the default is kept, and Enum.Parse is
            // never reached with text it would reject.
            if (node != null && !string.IsNullOrEmpty(node.InnerText) && Enum.IsDefined(typeof (SocketType), node.InnerText))
                result = (SocketType) Enum.Parse(typeof (SocketType), node.InnerText);
            return result;
        }

        /// <summary>
        /// Same pattern as the bool reader, parsed with int.TryParse, so "4444" reads as 4444.
        /// </summary>
        private int GetServerSettingValue(string settingName, int defaultValue)
        {
            int result = defaultValue;
            XmlNode node = GetServerSettingValueNode(settingName);
            if (node != null && !string.IsNullOrEmpty(node.InnerText))
                int.TryParse(node.InnerText, out result);
            return result;
        }

        /// <summary>
        /// Same pattern for unsigned values; MaxDailyEmailsPerStream is its only caller.
        /// </summary>
        private uint GetServerSettingValue(string settingName, uint defaultValue)
        {
            uint result = defaultValue;
            XmlNode node = GetServerSettingValueNode(settingName);
            if (node != null && !string.IsNullOrEmpty(node.InnerText))
                uint.TryParse(node.InnerText, out result);
            return result;
        }

        /// <summary>
        /// Collects the InnerText of each matched string element in document order; no match gives
        /// an empty array.
        /// </summary>
        private string[] GetServerSettingArrayValues(string settingName)
        {
            List<string> result = new List<string>();
            foreach (XmlNode node in GetServerSettingArrayValueNodes(settingName))
            {
                result.Add(node.InnerText);
            }
            return result.ToArray();
        }

        private XmlNodeList GetServerSettingArrayValueNodes(string settingName)
        {
            // The setting name is placed into the XPath unescaped, so it must not contain a single
            // quote; all callers pass fixed names.
            return ServerSettingsNode.SelectNodes(string.Format("setting[@name='{0}']/value/ArrayOfString/string", settingName));
        }

        /// <summary>
        /// Ensures the setting, value and ArrayOfString elements exist, then replaces the string
        /// children with one element per entry. An empty array leaves an empty ArrayOfString.
        /// </summary>
        private void SetServerSettingArrayValues(string settingName, string[] values)
        {
            XmlNode arrayNode = CreateServerSettingArrayNode(settingName);
            // SelectNodes returns a lazily evaluated list, so it is copied before children are removed.
            foreach (XmlNode childNode in arrayNode.SelectNodes("string").Cast<XmlNode>().ToList())
            {
                arrayNode.RemoveChild(childNode);
            }
            foreach (string text in values)
            {
                XmlNode node = _xmlDocument.CreateElement("string");
                node.InnerText = text;
                arrayNode.AppendChild(node);
            }
        }

        /// <summary>
        /// Unlike the typed readers, an existing but empty value element returns "" and not the
        /// default.
        /// </summary>
        private string GetServerSettingValue(string settingName, string defaultValue)
        {
            string result = defaultValue;
            XmlNode node = GetServerSettingValueNode(settingName);
            if (node != null)
                result = node.InnerText;
            return result;
        }

        /// <summary>
        /// Finds the value child of the setting whose name attribute matches, or returns null when
        /// either is missing. All scalar readers share this lookup.
        /// </summary>
        private XmlNode GetServerSettingValueNode(string settingName)
        {
            return ServerSettingsNode.SelectSingleNode(string.Format("setting[@name='{0}']/value", settingName));
        }

        /// <summary>
        /// Reads an attribute of the smtp element; looking it up creates the system.net element
        /// path first if needed.
        /// </summary>
        private string GetSMTPAttributeValue(string attributeName, string defaultValue)
        {
            string result = defaultValue;
            XmlAttribute atttribute = GetSMTPAttribute(attributeName);
            if (atttribute != null)
                result = atttribute.InnerText;
            return result;
        }

        /// <summary>
        /// An absent or empty attribute keeps the default; e.g. with no port attribute the result
        /// is 25.
        /// </summary>
        private int GetSMTPNetworkAttributeValue(string attributeName, int defaultValue)
        {
            int result = defaultValue;
            XmlNode node = GetSMTPNetworkAttribute(attributeName);
            if (node != null && !string.IsNullOrEmpty(node.InnerText))
                int.TryParse(node.InnerText, out result);
            return result;
        }

        private string GetSMTPNetworkAttributeValue(string attributeName, string defaultValue)
        {
            string result = defaultValue;
            XmlAttribute attribute = GetSMTPNetworkAttribute(attributeName);
            if (attribute != null)
                result = attribute.InnerText;
            return result;
        }

        private XmlAttribute GetSMTPAttribute(string attributeName)
        {
            return (XmlAttribute) CreateSMTPNode().SelectSingleNode(string.Format("@{0}", attributeName));
        }

        private XmlAttribute GetSMTPNetworkAttribute(string attributeName)
        {
            return
                (XmlAttribute) CreateSMTPNetworkNode().SelectSingleNode(string.Format("@{0}", attributeName));
        }

        /// <summary>
        /// Null removes the attribute. Any other value, the empty string included, creates the
        /// attribute if needed and sets its text. EmailFrom is the only caller.
        /// </summary>
        private void SetSMTPAttributeValue(string attributeName, string value)
        {
            XmlAttribute attribute = GetSMTPAttribute(attributeName);

            // remove the attribute
            if (value == null)
            {
                if (attribute != null)
                {
                    attribute.OwnerElement.Attributes.Remove(attribute);
                }
            }
            // add or update the attribute
            else
            {
                // ensure that the attribute exists
                if (attribute == null)
                {
                    attribute = CreateSMTPAttribute(attributeName);
                }

                attribute.InnerText = value;
            }
        }

        /// <summary>
        /// Network-level counterpart of the method above, used by the host, port, user and password
        /// properties.
        /// </summary>
        private void SetSMTPNetworkAttributeValue(string attributeName, string value)
        {
            XmlAttribute attribute = GetSMTPNetworkAttribute(attributeName);

            // remove the attribute
            if (value == null)
            {
                if (attribute != null)
                {
                    attribute.OwnerElement.Attributes.Remove(attribute);
                }
            }
                // add or update the attribute
            else
            {
                // ensure that the attribute exists
                if (attribute == null)
                {
                    attribute = CreateSMTPNetworkAttribute(attributeName);
                }

                attribute.InnerText = value;
            }
        }

        /// <summary>
        /// Writes "True" or "False", text the bool reader parses back to the same value.
        /// </summary>
        private void SetServerSettingValue(string settingName, bool value)
        {
            SetServerSettingValue(settingName, value ? "True" : "False");
        }

        private void SetServerSettingValue(string settingName, SocketType value)
        {
            SetServerSettingValue(settingName, value.ToString());
        }

        private void SetServerSettingValue(string settingName, int value)
        {
            SetServerSettingValue(settingName, value.ToString());
        }

        private void SetServerSettingValue(string settingName, uint value)
        {
            SetServerSettingValue(settingName, value.ToString());
        }

        /// <summary>
        /// Every typed writer ends here. A non-empty value replaces the element's content. Null or
        /// empty calls RemoveAll, which strips the value element's children and attributes but
        /// keeps the element. After that, string readers return "" while typed readers fall back to
        /// their defaults.
        /// </summary>
        private void SetServerSettingValue(string settingName, string value)
        {
            XmlNode node = CreateServerSettingValueNode(settingName);
            if (!string.IsNullOrEmpty(value))
            {
                node.InnerText = value;
                return;
            }
            node.RemoveAll();
        }

        /// <summary>
        /// New array settings are created with serializeAs "Xml", whereas scalar settings get
        /// "String".
        /// </summary>
        private XmlNode CreateServerSettingArrayNode(string settingName)
        {
            XmlNode settingNode = CreateServerSettingNode(settingName, "Xml");
            XmlNode valueNode = settingNode.SelectSingleNode("value");
            if (valueNode == null)
            {
                valueNode = _xmlDocument.CreateElement("value");
                valueNode = settingNode.AppendChild(valueNode);
            }
            XmlNode arrayNode = valueNode.SelectSingleNode("ArrayOfString");
            if (arrayNode == null)
            {
                arrayNode = _xmlDocument.CreateElement("ArrayOfString");

                // The xmlns:xsi and xmlns:xsd declarations match the shape XmlSerializer writes
                // for a string array. They are added only when the ArrayOfString element is newly
                // created.
                XmlAttribute xsiAttribute = _xmlDocument.CreateAttribute("xmlns:xsi");
                xsiAttribute.InnerText = "http://www.w3.org/2001/XMLSchema-instance";
                arrayNode.Attributes.Append(xsiAttribute);

                XmlAttribute xsdAttribute = _xmlDocument.CreateAttribute("xmlns:xsd");
                xsdAttribute.InnerText = "http://www.w3.org/2001/XMLSchema";
                arrayNode.Attributes.Append(xsdAttribute);

                arrayNode = valueNode.AppendChild(arrayNode);
            }
            return arrayNode;
        }

        private XmlNode CreateServerSettingValueNode(string settingName)
        {
            return CreateServerSettingValueNode(settingName, "String");
        }

        /// <summary>
        /// Creates the setting element if needed, then its value child. An existing setting keeps
        /// its own serializeAs, whatever is passed in.
        /// </summary>
        private XmlNode CreateServerSettingValueNode(string settingName, string serializeAsValue)
        {
            XmlNode settingNode = CreateServerSettingNode(settingName, serializeAsValue);
            XmlNode valueNode = settingNode.SelectSingleNode("value");
            if (valueNode == null)
            {
                valueNode = _xmlDocument.CreateElement("value");
                valueNode = settingNode.AppendChild(valueNode);
            }
            return valueNode;
        }

        private XmlNode CreateServerSettingNode(string settingName)
        {
            return CreateServerSettingNode(settingName, "String");
        }

        /// <summary>
        /// Finds the setting by name, or appends a new one with name and serializeAs attributes at
        /// the end of the settings section.
        /// </summary>
        private XmlNode CreateServerSettingNode(string settingName, string serializeAsValue)
        {
            XmlNode settingNode =
                ServerSettingsNode.SelectSingleNode(string.Format("setting[@name='{0}']", settingName));
            if (settingNode == null)
            {
                settingNode = _xmlDocument.CreateElement("setting");

                XmlAttribute nameAttribute = _xmlDocument.CreateAttribute("name");
                nameAttribute.InnerText = settingName;
                settingNode.Attributes.Append(nameAttribute);

                XmlAttribute serializeAsAttribute = _xmlDocument.CreateAttribute("serializeAs");
                serializeAsAttribute.InnerText = serializeAsValue;
                settingNode.Attributes.Append(serializeAsAttribute);

                // AppendChild returns the appended node, so the variable still refers to the
                // element now in the tree.
                settingNode = ServerSettingsNode.AppendChild(settingNode);
            }
            return settingNode;
        }

        /// <summary>
        /// Walks system.net, mailSettings and smtp under the root element, creating each one that
        /// is missing. Every SMTP read and write goes through here, so reading alone can add these
        /// elements.
        /// </summary>
        private XmlNode CreateSMTPNode()
        {
            XmlNode smtpServicesNode = _xmlDocument.DocumentElement.SelectSingleNode("system.net");
            if (smtpServicesNode == null)
            {
                smtpServicesNode = _xmlDocument.CreateElement("system.net");
                smtpServicesNode = _xmlDocument.DocumentElement.AppendChild(smtpServicesNode);
            }
            XmlNode mailSettingsNode = smtpServicesNode.SelectSingleNode("mailSettings");
            if (mailSettingsNode == null)
            {
                mailSettingsNode = _xmlDocument.CreateElement("mailSettings");
                mailSettingsNode = smtpServicesNode.AppendChild(mailSettingsNode);
            }
            XmlNode smtpNode = mailSettingsNode.SelectSingleNode("smtp");
            if (smtpNode == null)
            {
                smtpNode = _xmlDocument.CreateElement("smtp");
                smtpNode = mailSettingsNode.AppendChild(smtpNode);
            }
            return smtpNode;
        }

        /// <summary>
        /// Adds the network element beneath smtp when missing, after CreateSMTPNode has ensured the
        /// path above it.
        /// </summary>
        private XmlNode CreateSMTPNetworkNode()
        {
            XmlNode smtpNode = CreateSMTPNode();
            XmlNode smtpNetworkNode = smtpNode.SelectSingleNode("network");
            if (smtpNetworkNode == null)
            {
                smtpNetworkNode = _xmlDocument.CreateElement("network");
                smtpNetworkNode = smtpNode.AppendChild(smtpNetworkNode);
            }
            return smtpNetworkNode;
        }

        /// <summary>
        /// Called only after the setter's lookup found nothing. The repeated lookup inside makes it
        /// return an existing attribute rather than add a duplicate.
        /// </summary>
        private XmlAttribute CreateSMTPAttribute(string attributeName)
        {
            XmlNode node = CreateSMTPNode();
            XmlAttribute attribute = (XmlAttribute) node.SelectSingleNode(string.Format("@{0}", attributeName));
            if (attribute == null)
            {
                attribute = _xmlDocument.CreateAttribute(attributeName);
                attribute = node.Attributes.Append(attribute);
            }
            return attribute;
        }

        private XmlAttribute CreateSMTPNetworkAttribute(string attributeName)
        {
            XmlNode node = CreateSMTPNetworkNode();
            XmlAttribute attribute = (XmlAttribute) node.SelectSingleNode(string.Format("@{0}", attributeName));
            if (attribute == null)
            {
                attribute = _xmlDocument.CreateAttribute(attributeName);
                attribute = node.Attributes.Append(attribute);
            }
            return attribute;
        }

        /// <summary>
        /// Ensures system.serviceModel holds a basicHttpBinding named
        /// BasicHttpBinding_IEventProcessor and a client endpoint of the same name that uses it.
        /// Each piece is added only when missing, so existing entries are left unchanged even if
        /// their values differ from these.
        /// </summary>
        private void CheckServiceModelSettingsExist()
        {
            XmlNode serviceModelNode = _xmlDocument.DocumentElement.SelectSingleNode("system.serviceModel");
            if (serviceModelNode == null)
            {
                serviceModelNode = _xmlDocument.CreateElement("system.serviceModel");
                serviceModelNode = _xmlDocument.DocumentElement.AppendChild(serviceModelNode);
            }
            XmlNode bindingsNode = serviceModelNode.SelectSingleNode("bindings");
            if (bindingsNode == null)
            {
                bindingsNode = _xmlDocument.CreateElement("bindings");
                bindingsNode = serviceModelNode.AppendChild(bindingsNode);
            }
            XmlNode basicHttpBindingNode = bindingsNode.SelectSingleNode("basicHttpBinding");
            if (basicHttpBindingNode == null)
            {
                basicHttpBindingNode = _xmlDocument.CreateElement("basicHttpBinding");
                basicHttpBindingNode = bindingsNode.AppendChild(basicHttpBindingNode);
            }
            // Matched by name only; an existing binding with that name is kept as it stands.
            XmlNode basicHttpBindingIEventProcessorNode =
                basicHttpBindingNode.SelectSingleNode("binding[@name='BasicHttpBinding_IEventProcessor']");
            if (basicHttpBindingIEventProcessorNode == null)
            {
                basicHttpBindingIEventProcessorNode = _xmlDocument.CreateElement("binding");

                XmlAttribute nameAttribute = _xmlDocument.CreateAttribute("name");
                nameAttribute.InnerText = "BasicHttpBinding_IEventProcessor";
                basicHttpBindingIEventProcessorNode.Attributes.Append(nameAttribute);

                // Timeouts use the TimeSpan hh:mm:ss form, so "00:01:00" is one minute and
                // "00:10:00" is ten minutes.
                nameAttribute = _xmlDocument.CreateAttribute("closeTimeout");
                nameAttribute.InnerText = "00:01:00";
                basicHttpBindingIEventProcessorNode.Attributes.Append(nameAttribute);

                nameAttribute = _xmlDocument.CreateAttribute("openTimeout");
                nameAttribute.InnerText = "00:01:00";
                basicHttpBindingIEventProcessorNode.Attributes.Append(nameAttribute);

                nameAttribute = _xmlDocument.CreateAttribute("receiveTimeout");
                nameAttribute.InnerText = "00:10:00";
                basicHttpBindingIEventProcessorNode.Attributes.Append(nameAttribute);

                nameAttribute = _xmlDocument.CreateAttribute("sendTimeout");
                nameAttribute.InnerText = "00:01:00";
                basicHttpBindingIEventProcessorNode.Attributes.Append(nameAttribute);

                nameAttribute = _xmlDocument.CreateAttribute("allowCookies");
                nameAttribute.InnerText = "false";
                basicHttpBindingIEventProcessorNode.Attributes.Append(nameAttribute);

                nameAttribute = _xmlDocument.CreateAttribute("bypassProxyOnLocal");
                nameAttribute.InnerText = "false";
                basicHttpBindingIEventProcessorNode.Attributes.Append(nameAttribute);

                nameAttribute = _xmlDocument.CreateAttribute("hostNameComparisonMode");
                nameAttribute.InnerText = "StrongWildcard";
                basicHttpBindingIEventProcessorNode.Attributes.Append(nameAttribute);

                nameAttribute = _xmlDocument.CreateAttribute("maxBufferSize");
                nameAttribute.InnerText = "65536";
                basicHttpBindingIEventProcessorNode.Attributes.Append(nameAttribute);

                nameAttribute = _xmlDocument.CreateAttribute("maxBufferPoolSize");
                nameAttribute.InnerText = "524288";
                basicHttpBindingIEventProcessorNode.Attributes.Append(nameAttribute);

                nameAttribute = _xmlDocument.CreateAttribute("maxReceivedMessageSize");
                nameAttribute.InnerText = "65536";
                basicHttpBindingIEventProcessorNode.Attributes.Append(nameAttribute);

                nameAttribute = _xmlDocument.CreateAttribute("messageEncoding");
                nameAttribute.InnerText = "Text";
                basicHttpBindingIEventProcessorNode.Attributes.Append(nameAttribute);

                nameAttribute = _xmlDocument.CreateAttribute("textEncoding");
                nameAttribute.InnerText = "utf-8";
                basicHttpBindingIEventProcessorNode.Attributes.Append(nameAttribute);

                nameAttribute = _xmlDocument.CreateAttribute("transferMode");
                nameAttribute.InnerText = "Buffered";
                basicHttpBindingIEventProcessorNode.Attributes.Append(nameAttribute);

                nameAttribute = _xmlDocument.CreateAttribute("useDefaultWebProxy");
                nameAttribute.InnerText = "true";
                basicHttpBindingIEventProcessorNode.Attributes.Append(nameAttribute);

                // readerQuotas and security are built as children of the new binding before the
                // binding itself is attached.
                XmlNode readerQuotasNode = _xmlDocument.CreateElement("readerQuotas");

                nameAttribute = _xmlDocument.CreateAttribute("maxDepth");
                nameAttribute.InnerText = "32";
                readerQuotasNode.Attributes.Append(nameAttribute);

                nameAttribute = _xmlDocument.CreateAttribute("maxStringContentLength");
                nameAttribute.InnerText = "8192";
                readerQuotasNode.Attributes.Append(nameAttribute);

                nameAttribute = _xmlDocument.CreateAttribute("maxArrayLength");
                nameAttribute.InnerText = "16384";
                readerQuotasNode.Attributes.Append(nameAttribute);

                nameAttribute = _xmlDocument.CreateAttribute("maxBytesPerRead");
                nameAttribute.InnerText = "4096";
                readerQuotasNode.Attributes.Append(nameAttribute);

                nameAttribute = _xmlDocument.CreateAttribute("maxNameTableCharCount");
                nameAttribute.InnerText = "16384";
                readerQuotasNode.Attributes.Append(nameAttribute);

                readerQuotasNode = basicHttpBindingIEventProcessorNode.AppendChild(readerQuotasNode);

                XmlNode securityNode = _xmlDocument.CreateElement("security");

                nameAttribute = _xmlDocument.CreateAttribute("mode");
                nameAttribute.InnerText = "None";
                securityNode.Attributes.Append(nameAttribute);

                XmlNode transportNode = _xmlDocument.CreateElement("transport");

                nameAttribute = _xmlDocument.CreateAttribute("clientCredentialType");
                nameAttribute.InnerText = "None";
                transportNode.Attributes.Append(nameAttribute);

                nameAttribute = _xmlDocument.CreateAttribute("proxyCredentialType");
                nameAttribute.InnerText = "None";
                transportNode.Attributes.Append(nameAttribute);

                nameAttribute = _xmlDocument.CreateAttribute("realm");
                nameAttribute.InnerText = "";
                transportNode.Attributes.Append(nameAttribute);

                transportNode = securityNode.AppendChild(transportNode);

                XmlNode messageNode = _xmlDocument.CreateElement("message");

                nameAttribute = _xmlDocument.CreateAttribute("clientCredentialType");
                nameAttribute.InnerText = "UserName";
                messageNode.Attributes.Append(nameAttribute);

                nameAttribute = _xmlDocument.CreateAttribute("algorithmSuite");
                nameAttribute.InnerText = "Default";
                messageNode.Attributes.Append(nameAttribute);

                messageNode = securityNode.AppendChild(messageNode);

                securityNode = basicHttpBindingIEventProcessorNode.AppendChild(securityNode);

                // The binding is attached last, once all its attributes and children are in place.
                basicHttpBindingIEventProcessorNode = basicHttpBindingNode.AppendChild(basicHttpBindingIEventProcessorNode);

            }
            XmlNode clientNode = serviceModelNode.SelectSingleNode("client");
            if (clientNode == null)
            {
                clientNode = _xmlDocument.CreateElement("client");
                clientNode = serviceModelNode.AppendChild(clientNode);
            }
            // The endpoint lookup is independent of the binding; if only one of the two exists,
            // just the missing one is added.
            XmlNode IEventProcessorNode =
                clientNode.SelectSingleNode("endpoint[@name='BasicHttpBinding_IEventProcessor']");
            if (IEventProcessorNode == null)
            {
                IEventProcessorNode = _xmlDocument.CreateElement("endpoint");

                XmlAttribute nameAttribute = _xmlDocument.CreateAttribute("address");
                nameAttribute.InnerText = "http://eventprocessor.demo.example:50030/XMLEventProcessor/Service/EventProcessor";
                IEventProcessorNode.Attributes.Append(nameAttribute);

                nameAttribute = _xmlDocument.CreateAttribute("binding");
                nameAttribute.InnerText = "basicHttpBinding";
                IEventProcessorNode.Attributes.Append(nameAttribute);

                // bindingConfiguration must equal the binding's name attribute above, so that the
                // endpoint picks up those binding settings.
                nameAttribute = _xmlDocument.CreateAttribute("bindingConfiguration");
                nameAttribute.InnerText = "BasicHttpBinding_IEventProcessor";
                IEventProcessorNode.Attributes.Append(nameAttribute);

                nameAttribute = _xmlDocument.CreateAttribute("contract");
                nameAttribute.InnerText = "Sentinel.IEventProcessor";
                IEventProcessorNode.Attributes.Append(nameAttribute);

                nameAttribute = _xmlDocument.CreateAttribute("name");
                nameAttribute.InnerText = "BasicHttpBinding_IEventProcessor";
                IEventProcessorNode.Attributes.Append(nameAttribute);

                IEventProcessorNode = clientNode.AppendChild(IEventProcessorNode);
            }
        }

        #endregion Helpers
    }
}
