/*
 * Holds one configured stream's identity, settings, licence data and run state, and converts it to
 * and from a <stream> XML element. Create parses the element into a V264LiveStream, and WriteXml
 * writes the same fields back followed by whatever the derived class adds through WriteXmlEx, so a
 * field added to one must also be added to the other. State changes go through the StreamState
 * setter, which swaps the value under _objectLock and raises StreamStateChange outside it; Start
 * sets Running and then reapplies the configured recording flag. Derived classes implement the
 * encoder and player messaging and use SentToStreamingConnectionsIf and the per-day-capped
 * SendNotificationEmail.
 */
using System;
using System.Xml;
using Melledor.StreamingServer.CommsMessages;
using Melledor.StreamingServer.CommsMessages.PassThrough;
using Melledor.StreamingServer.CommsMessages.PTT;
using Melledor.StreamingServer.Events;
using Melledor.StreamingServer.V264;

namespace Melledor.StreamingServer
{
    /// <summary>
    /// A configured stream: its identity, its settings, its licence and its running state. The
    /// encoder and player work is done by the derived class (V264LiveStream).
    /// </summary>
    internal abstract class Stream
    {
        /// <summary>
        /// Guards the state swap, the daily mail counters and the whole XML write, so these never
        /// interleave on one stream.
        /// </summary>
        private object _objectLock = new object();
        private string _guid;
        private StreamState _streamState = StreamState.NotRunning;
        /// <summary>
        /// The recording flag as configured or as last set; it is persisted by WriteXml and
        /// reapplied by every Start.
        /// </summary>
        private bool _isRecording;

        /// <summary>
        /// The empty delegate means the event always has at least one handler, so StreamState can
        /// raise it without a null check.
        /// </summary>
        public event StreamStateChangeEventHandler StreamStateChange = delegate { };

        protected Stream(string guid, string name, bool secureConnectionOnly, string notificationEmails, bool notifyEncoderConnections, bool notifyEncoderAlarms,
            bool enableOutputs, int gps2TcpPort, string vproxyAddress, int vproxyPort, EncoderLicenceType encoderLicenceType, bool isPoolLicence,
            bool isRecording, EncoderEvents encoderEvents, string mobileApplictionConfigXml, bool luiLicenced, bool luiLicencedRevoked)
        {
            _guid = guid;
            Name = name;
            SecureConnectionOnly = secureConnectionOnly;
            // Null strings become empty here, so WriteXml and the IsNullOrEmpty check in
            // SendNotificationEmail always receive a string; VproxyAddress and
            // MobileApplictionConfigXml below are treated the same way.
            NotificationEmails = notificationEmails ?? string.Empty;
            NotifyEncoderConnections = notifyEncoderConnections;
            NotifyEncoderAlarms = notifyEncoderAlarms;
            EnableOutputs = enableOutputs;
            GPS2TCPPort = gps2TcpPort;
            VproxyAddress = vproxyAddress ?? string.Empty;
            VproxyPort = vproxyPort;
            EncoderLicenceType = encoderLicenceType;
            IsPoolLicence = isPoolLicence;
            _isRecording = isRecording;
            EncoderEvents = encoderEvents ?? new EncoderEvents();
            MobileApplictionConfigXml = mobileApplictionConfigXml ?? string.Empty;
            LUI_Licenced = luiLicenced;
            LUI_LicencedRevoked = luiLicencedRevoked;
            // Not a constructor argument; Create fills it in after construction from the
            // encodermachineid element.
            EncoderMachineID = string.Empty;
            LastStoredEncoderIPAddress = string.Empty;
        }

        #region Identity and settings

        public string Guid
        {
            get { return _guid; }
        }

        /// <summary>
        /// Replaces the id that Guid returns and that WriteXml writes as the id attribute.
        /// </summary>
        public void SetGuid(string guid)
        {
            _guid = guid;
        }

        public string Name { get; private set; }
        public bool SecureConnectionOnly { get; private set; }
        public string NotificationEmails { get; private set; }
        public bool NotifyEncoderConnections { get; private set; }
        public bool NotifyEncoderAlarms { get; private set; }
        public bool EnableOutputs { get; private set; }
        public int GPS2TCPPort { get; private set; }
        public string VproxyAddress { get; private set; }
        public int VproxyPort { get; private set; }
        public EncoderEvents EncoderEvents { get; private set; }
        public string MobileApplictionConfigXml { get; private set; }

        /// <summary>
        /// The runtime values from here to EncryptionStatus have public setters and are not written
        /// by WriteXml, so they do not survive a save and reload through Create.
        /// </summary>
        public DateTime LastConnected { get; set; }
        public string LastStoredEncoderIPAddress { get; set; }

        public bool SupportsSnapshot { get; set; }
        public bool SuportsSignalStrength { get; set; }
        public string PublicKeyFileName { get; set; }
        public string EncryptionKeyID { get; set; }
        public string EncryptionKeyIdentity { get; set; }
        public EncryptionStatusEnum EncryptionStatus { get; set; }

        #endregion

        #region Licence

        public EncoderLicenceType EncoderLicenceType { get; private set; }
        public bool IsPoolLicence { get; private set; }
        public bool LUI_Licenced { get; private set; }
        public bool LUI_LicencedRevoked { get; private set; }
        /// <summary>
        /// Not a constructor argument; Create restores it through
        /// UpdateLUI_LicenceHasBeenSentTurnedOn and WriteXml persists it.
        /// </summary>
        public bool LUI_LicenceHasBeenSentTurnedOn { get; private set; }
        public string EncoderMachineID { get; private set; }

        public void UpdateEncoderLicenceType(EncoderLicenceType encoderLicenceType)
        {
            EncoderLicenceType = encoderLicenceType;
        }

        public void UpdateEncoderMachineID(string encoderMachineID)
        {
            // Null becomes empty, keeping WriteXml's encodermachineid element text non-null.
            EncoderMachineID = encoderMachineID ?? string.Empty;
        }

        public void UpdateLUI_Licence(bool luiLicenced, bool luiLicencedRevoked)
        {
            LUI_Licenced = luiLicenced;
            LUI_LicencedRevoked = luiLicencedRevoked;
        }

        public void UpdateLUI_LicenceHasBeenSentTurnedOn(bool luiLicenceHasBeenSentTurnedOn)
        {
            LUI_LicenceHasBeenSentTurnedOn = luiLicenceHasBeenSentTurnedOn;
        }

        #endregion

        #region State

        /// <summary>
        /// Setting a different state raises StreamStateChange (new state, then old state).
        /// </summary>
        public StreamState StreamState
        {
            get { return _streamState; }
            set
            {
                // The value captured here is read again inside the lock, so the comparison uses
                // the state that was actually replaced even if another thread changed it in
                // between.
                StreamState oldState = _streamState;
                Globals.MyLock(_objectLock, "_objectLock", () =>
                {
                    oldState = _streamState;
                    _streamState = value;
                });
                // Assigning the current state raises nothing: Running to Running is silent, while
                // Running to NotRunning raises the event once. The event is raised after the lock
                // is released, so handlers run without holding _objectLock.
                if (oldState != value)
                {
                    StreamStateChange(this, value, oldState);
                }
            }
        }

        /// <summary>
        /// Runs the stream (it then accepts its encoder) and applies its configured recording.
        /// </summary>
        public void Start()
        {
            // State is set first, so an overriding Recording setter already sees Running when
            // _isRecording is passed back to it.
            StreamState = StreamState.Running;
            Recording = _isRecording;
        }

        public virtual void Stop()
        {
            // Leaves _isRecording unchanged, so the next Start reapplies the same recording
            // choice.
            StreamState = StreamState.NotRunning;
        }

        /// <summary>
        /// The recording asked for (configured or set since); the derived class applies it.
        /// </summary>
        public virtual bool Recording
        {
            // The base implementation only stores the value. The effect comes from a derived
            // override, and the stored value is what WriteXml persists.
            get { return _isRecording; }
            set { _isRecording = value; }
        }

        #endregion

        #region Messages

        public abstract void SendMessage(Comms_CommsMsg msg);
        public abstract void SendMessage(PlayerConnection playerConnection, Comms_CommsMsg msg);
        public abstract void RequestIntraFrame();
        public abstract void SetEncryptionOnOff(bool isEncryptionOn);
        public abstract void SetEncryptionPublicKey(string filename, byte[] keyfileData);
        public abstract void PTTRequestReceived(PlayerConnection playerConnection, bool start);
        public abstract void PTTDataReceived(PlayerConnection playerConnection, Comms_PTTDataMsg msg);

        /// <summary>
        /// Sends to the players streaming this stream that pass the check (all of them when null).
        /// </summary>
        protected void SentToStreamingConnectionsIf(Comms_CommsMsg msg, User.PermissionCheck permissionCheck)
        {
            // Delegates to the shared connection manager, passing this stream as the source
            // together with the optional permission check.
            PlayerConnectionManager.Instance.SendMessageFromStream(this, msg, true, false, false, permissionCheck);
        }

        /// <summary>
        /// Starts as DateTime's default value, so the first mail always resets the counter for
        /// today.
        /// </summary>
        private DateTime _emailDay;
        private uint _emailsToday;

        /// <summary>
        /// Mails the stream's notification addresses, when it has any, while today's
        /// MaxDailyEmailsPerStream (0: no limit) is not used up; only a mail that is queued counts
        /// against it.
        /// </summary>
        protected void SendNotificationEmail(string subject, string body)
        {
            if (string.IsNullOrEmpty(NotificationEmails))
            {
                return;
            }
            // Read before the lock is taken; 0 disables the cap.
            uint max = Properties.Settings.Default.MaxDailyEmailsPerStream;
            bool allowed = Globals.MyLockToReturn(_objectLock, "_objectLock", () =>
            {
                // On the first mail of a new local day the count restarts at 0, so a stream capped
                // at 3 may send three more mails.
                if (_emailDay != DateTime.Today)
                {
                    _emailDay = DateTime.Today;
                    _emailsToday = 0;
                }
                // Example with max 3: the first three queued mails raise _emailsToday to 3, and a
                // fourth call on the same day returns false and traces a warning instead.
                if (max != 0 && _emailsToday >= max)
                {
                    return false;
                }
                // Queuing happens inside the lock, so two threads cannot both take the last slot.
                // A mail that fails to queue is not counted, yet still returns true, so no cap
                // warning is traced for it.
                if (MailQueue.Send(NotificationEmails, subject, body))
                {
                    _emailsToday++;
                }
                return true;
            });
            if (!allowed)
            {
                Program.Trace(System.Diagnostics.TraceLevel.Warning, "E#({0}) No notification mail: MaxDailyEmailsPerStream reached today", Name);
            }
        }

        protected string SafeEncoderAddress(V264EncoderConnection encoder)
        {
            // A null encoder or a null endpoint gives an empty string instead of throwing.
            return encoder?.IPEndPoint?.ToString() ?? string.Empty;
        }

        #endregion

        #region XML

        /// <summary>
        /// Builds a stream from its &lt;stream&gt; element, as WriteXml writes it. The id attribute
        /// and name are required; other values fall back to their defaults.
        /// </summary>
        public static Stream Create(XmlNode streamNode)
        {
            // SelectSingleNode returns null for a missing id attribute or name element, so either
            // absence throws a NullReferenceException here.
            string guid = streamNode.SelectSingleNode("@id").InnerText;
            string name = streamNode.SelectSingleNode("name").InnerText;

            // Always builds a V264LiveStream. The live/ paths are relative to the stream node, and
            // incomingbufferlen and sibehaviour fall back to 100 and DontCheckBufferWhenOnDemand.
            V264LiveStream stream = new V264LiveStream(guid, name,
                ReadBool(streamNode, "secureconnectiononly"),
                ReadString(streamNode, "notificationemails"),
                ReadBool(streamNode, "notifyencoderconnections"),
                ReadBool(streamNode, "notifyencoderalarms"),
                ReadBool(streamNode, "enableoutputs"),
                ReadInt(streamNode, "gps2tcpport", 0),
                ReadString(streamNode, "vproxyaddress"),
                ReadInt(streamNode, "vproxyport", 0),
                (EncoderLicenceType)ReadInt(streamNode, "encoderlicencetype", (int)EncoderLicenceType.Unrestricted),
                ReadInt(streamNode, "live/incomingbufferlen", 100),
                ReadInt(streamNode, "live/sibehaviour", (int)SIBehaviour.DontCheckBufferWhenOnDemand),
                ReadBool(streamNode, "ispoollicence"),
                ReadBool(streamNode, "recording"),
                new EncoderEvents(),
                ReadString(streamNode, "mobileApplictionConfigXml"),
                ReadBool(streamNode, "luilicenced"),
                ReadBool(streamNode, "luilicencedrevoked"));
            stream.UpdateLUI_LicenceHasBeenSentTurnedOn(ReadBool(streamNode, "luilicencehasbeensentturnedon"));
            stream.UpdateEncoderMachineID(ReadString(streamNode, "encodermachineid"));
            return stream;
        }

        public void WriteXml(XmlTextWriter tw)
        {
            // WriteXmlEx runs inside the lock and before WriteEndElement, so the derived class's
            // elements land inside this <stream> element.
            Globals.MyLock(_objectLock, "_objectLock", () =>
            {
                tw.WriteStartElement("stream");
                tw.WriteAttributeString("id", _guid);
                tw.WriteElementString("name", Name);
                // Booleans are written as "1" or "0", the form that ReadBool reads back.
                tw.WriteElementString("secureconnectiononly", SecureConnectionOnly ? "1" : "0");
                tw.WriteElementString("notificationemails", NotificationEmails);
                tw.WriteElementString("notifyencoderconnections", NotifyEncoderConnections ? "1" : "0");
                tw.WriteElementString("notifyencoderalarms", NotifyEncoderAlarms ? "1" : "0");
                tw.WriteElementString("enableoutputs", EnableOutputs ? "1" : "0");
                tw.WriteElementString("gps2tcpport", GPS2TCPPort.ToString());
                tw.WriteElementString("vproxyaddress", VproxyAddress);
                tw.WriteElementString("vproxyport", VproxyPort.ToString());
                // The licence type is written as its integer value, matching the ReadInt-then-cast
                // in Create.
                tw.WriteElementString("encoderlicencetype", ((int)EncoderLicenceType).ToString());
                tw.WriteElementString("ispoollicence", IsPoolLicence ? "1" : "0");
                tw.WriteElementString("recording", _isRecording ? "1" : "0");
                tw.WriteElementString("mobileApplictionConfigXml", MobileApplictionConfigXml);
                tw.WriteElementString("luilicenced", LUI_Licenced ? "1" : "0");
                tw.WriteElementString("luilicencedrevoked", LUI_LicencedRevoked ? "1" : "0");
                tw.WriteElementString("luilicencehasbeensentturnedon", LUI_LicenceHasBeenSentTurnedOn ? "1" : "0");
                tw.WriteElementString("encodermachineid", EncoderMachineID);
                WriteXmlEx(tw);
                tw.WriteEndElement();
            });
        }

        protected abstract void WriteXmlEx(XmlTextWriter tw);

        private static string ReadString(XmlNode node, string path)
        {
            XmlNode val = node.SelectSingleNode(path);
            // A missing element reads as an empty string, never null.
            return val != null ? val.InnerText : string.Empty;
        }

        private static bool ReadBool(XmlNode node, string path)
        {
            XmlNode val = node.SelectSingleNode(path);
            // Only a missing element or the exact text "0" yields false; "1", as WriteXml writes,
            // and any other text yield true.
            return val != null && val.InnerText != "0";
        }

        private static int ReadInt(XmlNode node, string path, int defaultValue)
        {
            int value;
            XmlNode val = node.SelectSingleNode(path);
            // A missing element or text that is not an integer yields the default; for example,
            // "abc" in gps2tcpport reads as 0.
            return val != null && int.TryParse(val.InnerText, out value) ? value : defaultValue;
        }

        #endregion
    }
}
