/*
 * Represents one user account: its credentials, the stream ids it is authorised for, one dynamic
 * stream id, a super-user flag, a mobile client configuration string, the last connection time and
 * a set of permission flags. One constructor reads all of this from a "user" XML element, filling
 * in defaults when an element is missing. The other takes every value directly. WriteXml writes
 * the same element names back, so its output can be passed to the XML constructor again. Each
 * property accessor and each stream-list edit hands its work as a delegate to a Globals.MyLock
 * helper, and they all pass the same _objectLock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Xml;
using Melledor.StreamingServer.Common;


namespace Melledor.StreamingServer
{
    class User
    {
        /// <summary>
        /// A predicate over a User; UserAllowEventAccess at the end of the class has this signature
        /// and can be used as one.
        /// </summary>
        public delegate bool PermissionCheck(User user);

        private string _guid;
        private string _name;
        private string _password;
        /// <summary>
        /// Stream ids the user is authorised for. AuthenicateForStream compares them ignoring case,
        /// while AddStream, RemoveStream and StreamGuidChanged use exact string equality.
        /// </summary>
        private List<string> _authStreams;
        /// <summary>
        /// A single stream id kept apart from _authStreams. AuthenicateForStream never checks it.
        /// RemoveStream clears it to empty and StreamGuidChanged renames it.
        /// </summary>
        private string _dynamicStream;
        /// <summary>
        /// Stays false unless the XML has an issuperuser element whose text is anything other than
        /// "0".
        /// </summary>
        private bool _isSuperUser;

        /// <summary>
        /// These flags start false. The XML constructor leaves them false when their element is
        /// missing, except recordcontrol, fileencryptioncontrol and remoteservices, which copy
        /// another flag instead.
        /// </summary>
        private bool _allowFileAccess;
        private bool _allowEventAccess;
        private bool _allowFileDelete;
        private bool _allowEventDelete;
        private bool _allowAlarmOutput;
        private bool _allowAudioOutput;
        private bool _allowUserConfiguration;
        private bool _allowAdmin;
        private bool _allowRecordControl;
        private bool _allowEncryptionServices;
        private bool _allowRemoteServices;

        private bool _allowVB1XViewer;
        private bool _allowWebViewer;
        private bool _allowWebAdvancedViewer;

        /// <summary>
        /// The single object passed to every Globals.MyLock call in this class, so all reads and
        /// writes of the fields share one guard.
        /// </summary>
        private object _objectLock = new object();

        /// <summary>
        /// Unlike the flags above, these start true, so a user loaded from XML without these
        /// permission elements keeps them allowed.
        /// </summary>
        private bool _allowPTZ = true;
        private bool _allowProfile = true;
        private bool _allowInput = true;
        private bool _allowLocalRecord = true;
        private bool _allowLocalSnapshot = true;
        /// <summary>
        /// The XML constructor always replaces this value, either from the element or with a
        /// generated default.
        /// </summary>
        private string _mobileApplictionConfigXml = "";
        /// <summary>
        /// DateTime.MinValue means no connection time is known; it is also what a failed parse in
        /// the XML constructor leaves behind.
        /// </summary>
        private DateTime _lastConnected = DateTime.MinValue;
        public User(XmlNode userNode)
        {
            // The id attribute, name, password and dynamicstream are read without a null check. If
            // any is missing, SelectSingleNode returns null and the constructor throws a
            // NullReferenceException.
            _guid = userNode.SelectSingleNode("@id").InnerText;
            _name = userNode.SelectSingleNode("name").InnerText;
            _password = userNode.SelectSingleNode("password").InnerText;

            // When the element is absent, MobileClientConfigHelper builds a default configuration.
            // An element that is present but empty is kept as an empty string.
            XmlNode val = userNode.SelectSingleNode("mobileApplictionConfigXml");

            if (val != null)
            {
                _mobileApplictionConfigXml = val.InnerText;
            }
            else
            {
                // Set up default configuration
                MobileClientConfigHelper configHelper = new MobileClientConfigHelper();
                _mobileApplictionConfigXml = configHelper.GenerateConfigXml();
            }
            val = userNode.SelectSingleNode("issuperuser");
            if (val != null)
            {
                // Each flag in this constructor is true for any text except exactly "0". For
                // example, "1" gives true, "0" gives false, and an empty element also gives true.
                _isSuperUser = (val.InnerText != "0");
            }
            // Entries are added in document order with no duplicate check. A user with no
            // authstreams element gets an empty list rather than null.
            List<string> authstreamList = new List<string>();
            foreach (XmlNode node in userNode.SelectNodes("authstreams/stream"))
            {
                authstreamList.Add(node.InnerText);
            }
            _authStreams = authstreamList;
            _dynamicStream = userNode.SelectSingleNode("dynamicstream").InnerText;

            // ptz, input and profile only override their true defaults when the element exists.
            val = userNode.SelectSingleNode("permissions/ptz");
            if (val != null)
            {
                _allowPTZ = (val.InnerText != "0");
            }

            val = userNode.SelectSingleNode("permissions/input");
            if (val != null)
            {
                _allowInput = (val.InnerText != "0");
            }

            val = userNode.SelectSingleNode("permissions/profile");
            if (val != null)
            {
                _allowProfile = (val.InnerText != "0");
            }


            // From here on, a missing element leaves the flag at false unless an else branch gives
            // a fallback.
            val = userNode.SelectSingleNode("permissions/eventaccess");
            if (val != null)
            {
                _allowEventAccess = (val.InnerText != "0");
            }
            val = userNode.SelectSingleNode("permissions/fileaccess");
            if (val != null)
            {
                _allowFileAccess = (val.InnerText != "0");
            }
            val = userNode.SelectSingleNode("permissions/eventdelete");
            if (val != null)
            {
                _allowEventDelete = (val.InnerText != "0");
            }
            val = userNode.SelectSingleNode("permissions/filedelete");
            if (val != null)
            {
                _allowFileDelete = (val.InnerText != "0");
            }
            val = userNode.SelectSingleNode("permissions/alarmoutput");
            if (val != null)
            {
                _allowAlarmOutput = (val.InnerText != "0");
            }
            val = userNode.SelectSingleNode("permissions/audiooutput");
            if (val != null)
            {
                _allowAudioOutput = (val.InnerText != "0");
            }
            val = userNode.SelectSingleNode("permissions/userconfig");
            if (val != null)
            {
                _allowUserConfiguration = (val.InnerText != "0");
            }
            val = userNode.SelectSingleNode("permissions/admin");
            if (val != null)
            {
                _allowAdmin = (val.InnerText != "0");
            }
            // The fallback copies _allowFileDelete, so filedelete must be parsed before this
            // point. For example, filedelete "1" with no recordcontrol element gives record
            // control true.
            val = userNode.SelectSingleNode("permissions/recordcontrol");
            if (val != null)
            {
                _allowRecordControl = (val.InnerText != "0");
            }
            else
            {
                _allowRecordControl = _allowFileDelete;
            }
            val = userNode.SelectSingleNode("permissions/localrecord");
            if (val != null)
            {
                _allowLocalRecord = (val.InnerText != "0");
            }
            val = userNode.SelectSingleNode("permissions/localsnapshot");
            if (val != null)
            {
                _allowLocalSnapshot = (val.InnerText != "0");
            }

            // The fallback reads _allowAdmin, which is parsed above. Admin "1" with no
            // fileencryptioncontrol element grants encryption services.
            val = userNode.SelectSingleNode("permissions/fileencryptioncontrol");
            if (val != null)
            {
                _allowEncryptionServices = (val.InnerText != "0");
            }
            else
            {
                _allowEncryptionServices = _allowAdmin;
            }
            // Same fallback to the admin flag as for encryption services.
            val = userNode.SelectSingleNode("permissions/remoteservices");
            if (val != null)
            {
                _allowRemoteServices = (val.InnerText != "0");
            }
            else
            {
                _allowRemoteServices = _allowAdmin;
            }
            // The three viewer flags have no fallback and stay false when absent.
            val = userNode.SelectSingleNode("permissions/vb1xviewer");
            if (val != null)
            {
                _allowVB1XViewer = (val.InnerText != "0");
            }

            val = userNode.SelectSingleNode("permissions/webviewer");
            if (val != null)
            {
                _allowWebViewer = (val.InnerText != "0");
            }

            val = userNode.SelectSingleNode("permissions/webadvancedviewer");
            if (val != null)
            {
                _allowWebAdvancedViewer = (val.InnerText != "0");
            }
            val = userNode.SelectSingleNode("lastconnected");
            if (val != null)
            {
                // TryParse uses the current culture. On failure it sets _lastConnected to
                // default(DateTime), which equals DateTime.MinValue, so bad text does not throw.
                DateTime.TryParse(val.InnerText, out _lastConnected);
            }
            else
            {
                // Resets to the same value the field initializer gives, so a missing element also
                // reads as "never connected".
                _lastConnected = DateTime.MinValue;
            }
        }

        /// <summary>
        /// Takes every value explicitly with no fallbacks. Callers must follow the parameter order,
        /// which groups allowPTZ, allowProfile and allowInput differently from the field
        /// declarations.
        /// </summary>
        public User(string guid, string name, string password, List<string> authStreams, string dynamicStream,
            bool allowPTZ, bool allowProfile, bool allowInput, bool allowFileAccess, bool allowEventAccess,
            bool allowFileDelete, bool allowEventDelete, bool allowAlarmOutput, bool allowAudioOutput, bool allowUserConfiguration,
            bool allowAdmin, bool allowRecordControl, bool allowLocalRecord, bool allowLocalSnapshot, bool allowEncryptionServices,
            bool allowRemoteServices, string mobileApplictionConfigXml, bool isSuperUser, bool allowVB1xViewer, bool allowWebViewer, bool allowWebAdvancedViewer,
            DateTime lastConnected)
        {
            _guid = guid;
            _name = name;
            _password = password;
            // A null list becomes an empty one, so the stream methods never see a null
            // _authStreams. A non-null list is stored as the same instance, so the caller and this
            // user share it.
            if (authStreams == null)
            {
                _authStreams = new List<string>();
            }
            else
            {
                _authStreams = authStreams;
            }
            // Null is normalised to string.Empty, which matches what RemoveStream writes when it
            // clears the dynamic stream.
            _dynamicStream = string.IsNullOrEmpty(dynamicStream) ? string.Empty : dynamicStream;


            _allowPTZ = allowPTZ;
            _allowProfile = allowProfile;
            _allowInput = allowInput;

            _allowFileAccess = allowFileAccess;
            _allowEventAccess = allowEventAccess;
            _allowFileDelete = allowFileDelete;
            _allowEventDelete = allowEventDelete;
            _allowAlarmOutput = allowAlarmOutput;
            _allowAudioOutput = allowAudioOutput;
            _allowUserConfiguration = allowUserConfiguration;
            _allowAdmin = allowAdmin;
            _allowRecordControl = allowRecordControl;
            _allowLocalRecord = allowLocalRecord;
            _allowLocalSnapshot = allowLocalSnapshot;
            _allowEncryptionServices = allowEncryptionServices;
            _allowRemoteServices = allowRemoteServices;
            // Stored as given, with no default generated as there is in the XML constructor.
            _mobileApplictionConfigXml = mobileApplictionConfigXml;
            _isSuperUser = isSuperUser;
            _allowVB1XViewer = allowVB1xViewer;
            _allowWebViewer = allowWebViewer;
            _allowWebAdvancedViewer = allowWebAdvancedViewer;
            _lastConnected = lastConnected;
        }

        /// <summary>
        /// Reference-typed values are returned through MyLockToReturnObject and cast back. The bool
        /// properties below use MyLockToReturn, which returns the value without a cast.
        /// </summary>
        public string MobileApplictionConfigXml
        {
            get { return (string)Globals.MyLockToReturnObject(_objectLock, "_objectLock", delegate() { return _mobileApplictionConfigXml; }); }
            set { Globals.MyLock(_objectLock, "_objectLock", delegate() { _mobileApplictionConfigXml = value; }); }
        }
        /// <summary>
        /// Read-only: only the constructors set _guid.
        /// </summary>
        public string Guid
        {
            [DebuggerStepThrough]
            get { return (string)Globals.MyLockToReturnObject(_objectLock, "_objectLock", delegate() { return _guid; }); }
        }

        public DateTime LastConnected
        {
            [DebuggerStepThrough]
            get { return (DateTime)Globals.MyLockToReturnObject(_objectLock, "_objectLock", delegate() { return _lastConnected; }); }
            [DebuggerStepThrough]
            set { Globals.MyLock(_objectLock, "_objectLock", delegate() { _lastConnected = value; }); }
        }

        public string Name
        {
            [DebuggerStepThrough]
            get { return (string)Globals.MyLockToReturnObject(_objectLock, "_objectLock", delegate() { return _name; }); }
            [DebuggerStepThrough]
            set { Globals.MyLock(_objectLock, "_objectLock", delegate() { _name = value; }); }
        }

        /// <summary>
        /// Kept and written back by WriteXml exactly as received, with no transformation in this
        /// class.
        /// </summary>
        public string Password
        {
            [DebuggerStepThrough]
            get { return (string)Globals.MyLockToReturnObject(_objectLock, "_objectLock", delegate() { return _password; }); }
            [DebuggerStepThrough]
            set { Globals.MyLock(_objectLock, "_objectLock", delegate() { _password = value; }); }
        }


        /// <summary>
        /// The getter returns the same List instance held in _authStreams, not a copy. The setter
        /// replaces the instance that AddStream, RemoveStream and AuthenicateForStream work on.
        /// </summary>
        public List<string> Streams
        {
            [DebuggerStepThrough]
            get { return (List<string>)Globals.MyLockToReturnObject(_objectLock, "_objectLock", delegate() { return _authStreams; }); }
            [DebuggerStepThrough]
            set { Globals.MyLock(_objectLock, "_objectLock", delegate() { _authStreams = value; }); }
        }

        public string DynamicStream
        {
            [DebuggerStepThrough]
            get { return (string)Globals.MyLockToReturnObject(_objectLock, "_objectLock", delegate() { return _dynamicStream; }); }
            [DebuggerStepThrough]
            set { Globals.MyLock(_objectLock, "_objectLock", delegate() { _dynamicStream = value; }); }
        }

        /// <summary>
        /// Each permission property reads or writes its field inside a delegate passed to Globals
        /// with _objectLock. The flag is saved to XML as "1" or "0".
        /// </summary>
        public bool AllowPTZ
        {
            [DebuggerStepThrough]
            get { return Globals.MyLockToReturn(_objectLock, "_objectLock", delegate() { return _allowPTZ; }); }
            [DebuggerStepThrough]
            set { Globals.MyLock(_objectLock, "_objectLock", delegate() { _allowPTZ = value; }); }
        }

        public bool AllowInput
        {
            [DebuggerStepThrough]
            get { return Globals.MyLockToReturn(_objectLock, "_objectLock", delegate() { return _allowInput; }); }
            [DebuggerStepThrough]
            set { Globals.MyLock(_objectLock, "_objectLock", delegate() { _allowInput = value; }); }
        }


        public bool AllowProfile
        {
            [DebuggerStepThrough]
            get { return Globals.MyLockToReturn(_objectLock, "_objectLock", delegate() { return _allowProfile; }); }
            [DebuggerStepThrough]
            set { Globals.MyLock(_objectLock, "_objectLock", delegate() { _allowProfile = value; }); }
        }


        public bool AllowFileAccess
        {
            [DebuggerStepThrough]
            get { return Globals.MyLockToReturn(_objectLock, "_objectLock", delegate() { return _allowFileAccess; }); }
            [DebuggerStepThrough]
            set { Globals.MyLock(_objectLock, "_objectLock", delegate() { _allowFileAccess = value; }); }
        }

        public bool AllowEventAccess
        {
            [DebuggerStepThrough]
            get { return Globals.MyLockToReturn(_objectLock, "_objectLock", delegate() { return _allowEventAccess; }); }
            [DebuggerStepThrough]
            set { Globals.MyLock(_objectLock, "_objectLock", delegate() { _allowEventAccess = value; }); }
        }

        public bool AllowFileDelete
        {
            [DebuggerStepThrough]
            get { return Globals.MyLockToReturn(_objectLock, "_objectLock", delegate() { return _allowFileDelete; }); }
            [DebuggerStepThrough]
            set { Globals.MyLock(_objectLock, "_objectLock", delegate() { _allowFileDelete = value; }); }
        }

        public bool AllowEventDelete
        {
            [DebuggerStepThrough]
            get { return Globals.MyLockToReturn(_objectLock, "_objectLock", delegate() { return _allowEventDelete; }); }
            [DebuggerStepThrough]
            set { Globals.MyLock(_objectLock, "_objectLock", delegate() { _allowEventDelete = value; }); }
        }

        public bool AllowAlarmOutput
        {
            [DebuggerStepThrough]
            get { return Globals.MyLockToReturn(_objectLock, "_objectLock", delegate() { return _allowAlarmOutput; }); }
            [DebuggerStepThrough]
            set { Globals.MyLock(_objectLock, "_objectLock", delegate() { _allowAlarmOutput = value; }); }
        }

        public bool AllowAudioOutput
        {
            [DebuggerStepThrough]
            get { return Globals.MyLockToReturn(_objectLock, "_objectLock", delegate() { return _allowAudioOutput; }); }
            [DebuggerStepThrough]
            set { Globals.MyLock(_objectLock, "_objectLock", delegate() { _allowAudioOutput = value; }); }
        }

        public bool AllowUserConfiguration
        {
            [DebuggerStepThrough]
            get { return Globals.MyLockToReturn(_objectLock, "_objectLock", delegate() { return _allowUserConfiguration; }); }
            [DebuggerStepThrough]
            set { Globals.MyLock(_objectLock, "_objectLock", delegate() { _allowUserConfiguration = value; }); }
        }

        public bool AllowAdmin
        {
            [DebuggerStepThrough]
            get { return Globals.MyLockToReturn(_objectLock, "_objectLock", delegate() { return _allowAdmin; }); }
            [DebuggerStepThrough]
            set { Globals.MyLock(_objectLock, "_objectLock", delegate() { _allowAdmin = value; }); }
        }

        public bool AllowRecordControl
        {
            [DebuggerStepThrough]
            get { return Globals.MyLockToReturn(_objectLock, "_objectLock", delegate() { return _allowRecordControl; }); }
            [DebuggerStepThrough]
            set { Globals.MyLock(_objectLock, "_objectLock", delegate() { _allowRecordControl = value; }); }
        }

        public bool AllowLocalRecord
        {
            [DebuggerStepThrough]
            get { return Globals.MyLockToReturn(_objectLock, "_objectLock", delegate() { return _allowLocalRecord; }); }
            [DebuggerStepThrough]
            set { Globals.MyLock(_objectLock, "_objectLock", delegate() { _allowLocalRecord = value; }); }
        }

        public bool AllowLocalSnapshot
        {
            [DebuggerStepThrough]
            get { return Globals.MyLockToReturn(_objectLock, "_objectLock", delegate() { return _allowLocalSnapshot; }); }
            [DebuggerStepThrough]
            set { Globals.MyLock(_objectLock, "_objectLock", delegate() { _allowLocalSnapshot = value; }); }
        }

        public bool AllowEncryptionServices
        {
            [DebuggerStepThrough]
            get { return Globals.MyLockToReturn(_objectLock, "_objectLock", delegate() { return _allowEncryptionServices; }); }
            [DebuggerStepThrough]
            set { Globals.MyLock(_objectLock, "_objectLock", delegate() { _allowEncryptionServices = value; }); }
        }

        public bool AllowRemoteServices
        {
            [DebuggerStepThrough]
            get { return Globals.MyLockToReturn(_objectLock, "_objectLock", delegate() { return _allowRemoteServices; }); }
            [DebuggerStepThrough]
            set { Globals.MyLock(_objectLock, "_objectLock", delegate() { _allowRemoteServices = value; }); }
        }

        public bool AllowVB1XViewer
        {
            [DebuggerStepThrough]
            get { return Globals.MyLockToReturn(_objectLock, "_objectLock", delegate() { return _allowVB1XViewer; }); }
            [DebuggerStepThrough]
            set { Globals.MyLock(_objectLock, "_objectLock", delegate() { _allowVB1XViewer = value; }); }
        }

        public bool AllowWebViewer
        {
            [DebuggerStepThrough]
            get { return Globals.MyLockToReturn(_objectLock, "_objectLock", delegate() { return _allowWebViewer; }); }
            [DebuggerStepThrough]
            set { Globals.MyLock(_objectLock, "_objectLock", delegate() { _allowWebViewer = value; }); }
        }

        public bool AllowWebAdvancedViewer
        {
            [DebuggerStepThrough]
            get { return Globals.MyLockToReturn(_objectLock, "_objectLock", delegate() { return _allowWebAdvancedViewer; }); }
            [DebuggerStepThrough]
            set { Globals.MyLock(_objectLock, "_objectLock", delegate() { _allowWebAdvancedViewer = value; }); }
        }

        /// <summary>
        /// Only reports and sets the flag; nothing else in this class reads it.
        /// </summary>
        public bool IsSuperUser
        {
            [DebuggerStepThrough]
            get { return Globals.MyLockToReturn(_objectLock, "_objectLock", delegate() { return _isSuperUser; }); }
            [DebuggerStepThrough]
            set { Globals.MyLock(_objectLock, "_objectLock", delegate() { _isSuperUser = value; }); }
        }

        /// <summary>
        /// Returns false for a null stream. Otherwise it lowercases stream.Guid once, then scans
        /// _authStreams inside the lock and lowercases each entry. For example, a stored "AB12"
        /// matches a stream whose Guid is "ab12". Only the authorised list is checked, not
        /// _dynamicStream or the super-user flag.
        /// </summary>
        public bool AuthenicateForStream(Stream stream)
        {
            if (stream == null)
            {
                return false;
            }
            string lcaseGuid = stream.Guid.ToLower();

            return Globals.MyLockToReturn(_objectLock, "_objectLock", delegate()
            {
                foreach (string streamGuid in _authStreams)
                {
                    if (streamGuid.ToLower() == lcaseGuid)
                    {
                        return true;
                    }
                }
                return false;
            });
        }

        /// <summary>
        /// Matching is exact and case-sensitive. List.Remove drops only the first equal entry, so a
        /// duplicate loaded from XML would remain. The dynamic stream is cleared to string.Empty
        /// when it equals the id.
        /// </summary>
        internal void RemoveStream(string guid)
        {
            Globals.MyLock(_objectLock, "_objectLock", delegate()
            {
                if (_authStreams.Contains(guid))
                {
                    _authStreams.Remove(guid);
                }
                if (_dynamicStream == guid)
                {
                    _dynamicStream = string.Empty;
                }
            });
        }

        /// <summary>
        /// Skips the add only when the exact same string is already present. An id differing only
        /// in case is added as a second entry.
        /// </summary>
        internal void AddStream(string guid)
        {
            Globals.MyLock(_objectLock, "_objectLock", delegate()
            {
                if (!_authStreams.Contains(guid))
                {
                    _authStreams.Add(guid);
                }
            });
        }

        /// <summary>
        /// The old id is removed and newGuid is appended at the end, so the entry moves to the last
        /// position in the list and in WriteXml output. The dynamic stream is renamed independently
        /// of whether the list held the old id.
        /// </summary>
        internal void StreamGuidChanged(string currentGuid, string newGuid)
        {
            Globals.MyLock(_objectLock, "_objectLock", delegate()
            {
                if (_authStreams.Contains(currentGuid))
                {
                    _authStreams.Remove(currentGuid);
                    _authStreams.Add(newGuid);
                }
                if (_dynamicStream == currentGuid)
                {
                    _dynamicStream = newGuid;
                }
            });
        }


        /// <summary>
        /// Writes the whole user inside one MyLock call, so every field comes from the same moment.
        /// The caller owns the writer and any enclosing elements. Because recordcontrol,
        /// fileencryptioncontrol and remoteservices are always written, reloading uses their stored
        /// values and never the constructor's fallbacks.
        /// </summary>
        public void WriteXml(XmlTextWriter tw)
        {
            Globals.MyLock(_objectLock, "_objectLock", delegate()
            {
                tw.WriteStartElement("user");
                tw.WriteAttributeString("id", _guid);
                tw.WriteElementString("name", _name);
                tw.WriteElementString("password", _password);
                tw.WriteElementString("mobileApplictionConfigXml", _mobileApplictionConfigXml);
                // Booleans are written as "1" or "0", which the XML constructor turns back into
                // true and false with its != "0" test.
                tw.WriteElementString("issuperuser", _isSuperUser ? "1" : "0");
                tw.WriteElementString("dynamicstream", _dynamicStream);
                tw.WriteStartElement("authstreams");
                // Entries are written in list order, including any duplicates, and are read back
                // in the same order.
                foreach (string authstream in _authStreams)
                {
                    tw.WriteElementString("stream", authstream);
                }
                tw.WriteEndElement();
                tw.WriteStartElement("permissions");

                tw.WriteElementString("ptz", _allowPTZ ? "1" : "0");
                tw.WriteElementString("input", _allowInput ? "1" : "0");
                tw.WriteElementString("profile", _allowProfile ? "1" : "0");
                tw.WriteElementString("eventaccess", _allowEventAccess ? "1" : "0");
                tw.WriteElementString("fileaccess", _allowFileAccess ? "1" : "0");
                tw.WriteElementString("eventdelete", _allowEventDelete ? "1" : "0");
                tw.WriteElementString("filedelete", _allowFileDelete ? "1" : "0");
                tw.WriteElementString("alarmoutput", _allowAlarmOutput ? "1" : "0");
                tw.WriteElementString("audiooutput", _allowAudioOutput ? "1" : "0");
                tw.WriteElementString("userconfig", _allowUserConfiguration ? "1" : "0");
                tw.WriteElementString("admin", _allowAdmin ? "1" : "0");
                tw.WriteElementString("recordcontrol", _allowRecordControl ? "1" : "0");
                tw.WriteElementString("localrecord", _allowLocalRecord ? "1" : "0");
                tw.WriteElementString("localsnapshot", _allowLocalSnapshot ? "1" : "0");
                tw.WriteElementString("fileencryptioncontrol", _allowEncryptionServices ? "1" : "0");
                tw.WriteElementString("remoteservices", _allowRemoteServices ? "1" : "0");
                tw.WriteElementString("vb1xviewer", _allowVB1XViewer ? "1" : "0");
                tw.WriteElementString("webviewer", _allowWebViewer ? "1" : "0");
                tw.WriteElementString("webadvancedviewer", _allowWebAdvancedViewer ? "1" : "0");

                tw.WriteEndElement();
                // ToString uses the current culture, so reading the value back with TryParse
                // depends on the same culture being in effect. DateTime.MinValue is written like
                // any other value.
                tw.WriteElementString("lastconnected", _lastConnected.ToString());
                tw.WriteEndElement();
            });
        }

        /// <summary>
        /// Fits the PermissionCheck delegate. A null user is refused rather than throwing, and
        /// otherwise the locked AllowEventAccess getter decides.
        /// </summary>
        public static bool UserAllowEventAccess(User user)
        {
            if (user == null)
            {
                return false;
            }
            return user.AllowEventAccess;
        }
    }
}
