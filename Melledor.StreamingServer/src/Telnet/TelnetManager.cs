/*
 * Runs a line-based admin command protocol over telnet. A listener hands each accepted client to
 * this class, which subscribes to the client's events, checks each complete line, requires a LOGIN
 * by an admin user, and then dispatches the pipe-separated command to a handler. The handlers
 * list, create, change and delete encoder streams and users through ConfigManager, checking the
 * limits in Program.ServerLicence before creating or upgrading anything. Each handler parses its
 * arguments with a CsvFileReader whose delimiter is '|' and returns a reply starting with OK or
 * ERR|reason, which is sent back with the client's own line ending. When an invoke target is
 * supplied, every event handler re-posts itself to that target, so handler bodies and the client
 * list run there. Start must run before any traffic, and Stop disposes the listener and every
 * tracked client.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
namespace Melledor.StreamingServer.Telnet
{
    /// <summary>
    /// Owns the current listener and every client it has registered, and disposes them on Stop or
    /// when a client fails, disconnects or sends a command before logging in.
    /// </summary>
    class TelnetManager
    {
        #region Private Fields
        /// <summary>
        /// Replaced on every Start. TelnetListener_TelnetClientReceived compares the event sender
        /// against this field, so a client delivered by an older listener is released instead of
        /// registered.
        /// </summary>
        TelnetListener _telnetListener;
        /// <summary>
        /// Used only to split the command name from the rest of the line, at the first pipe only.
        /// </summary>
        readonly char[] PIPE_SEPARATOR = { '|' };
        /// <summary>
        /// Characters an encoder id may not contain; only EncoderAdd checks them. '|' is the field
        /// delimiter of every request and reply.
        /// </summary>
        readonly char[] INVALID_ENCODER_ID_CHARS = { ',', '|' };
        /// <summary>
        /// Characters an encoder name may not contain, checked by EncoderAdd, EncoderUpdateName and
        /// EncoderUpdate before the name is stored.
        /// </summary>
        readonly char[] INVALID_ENCODER_NAME_CHARS = { ',', '.', '/', '\\', '|', '@', ':', '?', '<', '>', '"', '+', '\'', '%', '$', '&', '#', '=', ';' };
        /// <summary>
        /// Clients that were subscribed and had BeginRead started. Entries leave the list on
        /// disconnect, error, failed authentication or a failed send, and the list is cleared by
        /// Stop.
        /// </summary>
        List<TelnetClient> _telnetClients = new List<TelnetClient>();
        /// <summary>
        /// Optional marshalling target. When it is null, or when its InvokeRequired is false, every
        /// handler runs inline on the thread that raised the event.
        /// </summary>
        readonly ISynchronizeInvoke _invokeTarget;
        #endregion
        #region Constructor/Destructor
        /// <summary>
        /// Chains to the other constructor with no invoke target, so every event is handled on the
        /// raising thread.
        /// </summary>
        public TelnetManager() : this(null) { }
        public TelnetManager(ISynchronizeInvoke invokeTarget) { _invokeTarget = invokeTarget; }
        #endregion
        #region Private Methods
        /// <summary>
        /// Any exception is only traced by its HResult and not rethrown, so a caller cannot tell
        /// from this call whether the port was opened.
        /// </summary>
        public void Start()
        {
            try
            {
                // Stop runs first, so calling Start again closes the old listener and drops its
                // clients instead of leaking them.
                Stop();
                _telnetListener = new TelnetListener(Properties.Settings.Default.TelnetPort);
                // The handler is attached before Start, so a client accepted right away still
                // reaches TelnetListener_TelnetClientReceived.
                _telnetListener.TelnetClientReceived += TelnetListener_TelnetClientReceived;
                _telnetListener.Start();
            }
            catch (Exception ex) { Program.Trace(TraceLevel.Error, "TelnetManager::Start: 0x{0:X}", ex.HResult); }
        }
        /// <summary>
        /// Tears down the listener first, so no new client arrives while the existing ones are
        /// being disposed. It can be called repeatedly: a null listener and an empty list make it a
        /// no-op.
        /// </summary>
        public void Stop()
        {
            if (_telnetListener != null)
            {
                // A failing Stop is ignored, so the listener reference is still cleared and the
                // clients are still disposed below.
                try { _telnetListener.Stop(); }
                catch { }
                _telnetListener = null;
            }
            foreach (TelnetClient client in _telnetClients.ToArray())   // a copy: with no invoke target, a Disconnected handler may remove from the list meanwhile
            {
                try { client.Dispose(); }
                catch { }
            }
            // Cleared after the loop, so the list ends up empty whether or not a Disconnected
            // handler already removed some entries.
            _telnetClients.Clear();
        }
        void TelnetListener_TelnetClientReceived(object sender, TelnetClientEventArgs e)
        {
            // If the invoke target needs marshalling, the same method is posted with the same
            // arguments and this call returns at once. The posted call then sees InvokeRequired
            // false and runs the body on the target's thread.
            if (_invokeTarget?.InvokeRequired ?? false) { _invokeTarget.BeginInvoke(new EventHandler<TelnetClientEventArgs>(TelnetListener_TelnetClientReceived), new object[] { sender, e }); return; }
            TelnetClient client = e.TelnetClient;
            // An event from a listener that is no longer current, for example one replaced by a
            // later Start, has its client released and never added to the list.
            if (sender != _telnetListener) { SafeReleaseClient(ref client); return; }
            try
            {
                // The three handlers are attached before BeginRead, so the first message or error
                // cannot arrive while nothing is listening.
                client.Disconnected += TelnetClient_Disconnected;
                client.Message += TelnetClient_Message;
                client.Error += TelnetClient_Error;
                client.BeginRead();
                // The client is added only after BeginRead succeeds. On any exception the catch
                // releases a client that was never put in the list.
                _telnetClients.Add(client);
            }
            catch (Exception) { SafeReleaseClient(ref client); }
        }
        /// <summary>
        /// Called when a client's connection ends. It takes the client out of the list and releases
        /// it, unsubscribing its handlers and disposing it.
        /// </summary>
        void TelnetClient_Disconnected(object sender, EventArgs e)
        {
            // Same marshalling step as in TelnetListener_TelnetClientReceived, so list removal
            // happens on the invoke target's thread when there is one.
            if (_invokeTarget?.InvokeRequired ?? false) { _invokeTarget.BeginInvoke(new EventHandler<EventArgs>(TelnetClient_Disconnected), new object[] { sender, e }); return; }
            TelnetClient client = sender as TelnetClient;
            if (client == null) return;
            // List.Remove returns false for an absent entry, so a client already removed by
            // another path is harmless here.
            try { _telnetClients.Remove(client); }
            catch { }
            SafeReleaseClient(ref client);
        }
        /// <summary>
        /// A client error is handled exactly like a disconnect: the client is removed from the list
        /// and released, and nothing is sent back.
        /// </summary>
        void TelnetClient_Error(object sender, TelnetExceptionEventArgs e)
        {
            if (_invokeTarget?.InvokeRequired ?? false) { _invokeTarget.BeginInvoke(new EventHandler<TelnetExceptionEventArgs>(TelnetClient_Error), new object[] { sender, e }); return; }
            TelnetClient client = sender as TelnetClient;
            if (client == null) return;
            try { _telnetClients.Remove(client); }
            catch { }
            SafeReleaseClient(ref client);
        }

        /// <summary>
        /// Drops every character before the first letter or digit and keeps everything from there
        /// on. Example: "  #LOGIN" becomes "LOGIN", while "LOG IN" is returned unchanged. An empty
        /// input, or one with no letter or digit, returns "", which the dispatch treats as an empty
        /// command.
        /// </summary>
        string RemoveFirstNonASCII(string input)
        {
            String returnedString = "";
            bool found = false;
            foreach (char chr in input)
            {
                // Once the first letter or digit has been seen, every later character is kept,
                // including spaces and symbols.
                if (!found)
                {
                    if (Char.IsLetterOrDigit(chr))
                        found = true;
                    else
                        continue;
                }
                returnedString += chr;
            }
            return returnedString;
        }

        /// <summary>
        /// Handles one received message. Incomplete lines are ignored, the first pipe-separated
        /// field is taken as the command, the client must be authenticated, and exactly one reply
        /// line is sent per processed message.
        /// </summary>
        void TelnetClient_Message(object sender, TelnetMessageEventArgs e)
        {
            // Same marshalling step as the other handlers, so command handling and list changes
            // run on the invoke target's thread when there is one.
            if (_invokeTarget?.InvokeRequired ?? false) { _invokeTarget.BeginInvoke(new EventHandler<TelnetMessageEventArgs>(TelnetClient_Message), new object[] { sender, e }); return; }
            TelnetClient client = sender as TelnetClient;
            if (client == null) return;
            // An empty message is ignored without any reply.
            if (string.IsNullOrEmpty(e.Message)) return;
            // Only a message ending in a newline is processed. A fragment without one is dropped,
            // not buffered, and gets no reply.
            if (!e.Message.EndsWith("\n")) return;
            // The reply copies the client's line ending: "\r\n" if the message ended that way,
            // otherwise "\n".
            string newLineEnding = e.Message.EndsWith("\r\n") ? "\r\n" : "\n";
            // Trim removes the line ending and surrounding whitespace, and the split stops at the
            // first pipe. Example: "USERADD|bob|pw|1" gives ["USERADD", "bob|pw|1"], so each
            // handler still receives its own pipes for the CSV reader.
            string[] commands = e.Message.Trim().Split(PIPE_SEPARATOR, 2);
            string method = RemoveFirstNonASCII(commands[0].ToUpper()); // when sending telnet username and then password strange char is initially included
            // With no pipe in the line, handlers receive an empty string rather than null.
            string parameters = commands.Length > 1 ? commands[1] : String.Empty;
            string returnMessage = string.Empty;
            try
            {
                // Only an unauthenticated client can try LOGIN, and success requires an admin
                // user. An already authenticated client sending LOGIN is not checked again and
                // simply gets OK.
                if (!client.Authenticated && method == "LOGIN") client.Authenticated = Login(parameters);
                // Any line sent before a successful login closes the connection without a reply.
                // This includes a failed LOGIN and a blank line, since "\r\n" is non-empty and
                // yields the command "".
                if (!client.Authenticated)
                {
                    _telnetClients.Remove(client);
                    SafeReleaseClient(ref client);
                    return;
                }
                // Matching uses the upper-cased command name, while parameters are passed with
                // their original case.
                switch (method)
                {
                    case "LOGIN":
                        returnMessage = "OK";
                        break;
                    case "GETENCODERS":
                        returnMessage = GetEncoders();
                        break;
                    case "ENCODERADD":
                        returnMessage = EncoderAdd(parameters);
                        break;
                    case "ENCODERUPDATENAME":
                        returnMessage = EncoderUpdateName(parameters);
                        break;
                    case "ENCODERUPDATE":
                        returnMessage = EncoderUpdate(parameters);
                        break;
                    case "ENCODERDELETEID":
                        returnMessage = EncoderDeleteId(parameters);
                        break;
                    case "ENCODERDELETENAME":
                        returnMessage = EncoderDeleteName(parameters);
                        break;
                    case "GETUSERS":
                        returnMessage = GetUsers();
                        break;
                    case "GETUSER":
                        returnMessage = GetUser(parameters);
                        break;
                    case "USERADD":
                        returnMessage = UserAdd(parameters);
                        break;
                    case "USERUPDATE":
                        returnMessage = UserUpdate(parameters);
                        break;
                    case "USERDELETE":
                        returnMessage = UserDelete(parameters);
                        break;
                    case "USERADDENCODERID":
                        returnMessage = UserAddEncoderId(parameters);
                        break;
                    case "USERADDENCODERNAME":
                        returnMessage = UserAddEncoderName(parameters);
                        break;
                    case "USERREMOVEENCODERID":
                        returnMessage = UserRemoveEncoderId(parameters);
                        break;
                    case "USERREMOVEENCODERNAME":
                        returnMessage = UserRemoveEncoderName(parameters);
                        break;
                    case "USERSETDEFAULTENCODERID":
                        returnMessage = UserSetDefaultEncoderId(parameters);
                        break;
                    case "USERSETDEFAULTENCODERNAME":
                        returnMessage = UserSetDefaultEncoderName(parameters);
                        break;
                    // returnMessage stays empty here, so the reply is only the line ending.
                    case "":
                        // this method will be called, if user sends empty string/nothing (e.g. after connection is established)
                        break;
                    // An unknown command keeps the connection open and returns an error line.
                    default:
                        returnMessage = "ERR|INVALIDREQUEST";
                        break;
                }
            }
            catch (Exception ex)
            {
                // Any exception thrown by a handler becomes a generic error reply, and only its
                // HResult is logged.
                Program.Trace(TraceLevel.Error, "TelnetClient_Message: 0x{0:X}", ex.HResult);
                returnMessage = "ERR|SERVERERROR";
            }
            // The line ending is appended to every reply, including error replies and the empty
            // reply to a blank line.
            returnMessage += newLineEnding;
            // Encoding.ASCII replaces each non-ASCII character with '?', so names using other
            // characters come back altered in the reply.
            try { client.BeginSend(System.Text.Encoding.ASCII.GetBytes(returnMessage)); }
            catch (Exception)
            {
                // A failed send is treated as a dead connection: the client is dropped from the
                // list and released.
                _telnetClients.Remove(client);
                SafeReleaseClient(ref client);
            }
        }

        /// <summary>
        /// Unsubscribes all three handlers before Dispose, so events raised while disposing do not
        /// re-enter this class. It does not touch _telnetClients; callers remove the client
        /// themselves. Exceptions are swallowed, and the finally block nulls the caller's variable
        /// through the ref even if Dispose throws.
        /// </summary>
        void SafeReleaseClient(ref TelnetClient telnetClient)
        {
            if (telnetClient != null)
            {
                try
                {
                    telnetClient.Disconnected -= TelnetClient_Disconnected;
                    telnetClient.Message -= TelnetClient_Message;
                    telnetClient.Error -= TelnetClient_Error;
                    telnetClient.Dispose();
                }
                catch { }
                finally { telnetClient = null; }
            }
        }

        #region Utility Functions
        /// <summary>
        /// Starts from each licence maximum and subtracts one for every existing stream of that
        /// type. Example: MaxVB2XEncoders 3 with two VB2X streams leaves vb2x at 1. VB1X streams
        /// use vb1xPool or vb1x depending on IsPoolLicence. vb1xBodycam starts at 0, and the switch
        /// has no case for that type, so it is returned as 0.
        /// </summary>
        void GetAvailableEncoderLicences(Stream[] streams, out int unrestricted, out int vb3x, out int vb2x, out int vb1xBodycam, out int vb1x, out int vb1xPool)
        {
            unrestricted = Program.ServerLicence.MaxUnrestrictedEncoders;
            vb3x = Program.ServerLicence.MaxVB3XEncoders;
            vb2x = Program.ServerLicence.MaxVB2XEncoders;
            vb1xBodycam = 0;
            vb1x = Program.ServerLicence.MaxVB1XEncoders;
            vb1xPool = Program.ServerLicence.MaxVB1XPoolEncoders;
            // Every stream is counted whatever its state, including streams that are not running.
            for (int i = 0; i < streams.Length; ++i)
            {
                switch (streams[i].EncoderLicenceType)
                {
                    // Each count stops at zero, so having more streams than licences gives 0
                    // available, not a negative number.
                    case EncoderLicenceType.Unrestricted: if (unrestricted > 0) --unrestricted; break;
                    case EncoderLicenceType.VB3X: if (vb3x > 0) --vb3x; break;
                    case EncoderLicenceType.VB2X: if (vb2x > 0) --vb2x; break;
                    case EncoderLicenceType.VB1X:
                        if (streams[i].IsPoolLicence) { if (vb1xPool > 0) --vb1xPool; }
                        else { if (vb1x > 0) --vb1x; }
                        break;
                }
            }
        }

        /// <summary>
        /// Counts each permission flag separately, so a user with both AllowAdmin and
        /// AllowWebViewer adds one to each count. An empty array gives all zeros.
        /// </summary>
        void GetUserCounts(User[] users, out int adminUserCount, out int superUserCount, out int vb1xUserCount, out int webUserCount, out int webAdvancedUserCount)
        {
            // The chained assignment sets all five out values to zero before counting.
            webAdvancedUserCount = webUserCount = vb1xUserCount = superUserCount = adminUserCount = 0;
            foreach (User user in users)
            {
                if (user.AllowAdmin) { ++adminUserCount; }
                if (user.IsSuperUser) { ++superUserCount; }
                if (user.AllowVB1XViewer) { ++vb1xUserCount; }
                if (user.AllowWebViewer) { ++webUserCount; }
                if (user.AllowWebAdvancedViewer) { ++webAdvancedUserCount; }
            }

        }
        #endregion
        #region Telnet Commands

        /// <summary>
        /// Expects "username|password". Fields after the second are ignored. It returns true only
        /// when ConfigManager authenticates the pair and the user has AllowAdmin, so valid
        /// non-admin credentials are refused like bad ones.
        /// </summary>
        bool Login(string parameters)
        {
            if (parameters == null) return false;
            using (MemoryStream ms = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(parameters)))
            {
                using (CsvFile.CsvFileReader reader = new CsvFile.CsvFileReader(ms, CsvFile.EmptyLineBehavior.NoColumns))
                {
                    reader.Delimiter = '|';
                    List<string> fields = new List<string>();
                    // A missing row or fewer than two fields fails the login, which the dispatcher
                    // follows by closing the connection.
                    if (!reader.ReadRow(fields) || fields.Count < 2) return false;
                    User user = ConfigManager.Instance().AuthenticateUser(fields[0], fields[1]);
                    if (user == null) return false;
                    return user.AllowAdmin;
                }
            }
        }

        /*
        //Get All Encoders
        (GETENCODERS)
        
        ##REQUEST##
        GETENCODERS
        
        ##RESPONSE##
        OK|ENCODERDATA|ENCODERDATA|ENCODERDATA...
        
        ERR|MSG
         */
        string GetEncoders()
        {
            // Builds "OK|row|row|..." where each row holds one stream's guid, name, connected
            // flag, numeric licence type and pool flag. Each row is written by its own
            // CsvFileWriter with the default delimiter, then trimmed and added as a single field
            // of the outer pipe-delimited row.
            using (MemoryStream csvOut = new MemoryStream())
            {
                using (CsvFile.CsvFileWriter writer = new CsvFile.CsvFileWriter(csvOut))
                {
                    List<string> row = new List<string>();
                    writer.Delimiter = '|';
                    row.Add("OK");
                    foreach (Stream stream in ConfigManager.Instance().GetStreams())
                    {
                        using (MemoryStream ms = new MemoryStream())
                        {
                            using (CsvFile.CsvFileWriter writerRow = new CsvFile.CsvFileWriter(ms))
                            {
                                // The connected field is "1" only for StreamState.Connected and
                                // "0" for every other state. The licence type goes out as its enum
                                // integer, the same number ENCODERADD expects.
                                writerRow.WriteRow(new List<string> { stream.Guid, stream.Name, stream.StreamState == StreamState.Connected ? "1" : "0", ((int)stream.EncoderLicenceType).ToString(), stream.IsPoolLicence ? "1" : "0" });
                            }
                            // The inner writer is disposed before the buffer is read, so its
                            // output is complete. MemoryStream.ToArray works even after the stream
                            // is closed, and Trim strips the row terminator.
                            row.Add(System.Text.Encoding.UTF8.GetString(ms.ToArray()).Trim());
                        }
                    }
                    // With no streams, the reply is just "OK".
                    writer.WriteRow(row);
                }
                // Read after the outer writer's using block ends, for the same flush reason as the
                // inner rows.
                return System.Text.Encoding.UTF8.GetString(csvOut.ToArray()).Trim();
            }
        }
        /*
        //Add an encoder.
        (ENCODERADD)
        
        ##REQUEST##
        ENCODERADD|EncoderId|EncoderName|EncoderLicenceType|EncoderVB1XPoolLicence
        
        EncoderLicenceType is an Int corresponding to the EncoderLicenceType enum. EncoderVB1XPoolLicence is required when EncoderLicenceType is VB1X, it's an int. 0 for false, or 1 for true.
        
        ##RESPONSE##
        OK
        
        ERR|MSG
        */
        string EncoderAdd(string parameters)
        {
            // Validates the id, name and licence type, refuses duplicates and the reserved default
            // channel name, checks that a licence of the requested type is free, and then creates
            // the stream.
            if (parameters == null) return "ERR|INVALIDARGS";
            using (MemoryStream ms = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(parameters)))
            {
                using (CsvFile.CsvFileReader reader = new CsvFile.CsvFileReader(ms, CsvFile.EmptyLineBehavior.NoColumns))
                {
                    reader.Delimiter = '|';
                    List<string> fields = new List<string>();
                    // At least id, name and licence type are required. The VB1X pool flag is
                    // checked later, and only for VB1X.
                    if (!reader.ReadRow(fields) || fields.Count < 3) return "ERR|INVALIDARGS";
                    string encoderid = fields[0];
                    string encodername = fields[1];
                    if (String.IsNullOrEmpty(encoderid)) return "ERR|INVALIDENCODERID";
                    if (-1 != encoderid.IndexOfAny(INVALID_ENCODER_ID_CHARS)) return "ERR|INVALIDENCODERID";
                    if (String.IsNullOrEmpty(encodername)) return "ERR|INVALIDENCODERNAME";
                    if (-1 != encodername.IndexOfAny(INVALID_ENCODER_NAME_CHARS)) return "ERR|INVALIDENCODERNAME";
                    // The configured default channel name is reserved, compared without regard to
                    // case.
                    if (String.Compare(encodername, Properties.Settings.Default.DefaultChannelName, true) == 0) return "ERR|INVALIDENCODERNAME";
                    Stream[] streams = ConfigManager.Instance().GetStreams();
                    
                    // Duplicate checks ignore case. The as-cast applies to the first match, so
                    // only a clash with a V264LiveStream is reported; a first match of another
                    // stream type becomes null and passes.
                    if (null != streams.FirstOrDefault(s => String.Compare(s.Guid, encoderid, true) == 0) as Melledor.StreamingServer.V264.V264LiveStream) return "ERR|INVALIDENCODERID";
                    if (null != streams.FirstOrDefault(s => String.Compare(s.Name, encodername, true) == 0) as Melledor.StreamingServer.V264.V264LiveStream) return "ERR|INVALIDENCODERNAME";
                    EncoderLicenceType licenceType;
                    int i = 0;
                    // TryParse rejects non-numbers, and Enum.IsDefined rejects integers that are
                    // not members of EncoderLicenceType, so the cast below only produces a defined
                    // value.
                    if (!Int32.TryParse(fields[2], out i) || !Enum.IsDefined(typeof(EncoderLicenceType), i)) return "ERR|INVALIDLICENCETYPE";
                    licenceType = (EncoderLicenceType)i;
                    bool vb1xPoolLicence = false;
                    int available = 0;
                    int unrestricted, vb3x, vb2x, vb1xBodycam, vb1x, vb1xPool;
                    GetAvailableEncoderLicences(streams, out unrestricted, out vb3x, out vb2x, out vb1xBodycam, out vb1x, out vb1xPool);
                    switch (licenceType)
                    {
                        case EncoderLicenceType.Unrestricted: available = unrestricted; break;
                        // The fourth field is read only for VB1X, and any non-zero integer means a
                        // pool licence. For every other type that field is ignored and the pool
                        // flag stays false.
                        case EncoderLicenceType.VB1X:
                            if (fields.Count < 4 || !Int32.TryParse(fields[3], out i)) return "ERR|INVALIDARGS";
                            vb1xPoolLicence = i != 0;
                            available = vb1xPoolLicence ? vb1xPool : vb1x;
                            break;
                        case EncoderLicenceType.VB2X: available = vb2x; break;
                        case EncoderLicenceType.VB3X: available = vb3x; break;
                        // The helper always returns vb1xBodycam as 0, so a new stream of this type
                        // is refused with NOAVAILABLELICENCE.
                        case EncoderLicenceType.VB1XBodycam: available = vb1xBodycam; break;
                    }
                    // Example: MaxVB3XEncoders 2 with two VB3X streams already present leaves 0,
                    // so a third is refused.
                    if (available <= 0) return "ERR|NOAVAILABLELICENCE";
                    // The stored id is the upper-cased request id, while the duplicate check above
                    // already ignored case. Apart from the name, licence type and pool flag, the
                    // new stream gets fixed settings and an empty EncoderEvents.
                    ConfigManager.Instance().CreateV264LiveStream(encoderid.ToUpper(), encodername, false, String.Empty, false, false, false, 0, String.Empty, 0, 100, V264.SIBehaviour.DontCheckBuffer, 
                        licenceType, vb1xPoolLicence, false, new Melledor.StreamingServer.Events.EncoderEvents(), String.Empty, false, true);
                    return "OK";
                }
            }
        }
        /*
        //Update Encoder Name By ID
        (ENCODERUPDATENAME)
        
        ##REQUEST##
        ENCODERUPDATENAME|EncoderId|EncoderName
        
        ##RESPONSE##
        OK
        
        ERR|MSG
        */
        string EncoderUpdateName(string parameters)
        {
            // Renames an existing V264 stream. All other settings are passed back from the current
            // stream unchanged, and its own guid is given as both the old and the new id.
            if (parameters == null) return "ERR|INVALIDARGS";
            using (MemoryStream ms = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(parameters)))
            {
                using (CsvFile.CsvFileReader reader = new CsvFile.CsvFileReader(ms, CsvFile.EmptyLineBehavior.NoColumns))
                {
                    reader.Delimiter = '|';
                    List<string> fields = new List<string>();
                    // Needs the id and the new name. Unlike EncoderAdd, the id is not checked for
                    // forbidden characters because it must match an existing stream.
                    if (!reader.ReadRow(fields) || fields.Count < 2) return "ERR|INVALIDARGS";
                    string encoderid = fields[0];
                    string encodername = fields[1];
                    Stream[] streams = ConfigManager.Instance().GetStreams();
                    // The id match ignores case. A match that is not a V264LiveStream becomes null
                    // and is reported as an invalid id.
                    V264.V264LiveStream stream = streams.FirstOrDefault(s => String.Compare(s.Guid, encoderid, true) == 0) as V264.V264LiveStream;
                    if (stream == null) return "ERR|INVALIDENCODERID";
                    if (String.IsNullOrEmpty(encodername)) return "ERR|INVALIDENCODERNAME";
                    if (-1 != encodername.IndexOfAny(INVALID_ENCODER_NAME_CHARS)) return "ERR|INVALIDENCODERNAME";
                    if (String.Compare(encodername, Properties.Settings.Default.DefaultChannelName, true) == 0) return "ERR|INVALIDENCODERNAME";
                    // The clash check skips the stream being renamed, so changing only the letter
                    // case of its own name is allowed. Unlike EncoderAdd, a clash with a stream of
                    // any type counts.
                    if (null != streams.FirstOrDefault(s => String.Compare(s.Name, encodername, true) == 0 && s.Guid != stream.Guid)) return "ERR|INVALIDENCODERNAME";
                    try
                    {
                        ConfigManager.Instance().UpdateV264LiveStream(stream.Guid, stream.Guid, encodername, stream.SecureConnectionOnly, stream.NotificationEmails, stream.NotifyEncoderConnections,
                            stream.NotifyEncoderAlarms, stream.EnableOutputs, stream.GPS2TCPPort, stream.VproxyAddress, stream.VproxyPort, stream.IncomingBufferLen, stream.SIBehaviour,
                            stream.EncoderLicenceType, stream.IsPoolLicence, stream.Recording, stream.EncoderEvents, stream.MobileApplictionConfigXml, stream.LUI_Licenced, stream.LUI_LicencedRevoked);
                    }
                    catch (ArgumentException) { return "ERR|INVALIDENCODERID"; }
                    return "OK";
                }
            }
        }
        /*
        //Update Encoder By ID
        (ENCODERUPDATE)
        
        ##REQUEST##
        ENCODERUPDATE|EncoderId|EncoderName|EncoderLicenceType|EncoderVB1XPoolLicence
        
        EncoderVB1XPoolLicence is required when EncoderLicenceType is VB1X, it's an int. 0 for false, or 1 for true.
        
        ##RESPONSE##
        OK
        
        Err|MSG
        */
        string EncoderUpdate(string parameters)
        {
            // Changes a stream's name, licence type and pool flag. The stream's own licence is
            // counted as free before the availability check, so keeping the current type does not
            // fail for lack of licences.
            if (parameters == null) return "ERR|INVALIDARGS";
            using (MemoryStream ms = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(parameters)))
            {
                using (CsvFile.CsvFileReader reader = new CsvFile.CsvFileReader(ms, CsvFile.EmptyLineBehavior.NoColumns))
                {
                    reader.Delimiter = '|';
                    List<string> fields = new List<string>();
                    // Needs id, name and licence type; the pool flag is read later, and only for
                    // VB1X.
                    if (!reader.ReadRow(fields) || fields.Count < 3) return "ERR|INVALIDARGS";
                    string encoderid = fields[0];
                    string encodername = fields[1];
                    Stream[] streams = ConfigManager.Instance().GetStreams();
                    V264.V264LiveStream stream = streams.FirstOrDefault(s => String.Compare(s.Guid, encoderid, true) == 0) as V264.V264LiveStream;
                    if (stream == null) return "ERR|INVALIDENCODERID";
                    if (String.IsNullOrEmpty(encodername)) return "ERR|INVALIDENCODERNAME";
                    if (-1 != encodername.IndexOfAny(INVALID_ENCODER_NAME_CHARS)) return "ERR|INVALIDENCODERNAME";
                    if (String.Compare(encodername, Properties.Settings.Default.DefaultChannelName, true) == 0) return "ERR|INVALIDENCODERNAME";
                    // As in EncoderUpdateName, the name clash check excludes this stream itself.
                    if (null != streams.FirstOrDefault(s => String.Compare(s.Name, encodername, true) == 0 && s.Guid != stream.Guid)) return "ERR|INVALIDENCODERNAME";
                    EncoderLicenceType licenceType;
                    int i = 0;
                    if (!Int32.TryParse(fields[2], out i) || !Enum.IsDefined(typeof(EncoderLicenceType), i)) return "ERR|INVALIDLICENCETYPE";

                    licenceType = (EncoderLicenceType)i;
                    bool vb1xPoolLicence = false;
                    int available = 0;
                    int unrestricted, vb3x, vb2x, vb1xBodycam, vb1x, vb1xPool;
                    GetAvailableEncoderLicences(streams, out unrestricted, out vb3x, out vb2x, out vb1xBodycam, out vb1x, out vb1xPool);
                    // The stream gives back its own licence unless its state is CantRun, in which
                    // case nothing is added back. Example: MaxVB2XEncoders 1 with this as the only
                    // VB2X stream: the helper returns 0, the add-back makes 1, and the update to
                    // VB2X passes.
                    if (stream.StreamState != StreamState.CantRun)
                    {
                        switch (stream.EncoderLicenceType)
                        {
                            case EncoderLicenceType.Unrestricted: ++unrestricted; break;
                            case EncoderLicenceType.VB3X: ++vb3x; break;
                            case EncoderLicenceType.VB2X: ++vb2x; break;
                            // This add-back is the only way vb1xBodycam exceeds 0, so a stream
                            // already of that type can keep it, and only while not in CantRun.
                            case EncoderLicenceType.VB1XBodycam: ++vb1xBodycam; break;
                            case EncoderLicenceType.VB1X:
                                if (stream.IsPoolLicence) ++vb1xPool;
                                else ++vb1x;
                                break;
                        }
                    }
                    switch (licenceType)
                    {
                        case EncoderLicenceType.Unrestricted: available = unrestricted; break;
                        case EncoderLicenceType.VB1X:
                            // The pool flag is required only when the new type is VB1X. Any other
                            // type stores false.
                            if (fields.Count < 4 || !Int32.TryParse(fields[3], out i)) return "ERR|INVALIDARGS";
                            vb1xPoolLicence = i != 0;
                            available = vb1xPoolLicence ? vb1xPool : vb1x;
                            break;
                        case EncoderLicenceType.VB2X: available = vb2x; break;
                        case EncoderLicenceType.VB3X: available = vb3x; break;
                        case EncoderLicenceType.VB1XBodycam: available = vb1xBodycam; break;
                    }
                    // The request fails with NOAVAILABLELICENCE, and nothing is updated, when no
                    // licence of the requested kind is left.
                    if (available <= 0) return "ERR|NOAVAILABLELICENCE";
                    try
                    {
                        // Only the name, licence type and pool flag come from the request; every
                        // other setting is copied from the current stream.
                        ConfigManager.Instance().UpdateV264LiveStream(stream.Guid, stream.Guid, encodername, stream.SecureConnectionOnly, stream.NotificationEmails, stream.NotifyEncoderConnections,
                            stream.NotifyEncoderAlarms, stream.EnableOutputs, stream.GPS2TCPPort, stream.VproxyAddress, stream.VproxyPort, stream.IncomingBufferLen, stream.SIBehaviour,
                            licenceType, vb1xPoolLicence, stream.Recording, stream.EncoderEvents, stream.MobileApplictionConfigXml, stream.LUI_Licenced, stream.LUI_LicencedRevoked);
                    }
                    catch (ArgumentException) { return "ERR|INVALIDENCODERID"; }
                    return "OK";
                }
            }
        }
        /*
        //Delete Encoder by ID
        (ENCODERDELETEID)
        
        ##REQUEST##
        ENCODERDELETEID|EncoderId
        
        ##RESPONSE##
        OK
        
        ERR|MSG
        */
        string EncoderDeleteId(string encoderId)
        {
            // The whole text after the first pipe is used as the id without CSV parsing, so
            // "ENCODERDELETEID|a|b" passes "a|b". An ArgumentException from RemoveStream is
            // reported as an invalid id.
            if (String.IsNullOrEmpty(encoderId)) return "ERR|INVALIDARGS";
            try { ConfigManager.Instance().RemoveStream(encoderId, true); }
            catch (ArgumentException) { return "ERR|INVALIDENCODERID"; }
            return "OK";
        }
        /*
        //Delete Encoder by Name
        (ENCODERDELETENAME)
        
        ##REQUEST##
        ENCODERDELETENAME|EncoderName
        
        ##RESPONSE##
        OK
        
        ERR|MSG
        */
        string EncoderDeleteName(string encoderName)
        {
            // The name is matched ignoring case, and only a V264LiveStream can be deleted this
            // way. The stream is then removed by its guid.
            if (String.IsNullOrEmpty(encoderName)) return "ERR|INVALIDARGS";
            V264.V264LiveStream stream = ConfigManager.Instance().GetStreams().FirstOrDefault(s => String.Compare(s.Name, encoderName, true) == 0) as V264.V264LiveStream;
            if (stream == null) return "ERR|INVALIDENCODERNAME";
            try { ConfigManager.Instance().RemoveStream(stream.Guid, true); }
            catch (ArgumentException) { return "ERR|INVALIDENCODERNAME"; }
            return "OK";
        }
        /*
        //Get All Users.
        (GETUSERS)
        
        ##REQUEST##
        GETUSERS
        
        ##RESPONSE##
        OK|USERDATA|USERDATA|USERDATA...
        
        USERDATA is the username followed by the user's encoder ids.
        
        ERR|MSG
        */
        string GetUsers()
        {
            // Builds "OK|row|row|..." where each row is the user's name followed by that user's
            // stream guids, written by a separate default-delimiter writer and trimmed, as in
            // GetEncoders.
            using (MemoryStream csvOut = new MemoryStream())
            {
                using (CsvFile.CsvFileWriter writer = new CsvFile.CsvFileWriter(csvOut))
                {
                    List<string> row = new List<string>();
                    writer.Delimiter = '|';
                    row.Add("OK");
                    foreach (User u in ConfigManager.Instance().GetUsers())
                    {
                        using (MemoryStream ms = new MemoryStream())
                        {
                            using (CsvFile.CsvFileWriter writerRow = new CsvFile.CsvFileWriter(ms))
                            {
                                // A user with no streams produces a row containing only the name.
                                List<string> userrow = new List<string>();
                                userrow.Add(u.Name);
                                foreach (string s in u.Streams)
                                {
                                    userrow.Add(s);
                                }
                                writerRow.WriteRow(userrow);
                            }
                            row.Add(System.Text.Encoding.UTF8.GetString(ms.ToArray()).Trim());
                        }
                    }
                    writer.WriteRow(row);
                }
                return System.Text.Encoding.UTF8.GetString(csvOut.ToArray()).Trim();
            }
        }
        /*
        //Get User.
        (GETUSER)
        
        ##REQUEST##
        GETUSER|USERNAME
        
        ##RESPONSE##
        OK|USERNAME|AllowPTZ|AllowInput|AllowProfile|AllowLocalRecord|AllowLocalSnapshot|AllowUserConfiguration|AllowFileAccess|AllowFileDelete|
        AllowAudioOutput|AllowAlarmOutput|AllowEncryptionServices|AllowRemoteServices|AllowVB1XViewer|AllowWebViewer|AllowWebAdvancedViewer|
        AllowSuperUser|AllowAdmin
        
        ERR|MSG
        */
        string GetUser(string username)
        {
            // Finds the user by name ignoring case and replies with 19 pipe-separated fields: OK,
            // the stored name, then 17 flags as "1" or "0" in the order of the request layout
            // above.
            if (String.IsNullOrEmpty(username)) return "ERR|INVALIDARGS";
            User user = ConfigManager.Instance().GetUsers().FirstOrDefault(u => String.Compare(u.Name, username, true) == 0);
            if (user == null) return "ERR|INVALIDUSER";
            using (MemoryStream csvOut = new MemoryStream())
            {
                using (CsvFile.CsvFileWriter writer = new CsvFile.CsvFileWriter(csvOut))
                {
                    List<string> fields = new List<string>();
                    writer.Delimiter = '|';
                    fields.Add("OK");
                    fields.Add(user.Name);
                    fields.Add(user.AllowPTZ ? "1" : "0");
                    fields.Add(user.AllowInput ? "1" : "0");
                    fields.Add(user.AllowProfile ? "1" : "0");
                    fields.Add(user.AllowLocalRecord ? "1" : "0");
                    fields.Add(user.AllowLocalSnapshot ? "1" : "0");
                    fields.Add(user.AllowUserConfiguration ? "1" : "0");
                    fields.Add(user.AllowFileAccess ? "1" : "0");
                    fields.Add(user.AllowFileDelete ? "1" : "0");
                    fields.Add(user.AllowAudioOutput ? "1" : "0");
                    fields.Add(user.AllowAlarmOutput ? "1" : "0");
                    fields.Add(user.AllowEncryptionServices ? "1" : "0");
                    fields.Add(user.AllowRemoteServices ? "1" : "0");
                    fields.Add(user.AllowVB1XViewer ? "1" : "0");
                    fields.Add(user.AllowWebViewer ? "1" : "0");
                    fields.Add(user.AllowWebAdvancedViewer ? "1" : "0");
                    // The AllowSuperUser position in the reply carries IsSuperUser.
                    fields.Add(user.IsSuperUser ? "1" : "0");
                    fields.Add(user.AllowAdmin ? "1" : "0");
                    writer.WriteRow(fields);
                }
                return System.Text.Encoding.UTF8.GetString(csvOut.ToArray()).Trim();
            }
        }
        /*
        //Add User.
        (USERADD)
        
        ##REQUEST##
        USERADD|USERNAME|PASSWORD|AllowPTZ|AllowInput|AllowProfile|AllowLocalRecord|AllowLocalSnapshot|AllowUserConfiguration|AllowFileAccess|AllowFileDelete|
        AllowAudioOutput|AllowAlarmOutput|AllowEncryptionServices|AllowRemoteServices|AllowVB1XViewer|AllowWebViewer|AllowWebAdvancedViewer|
        AllowSuperUser|AllowAdmin
        
        All User properties except for Username are optional; defaults are used when they are omitted.
        
        ##RESPONSE##
        OK
        
        ERR|MSG
        */
        string UserAdd(string parameters)
        {
            // Creates a user with an empty stream list after checking the name and the licence
            // limits for the overall user count and for each permission being granted.
            if (parameters == null) return "ERR|INVALIDARGS";
            using (MemoryStream ms = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(parameters)))
            {
                using (CsvFile.CsvFileReader reader = new CsvFile.CsvFileReader(ms, CsvFile.EmptyLineBehavior.NoColumns))
                {
                    reader.Delimiter = '|';
                    List<string> fields = new List<string>();
                    // A username is the only required field.
                    if (!reader.ReadRow(fields) || fields.Count < 1) return "ERR|INVALIDARGS";
                    string username = fields[0];
                    if (String.IsNullOrEmpty(username)) return "ERR|INVALIDUSER";
                    // Only comma and pipe are rejected in a username; there is no length or other
                    // character check here.
                    if (-1 != username.IndexOfAny(new char[] { ',', '|' })) return "ERR|INVALIDUSER";
                    int i;
                    // A missing password field gives an empty password.
                    string password = fields.Count > 1 ? fields[1] : String.Empty;
                    // Every flag uses the same pattern: a missing or non-integer field takes the
                    // default, "0" gives false, and any other integer gives true. The defaults are
                    // true for PTZ, input, profile, local record, local snapshot, file access and
                    // file delete, and false for the rest.
                    bool allowPTZ = fields.Count > 2 && Int32.TryParse(fields[2], out i) ? i != 0 : true;
                    bool allowInput = fields.Count > 3 && Int32.TryParse(fields[3], out i) ? i != 0 : true;
                    bool allowProfile = fields.Count > 4 && Int32.TryParse(fields[4], out i) ? i != 0 : true;
                    bool allowLocalRecord = fields.Count > 5 && Int32.TryParse(fields[5], out i) ? i != 0 : true;
                    bool allowLocalSnapshot = fields.Count > 6 && Int32.TryParse(fields[6], out i) ? i != 0 : true;
                    bool allowUserConfiguration = fields.Count > 7 && Int32.TryParse(fields[7], out i) ? i != 0 : false;
                    bool allowFileAccess = fields.Count > 8 && Int32.TryParse(fields[8], out i) ? i != 0 : true;
                    // Field 8 sets both file access and event access.
                    bool allowEventAccess = fields.Count > 8 && Int32.TryParse(fields[8], out i) ? i != 0 : true;
                    bool allowFileDelete = fields.Count > 9 && Int32.TryParse(fields[9], out i) ? i != 0 : true;
                    // Field 9 sets file delete, event delete and record control together; none of
                    // these has its own field.
                    bool allowEventDelete = fields.Count > 9 && Int32.TryParse(fields[9], out i) ? i != 0 : true;
                    bool allowRecordControl = fields.Count > 9 && Int32.TryParse(fields[9], out i) ? i != 0 : true;
                    bool allowAudioOutput = fields.Count > 10 && Int32.TryParse(fields[10], out i) ? i != 0 : false;
                    bool allowAlarmOutput = fields.Count > 11 && Int32.TryParse(fields[11], out i) ? i != 0 : false;
                    bool allowEncryptionServices = fields.Count > 12 && Int32.TryParse(fields[12], out i) ? i != 0 : false;
                    bool allowRemoteServices = fields.Count > 13 && Int32.TryParse(fields[13], out i) ? i != 0 : false;
                    bool allowVB1XViewer = fields.Count > 14 && Int32.TryParse(fields[14], out i) ? i != 0 : false;
                    bool allowWebViewer = fields.Count > 15 && Int32.TryParse(fields[15], out i) ? i != 0 : false;
                    bool allowWebAdvancedViewer = fields.Count > 16 && Int32.TryParse(fields[16], out i) ? i != 0 : false;
                    bool allowSuperUser = fields.Count > 17 && Int32.TryParse(fields[17], out i) ? i != 0 : false;
                    bool allowAdmin = fields.Count > 18 && Int32.TryParse(fields[18], out i) ? i != 0 : false;
                    string mobileApplictionConfigXml = String.Empty;
                    Licences.ServerLicence licence = Program.ServerLicence;
                    // The super user limit is the sum of the four super user connection maxima.
                    int superUserCount = licence.MaxDesktopSuperUserConnections + licence.MaxVB10SuperUserConnections + licence.MaxWebSuperUserConnections + licence.MaxWebAdvancedSuperUserConnections;
                    User[] users = ConfigManager.Instance().GetUsers();
                    // A MaxUsers of zero or less means no overall cap. The per-permission checks
                    // below have no such exemption: a limit of 0 refuses every request for that
                    // permission.
                    if (licence.MaxUsers > 0 && users.Length >= licence.MaxUsers) return "ERR|MAXUSERS"; // Overall Check
                    int adminUserCount, superUserCount2, vb1xUserCount, webUserCount, webAdvancedUserCount;
                    GetUserCounts(users, out adminUserCount, out superUserCount2, out vb1xUserCount, out webUserCount, out webAdvancedUserCount);
                    // Example: AdminLicenceCount 2 with two admins already present refuses a third
                    // admin. A flag that is not being granted is never checked.
                    if (allowAdmin && adminUserCount >= licence.AdminLicenceCount) return "ERR|MAXADMINUSERS"; // Admin Check
                    if (allowSuperUser && superUserCount2 >= superUserCount) return "ERR|MAXSUPERUSERS"; // SuperUser Check
                    if (allowVB1XViewer && vb1xUserCount >= licence.MaxVB10Users) return "ERR|MAXVB1XUSERS"; // VB1X Check
                    if (allowWebViewer && webUserCount >= licence.MaxWebUsers) return "ERR|MAXWEBUSERS"; // Web Viewer Check
                    if (allowWebAdvancedViewer && webAdvancedUserCount >= licence.MaxWebAdvancedUsers) return "ERR|MAXWEBADVANCEDUSERS"; // Web Advanced Viewer Check

                    // A null result from CreateUser is reported as an invalid user. The flags are
                    // passed by variable, in the order CreateUser takes them, which differs from
                    // the request order.
                    if (ConfigManager.Instance().CreateUser(username, password, new List<string>() /*empty encoder list*/, null, allowPTZ, allowProfile, allowInput, 
                        allowFileAccess, allowEventAccess, allowFileDelete, allowEventDelete, allowAlarmOutput, allowAudioOutput, allowUserConfiguration, allowAdmin, 
                        allowRecordControl, allowLocalRecord, allowLocalSnapshot, allowEncryptionServices, allowRemoteServices, mobileApplictionConfigXml, allowSuperUser, 
                        allowVB1XViewer, allowWebViewer, allowWebAdvancedViewer, true) == null)
                    {
                        return "ERR|INVALIDUSER";
                    }
                    return "OK";
                }
            }
        }

        /*
        //Update User by Username
        (USERUPDATE)
        
        ##REQUEST##
        USERUPDATE|USERNAME|NEWUSERNAME|PASSWORD|AllowPTZ|AllowInput|AllowProfile|AllowLocalRecord|AllowLocalSnapshot|AllowUserConfiguration|AllowFileAccess|AllowFileDelete|
        AllowAudioOutput|AllowAlarmOutput|AllowEncryptionServices|AllowRemoteServices|AllowVB1XViewer|AllowWebViewer|AllowWebAdvancedViewer|
        AllowSuperUser|AllowAdmin
        
        All Parameters after USERNAME are optional, but if passed will cause an update to the User.
        
        ##RESPONSE##
        OK
        
        ERR|MSG
        */
        string UserUpdate(string parameters)
        {
            // Updates a user found by name. Every field after the username is optional and falls
            // back to the user's current value, so "USERUPDATE|bob" writes the user back
            // unchanged.
            if (parameters == null) return "ERR|INVALIDARGS";
            using (MemoryStream ms = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(parameters)))
            {
                using (CsvFile.CsvFileReader reader = new CsvFile.CsvFileReader(ms, CsvFile.EmptyLineBehavior.NoColumns))
                {
                    reader.Delimiter = '|';
                    List<string> fields = new List<string>();
                    if (!reader.ReadRow(fields) || fields.Count < 1) return "ERR|INVALIDARGS";
                    string username = fields[0];
                    // The current name is matched ignoring case.
                    User user = ConfigManager.Instance().GetUsers().FirstOrDefault(u => String.Compare(u.Name, username, true) == 0);
                    if (user == null) return "ERR|INVALIDUSER";

                    // An empty new name or password field keeps the current one, so this command
                    // cannot set an empty password.
                    string newUsername = fields.Count > 1 && !String.IsNullOrEmpty(fields[1]) ? fields[1] : user.Name;
                    // Only the resulting name is checked for comma and pipe.
                    if (-1 != newUsername.IndexOfAny(new char[] { ',', '|' })) return "ERR|INVALIDUSER";
                    string password = fields.Count > 2 && !String.IsNullOrEmpty(fields[2]) ? fields[2] : user.Password;
                    int i;
                    // Flag positions are one higher than in USERADD because NEWUSERNAME comes
                    // first. A missing or non-integer field keeps the user's current value.
                    bool allowPTZ = fields.Count > 3 && Int32.TryParse(fields[3], out i) ? i != 0 : user.AllowPTZ;
                    bool allowInput = fields.Count > 4 && Int32.TryParse(fields[4], out i) ? i != 0 : user.AllowInput;
                    bool allowProfile = fields.Count > 5 && Int32.TryParse(fields[5], out i) ? i != 0 : user.AllowProfile;
                    bool allowLocalRecord = fields.Count > 6 && Int32.TryParse(fields[6], out i) ? i != 0 : user.AllowLocalRecord;
                    bool allowLocalSnapshot = fields.Count > 7 && Int32.TryParse(fields[7], out i) ? i != 0 : user.AllowLocalSnapshot;
                    bool allowUserConfiguration = fields.Count > 8 && Int32.TryParse(fields[8], out i) ? i != 0 : user.AllowUserConfiguration;
                    bool allowFileAccess = fields.Count > 9 && Int32.TryParse(fields[9], out i) ? i != 0 : user.AllowFileAccess;
                    // As in UserAdd, one field drives several flags: field 9 sets file and event
                    // access, and field 10 sets file delete, event delete and record control.
                    bool allowEventAccess = fields.Count > 9 && Int32.TryParse(fields[9], out i) ? i != 0 : user.AllowEventAccess;
                    bool allowFileDelete = fields.Count > 10 && Int32.TryParse(fields[10], out i) ? i != 0 : user.AllowFileDelete;
                    bool allowEventDelete = fields.Count > 10 && Int32.TryParse(fields[10], out i) ? i != 0 : user.AllowEventDelete;
                    bool allowRecordControl = fields.Count > 10 && Int32.TryParse(fields[10], out i) ? i != 0 : user.AllowRecordControl;
                    bool allowAudioOutput = fields.Count > 11 && Int32.TryParse(fields[11], out i) ? i != 0 : user.AllowAudioOutput;
                    bool allowAlarmOutput = fields.Count > 12 && Int32.TryParse(fields[12], out i) ? i != 0 : user.AllowAlarmOutput;
                    bool allowEncryptionServices = fields.Count > 13 && Int32.TryParse(fields[13], out i) ? i != 0 : user.AllowEncryptionServices;
                    bool allowRemoteServices = fields.Count > 14 && Int32.TryParse(fields[14], out i) ? i != 0 : user.AllowRemoteServices;
                    bool allowVB1XViewer = fields.Count > 15 && Int32.TryParse(fields[15], out i) ? i != 0 : user.AllowVB1XViewer;
                    bool allowWebViewer = fields.Count > 16 && Int32.TryParse(fields[16], out i) ? i != 0 : user.AllowWebViewer;
                    bool allowWebAdvancedViewer = fields.Count > 17 && Int32.TryParse(fields[17], out i) ? i != 0 : user.AllowWebAdvancedViewer;
                    bool allowSuperUser = fields.Count > 18 && Int32.TryParse(fields[18], out i) ? i != 0 : user.IsSuperUser;
                    bool allowAdmin = fields.Count > 19 && Int32.TryParse(fields[19], out i) ? i != 0 : user.AllowAdmin;
                    // The mobile application configuration is always carried over unchanged.
                    string mobileApplictionConfigXml = user.MobileApplictionConfigXml;

                    Licences.ServerLicence licence = Program.ServerLicence;
                    int superUserCount = licence.MaxDesktopSuperUserConnections + licence.MaxVB10SuperUserConnections + licence.MaxWebSuperUserConnections + licence.MaxWebAdvancedSuperUserConnections;
                    int adminUserCount, superUserCount2, vb1xUserCount, webUserCount, webAdvancedUserCount;
                    // The counts include this user with its current flags, which is why each check
                    // below applies only when a flag turns on.
                    GetUserCounts(ConfigManager.Instance().GetUsers(), out adminUserCount, out superUserCount2, out vb1xUserCount, out webUserCount, out webAdvancedUserCount);
                    // A limit is checked only when a permission is being newly granted. Keeping a
                    // permission the user already has never fails, even if the count is over the
                    // limit, and there is no overall user check because the number of users does
                    // not change.
                    if (allowAdmin && !user.AllowAdmin && adminUserCount >= licence.AdminLicenceCount) return "ERR|MAXADMINUSERS"; // Admin Check
                    if (allowSuperUser && !user.IsSuperUser && superUserCount2 >= superUserCount) return "ERR|MAXSUPERUSERS"; // SuperUser Check
                    if (allowVB1XViewer && !user.AllowVB1XViewer && vb1xUserCount >= licence.MaxVB10Users) return "ERR|MAXVB1XUSERS"; // VB1X Check
                    if (allowWebViewer && !user.AllowWebViewer && webUserCount >= licence.MaxWebUsers) return "ERR|MAXWEBUSERS"; // Web Viewer Check
                    if (allowWebAdvancedViewer && !user.AllowWebAdvancedViewer && webAdvancedUserCount >= licence.MaxWebAdvancedUsers) return "ERR|MAXWEBADVANCEDUSERS"; // Web Advanced Viewer Check

                    try
                    {
                        // The user is addressed by guid, so the name itself can change. A null
                        // result or an ArgumentException both give INVALIDUSER.
                        if (ConfigManager.Instance().UpdateUser(user.Guid, newUsername, password, allowPTZ, allowProfile, allowInput, allowFileAccess, allowEventAccess,
                            allowFileDelete, allowEventDelete, allowAlarmOutput, allowAudioOutput, allowUserConfiguration, allowAdmin, allowRecordControl, allowLocalRecord,
                            allowLocalSnapshot, allowEncryptionServices, allowRemoteServices, mobileApplictionConfigXml, allowSuperUser, allowVB1XViewer, allowWebViewer, allowWebAdvancedViewer) == null)
                        {
                            return "ERR|INVALIDUSER";
                        }
                    }
                    catch (ArgumentException) { return "ERR|INVALIDUSER"; }
                    return "OK";
                }
            }
        }
        /*
        //Delete User by Username
        (USERDELETE)
        
        ##REQUEST##
        USERDELETE|USERNAME
        
        ##RESPONSE##
        OK
        
        ERR|MSG
        */
        string UserDelete(string username)
        {
            // The whole text after the first pipe is taken as the username, matched ignoring case,
            // and the user is removed by guid.
            if (String.IsNullOrEmpty(username)) return "ERR|INVALIDARGS";
            User user = ConfigManager.Instance().GetUsers().FirstOrDefault(u => String.Compare(u.Name, username, true) == 0);
            if (user == null) return "ERR|INVALIDUSER";
            try { ConfigManager.Instance().RemoveUser(user.Guid, true); }
            catch (ArgumentException) { return "ERR|INVALIDUSER"; }
            return "OK";
        }
        /*
        //Add Encoder to User.
        (USERADDENCODERID)
        
        ##REQUEST##
        USERADDENCODERID|Username|EncoderId
        
        ##RESPONSE##
        OK
        
        ERR|MSG
        */
        string UserAddEncoderId(string parameters)
        {
            // Looks up the user by name and the stream by id, both ignoring case; the stream must
            // be a V264LiveStream. UserAddEncoder then does the linking.
            if (parameters == null) return "ERR|INVALIDARGS";
            using (MemoryStream ms = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(parameters)))
            {
                using (CsvFile.CsvFileReader reader = new CsvFile.CsvFileReader(ms, CsvFile.EmptyLineBehavior.NoColumns))
                {
                    reader.Delimiter = '|';
                    List<string> fields = new List<string>();
                    if (!reader.ReadRow(fields) || fields.Count < 2) return "ERR|INVALIDARGS";
                    string username = fields[0];
                    string encoderid = fields[1];
                    User user = ConfigManager.Instance().GetUsers().FirstOrDefault(u => String.Compare(u.Name, username, true) == 0);
                    if (user == null) return "ERR|INVALIDUSER";
                    V264.V264LiveStream stream = ConfigManager.Instance().GetStreams().FirstOrDefault(s => String.Compare(s.Guid, encoderid, true) == 0) as V264.V264LiveStream;
                    if (stream == null) return "ERR|INVALIDENCODERID";
                    return UserAddEncoder(user, stream, true);
                }
            }
        }
        /*
        //Add an encoder to a user by Name
        (USERADDENCODERNAME)
        
        ##REQUEST##
        USERADDENCODERNAME|Username|EncoderName
        
        ##RESPONSE##
        OK
        
        ERR|MSG
        */
        string UserAddEncoderName(string parameters)
        {
            // Same as UserAddEncoderId, but the stream comes from GetStreamFromName, and the error
            // texts name the encoder instead of the id.
            if (parameters == null) return "ERR|INVALIDARGS";
            using (MemoryStream ms = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(parameters)))
            {
                using (CsvFile.CsvFileReader reader = new CsvFile.CsvFileReader(ms, CsvFile.EmptyLineBehavior.NoColumns))
                {
                    reader.Delimiter = '|';
                    List<string> fields = new List<string>();
                    if (!reader.ReadRow(fields) || fields.Count < 2) return "ERR|INVALIDARGS";
                    string username = fields[0];
                    string encodername = fields[1];
                    User user = ConfigManager.Instance().GetUsers().FirstOrDefault(u => String.Compare(u.Name, username, true) == 0);
                    if (user == null) return "ERR|INVALIDUSER";
                    V264.V264LiveStream stream = ConfigManager.Instance().GetStreamFromName(encodername) as V264.V264LiveStream;
                    if (stream == null) return "ERR|INVALIDENCODERNAME";
                    return UserAddEncoder(user, stream, false);
                }
            }
        }
        /// <summary>
        /// If the stream's guid is already linked to the user (compared ignoring case), nothing
        /// changes and OK is returned, so repeating the command is harmless. Otherwise the new list
        /// is the old one plus the guid.
        /// </summary>
        string UserAddEncoder(User user, V264.V264LiveStream stream, bool byId)
        {
            if (user.Streams.FirstOrDefault(s => String.Compare(stream.Guid, s, true) == 0) == null)
            {
                try
                {
                    List<string> streamGuids = user.Streams.ToList();
                    streamGuids.Add(stream.Guid);
                    // A null result from UpdateUserStreams is reported as an invalid user. For an
                    // ArgumentException, byId picks which encoder error text is returned.
                    if (ConfigManager.Instance().UpdateUserStreams(user.Guid, streamGuids) == null) { return "ERR|INVALIDUSER"; }
                }
                catch (NullReferenceException) { return "ERR|INVALIDUSER"; }
                catch (ArgumentException) { return byId ? "ERR|INVALIDENCODERID" : "ERR|INVALIDENCODERNAME"; }
            }
            return "OK";
        }
        /*
        //Remove an encoder from a user by Id.
        (USERREMOVEENCODERID)
        
        ##REQUEST##
        USERREMOVEENCODERID|Username|EncoderId
        
        ##RESPONSE##
        OK
        
        ERR|MSG
        */
        string UserRemoveEncoderId(string parameters)
        {
            // The user must exist, but the encoder id is not looked up among the streams; it only
            // has to match one of the user's linked guids. byId is passed as false, so an
            // ArgumentException here is reported as ERR|INVALIDENCODERNAME.
            if (parameters == null) return "ERR|INVALIDARGS";
            using (MemoryStream ms = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(parameters)))
            {
                using (CsvFile.CsvFileReader reader = new CsvFile.CsvFileReader(ms, CsvFile.EmptyLineBehavior.NoColumns))
                {
                    reader.Delimiter = '|';
                    List<string> fields = new List<string>();
                    if (!reader.ReadRow(fields) || fields.Count < 2) return "ERR|INVALIDARGS";
                    string username = fields[0];
                    string encoderid = fields[1];
                    User user = ConfigManager.Instance().GetUsers().FirstOrDefault(u => String.Compare(u.Name, username, true) == 0);
                    if (user == null) return "ERR|INVALIDUSER";
                    return UserRemoveEncoder(user, encoderid, false);
                }
            }
        }
        /*
        //Remove an encoder from a user by Name.
        (USERREMOVEENCODERNAME)
        
        ##REQUEST##
        USERREMOVEENCODERNAME|Username|EncoderName
        
        ##RESPONSE##
        OK
        
        ERR|MSG
        */
        string UserRemoveEncoderName(string parameters)
        {
            // Resolves the name to a V264LiveStream first, then removes that stream's guid from
            // the user.
            if (parameters == null) return "ERR|INVALIDARGS";
            using (MemoryStream ms = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(parameters)))
            {
                using (CsvFile.CsvFileReader reader = new CsvFile.CsvFileReader(ms, CsvFile.EmptyLineBehavior.NoColumns))
                {
                    reader.Delimiter = '|';
                    List<string> fields = new List<string>();
                    if (!reader.ReadRow(fields) || fields.Count < 2) return "ERR|INVALIDARGS";
                    string username = fields[0];
                    string encodername = fields[1];
                    User user = ConfigManager.Instance().GetUsers().FirstOrDefault(u => String.Compare(u.Name, username, true) == 0);
                    if (user == null) return "ERR|INVALIDUSER";
                    V264.V264LiveStream stream = ConfigManager.Instance().GetStreamFromName(encodername) as V264.V264LiveStream;
                    if (stream == null) return "ERR|INVALIDENCODERNAME";
                    return UserRemoveEncoder(user, stream.Guid, false);
                }
            }
        }
        /// <summary>
        /// The guid is matched ignoring case, and encoderId is replaced by the exact string stored
        /// on the user, so List.Remove, which matches exactly, removes the right entry. If nothing
        /// matches, errMsg stays null and the reply is OK with no change.
        /// </summary>
        string UserRemoveEncoder(User user, string encoderId, bool byId)
        {
            string errMsg;
            // errMsg first holds the matched guid, acting as a found flag, and is reset to null
            // before the update, so only a real failure leaves text in it.
            encoderId = errMsg = user.Streams.FirstOrDefault(s => String.Compare(encoderId, s, true) == 0);
            if (errMsg != null)
            {
                errMsg = null;
                try
                {
                    List<string> streamGuids = user.Streams.ToList();
                    streamGuids.Remove(encoderId);
                    if (ConfigManager.Instance().UpdateUserStreams(user.Guid, streamGuids) == null) { errMsg = "ERR|INVALIDUSER"; }
                }
                catch (NullReferenceException) { errMsg = "ERR|INVALIDUSER"; }
                catch (ArgumentException) { errMsg = byId ? "ERR|INVALIDENCODERID" : "ERR|INVALIDENCODERNAME"; }
            }
            return errMsg ?? "OK";
        }
        /*
        //Sets or clears a User's default encoder by Id
        (USERSETDEFAULTENCODERID)
        
        ##REQUEST##
        USERSETDEFAULTENCODERID|Username|EncoderId
        
        ##RESPONSE##
        OK
        
        ERR|MSG
        */
        string UserSetDefaultEncoderId(string parameters)
        {
            // A missing or empty encoder field clears the user's default encoder. Otherwise the id
            // must match a V264LiveStream ignoring case, and the stream's stored guid, not the
            // request text, is saved.
            if (parameters == null) return "ERR|INVALIDARGS";
            using (MemoryStream ms = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(parameters)))
            {
                using (CsvFile.CsvFileReader reader = new CsvFile.CsvFileReader(ms, CsvFile.EmptyLineBehavior.NoColumns))
                {
                    reader.Delimiter = '|';
                    List<string> fields = new List<string>();
                    if (!reader.ReadRow(fields) || fields.Count < 1) return "ERR|INVALIDARGS";
                    string username = fields[0];
                    User user = ConfigManager.Instance().GetUsers().FirstOrDefault(u => String.Compare(u.Name, username, true) == 0);
                    if (user == null) return "ERR|INVALIDUSER";
                    // USERSETDEFAULTENCODERID|bob gives a null id here, which takes the clearing
                    // branch.
                    string encoderid = fields.Count > 1 ? fields[1] : null;
                    if (String.IsNullOrEmpty(encoderid)) { ConfigManager.Instance().RemoveDynamicStreamFromUserId(user.Guid); }
                    else
                    {
                        V264.V264LiveStream stream = ConfigManager.Instance().GetStreams().FirstOrDefault(s => String.Compare(s.Guid, encoderid, true) == 0) as V264.V264LiveStream;
                        if (stream == null) return "ERR|INVALIDENCODERID";
                        ConfigManager.Instance().SetUserIdDynamicStreamGuid(user.Guid, stream.Guid);
                    }
                    return "OK";
                }
            }
        }
        /*
        //Sets or clears a User's default encoder by Name
        (USERSETDEFAULTENCODERNAME)
        
        ##REQUEST##
        USERSETDEFAULTENCODERNAME|Username|EncoderName
        
        ##RESPONSE##
        OK
        
        ERR|MSG
        */
        string UserSetDefaultEncoderName(string parameters)
        {
            // Same as UserSetDefaultEncoderId, but an empty name clears the default and a
            // non-empty one is resolved with GetStreamFromName.
            if (parameters == null) return "ERR|INVALIDARGS";
            using (MemoryStream ms = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(parameters)))
            {
                using (CsvFile.CsvFileReader reader = new CsvFile.CsvFileReader(ms, CsvFile.EmptyLineBehavior.NoColumns))
                {
                    reader.Delimiter = '|';
                    List<string> fields = new List<string>();
                    if (!reader.ReadRow(fields) || fields.Count < 1) return "ERR|INVALIDARGS";
                    string username = fields[0];
                    User user = ConfigManager.Instance().GetUsers().FirstOrDefault(u => String.Compare(u.Name, username, true) == 0);
                    if (user == null) return "ERR|INVALIDUSER";
                    string encodername = fields.Count > 1 ? fields[1] : null;
                    if (String.IsNullOrEmpty(encodername)) { ConfigManager.Instance().RemoveDynamicStreamFromUserId(user.Guid); }
                    else
                    {
                        V264.V264LiveStream stream = ConfigManager.Instance().GetStreamFromName(encodername) as V264.V264LiveStream;
                        if (stream == null) return "ERR|INVALIDENCODERNAME";
                        // The stream's guid is stored, so the default stays linked to the stream
                        // even if it is renamed later.
                        ConfigManager.Instance().SetUserIdDynamicStreamGuid(user.Guid, stream.Guid);
                    }
                    return "OK";
                }
            }
        }
        #endregion
        #endregion
    }
}
