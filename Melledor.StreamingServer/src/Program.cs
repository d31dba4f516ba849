/*
 * Hosts the streaming server process. Main starts the activity log and then takes one of two
 * paths: it runs StreamingServerService under the Windows service control manager, or, when the
 * first argument is -c, it drives the service directly from a console until a line is read. The
 * static class also holds process-wide state that the rest of the server reads: lazily cached
 * assembly identity values, local user settings, licences, and the SSL certificate loaded by
 * InitialiseCertificate. Every Trace overload funnels into PrivateTrace, which filters messages
 * against the daily trace switch and writes to the activity log. Logging settings are written back
 * to the service's .config file and then reloaded into the in-memory settings.
 */
using System;
using System.ServiceProcess;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Text;
using System.IO;

// Added for installation of the service and handling the service control events
using System.Management;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

using Melledor.StreamingServer.Licences;
using Melledor.Common;
using Melledor.StreamingServer.CommsMessages;

namespace Melledor.StreamingServer
{
    internal static class Program
    {
        private const string LINUX_SSL_CERTIFICATE_DIR = "/etc/ssl/certs/";

        #region Data members

        /// <summary>
        /// Backing fields for the lazily filled properties below. Each stays null, or 0 for the
        /// process id, until its property is first read, and the value is reused after that.
        /// </summary>
        private static Assembly _entryAssembly;
        private static AssemblyName _entryAssemblyName;
        private static string _assemblyGuid;
        private static Version _version;
        private static LocalUserSettings _localSettings;
        private static int _processId;

        #endregion Data members

        #region Service entry point

        /// <summary>
        /// Win32 call used only in console mode on Windows NT, so that the prompt and trace output
        /// have a console to appear in.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        private static extern int AllocConsole();

        /// <summary>
        /// The main entry point for the service process.
        /// </summary>
        /// <param name="args">
        /// command line parameters.  
        /// -c - debug in console mode
        /// </param>
        private static void Main(string[] args)
        {
            ActivityLog.Instance.Start();
            // Starts as an empty string rather than null; the internal setter lets the assembly
            // assign the real name later.
            ServiceName = "";

            // Only the first argument is checked, and only an exact "-c" selects console mode; all
            // the arguments are still handed to DebugOnStart.
            bool consoleMode = (args.Length > 0 && args[0] == "-c");
            
            if (consoleMode)
            {
                // Other platforms skip this call and use whatever console the process already has.
                if (Environment.OSVersion.Platform == PlatformID.Win32NT) AllocConsole();
                // Runs the service's start and stop logic directly, without the service control
                // manager, which makes it possible to run it under a debugger.
                StreamingServerService nullService = new StreamingServerService();
                nullService.DebugOnStart(args);
                Console.WriteLine("Press a key to stop debugging....");
                // ReadLine returns only after a line ending is entered, so the service keeps
                // running until Enter is pressed, and only then does DebugOnStop run.
                Console.ReadLine();
                nullService?.DebugOnStop();
            }
            else
            {
                // Normal service start: blocks inside ServiceBase.Run while the control manager
                // dispatches start and stop requests to the single StreamingServerService.
                ServiceBase.Run(new ServiceBase[] { new StreamingServerService() });
            }
        }

        #endregion Service entry point

        #region Data properties

        /// <summary>
        /// The assembly that contains Program, cached on first read; EntryAssemblyName,
        /// AssemblyGuid and Version are all derived from it.
        /// </summary>
        public static Assembly EntryAssembly
        {
            get
            {
                if (_entryAssembly == null)
                {
                    _entryAssembly = typeof(Program).Assembly;
                }
                return _entryAssembly;
            }
        }

        public static AssemblyName EntryAssemblyName
        {
            get
            {
                if (_entryAssemblyName == null)
                {
                    _entryAssemblyName = EntryAssembly.GetName();
                }
                return _entryAssemblyName;
            }
        }

        /// <summary>
        /// Value of the assembly's GuidAttribute. If the attribute is absent, the field stays null,
        /// so every read queries the attributes again and returns null.
        /// </summary>
        public static string AssemblyGuid
        {
            get
            {
                if (_assemblyGuid == null)
                {
                    var attributes = EntryAssembly.GetCustomAttributes(typeof(GuidAttribute), false);
                    if (attributes != null && attributes.Length > 0)
                    {
                        _assemblyGuid = ((GuidAttribute)attributes[0]).Value;
                    }
                }
                return _assemblyGuid;
            }
        }

        public static Version Version
        {
            get
            {
                if (_version == null)
                {
                    _version = EntryAssemblyName.Version;
                }
                return _version;
            }
        }

        /// <summary>
        /// Created with the parameterless constructor on first access and shared after that.
        /// </summary>
        public static LocalUserSettings LocalSettings
        {
            get
            {
                if (_localSettings == null)
                {
                    _localSettings = new LocalUserSettings();
                }
                return _localSettings;
            }
        }

        /// <summary>
        /// ServerLicence starts as a default instance, so it is not null at startup, while
        /// ClientLicences stays null until something assigns it. Certificate can only be set
        /// through InitialiseCertificate.
        /// </summary>
        public static ClientLicences ClientLicences { get; set; }
        public static X509Certificate2 Certificate { get; private set; }
        internal static ServerLicence ServerLicence { get; set; } = new ServerLicence();

        #endregion Data properties

        #region Helper functions

        /// <summary>
        /// Returns false only when a thumbprint is configured, at least one connection type is not
        /// SocketType.Standard, and the certificate is missing, has no private key, or has a
        /// private key that cannot be read. In every other case it returns true, including when no
        /// thumbprint is set or both connection types are Standard. Each failure writes its reason
        /// to the activity log at Error level.
        /// </summary>
        internal static bool InitialiseCertificate()
        {
            // Check for the presence of an SSL certificate subject name setting - this will determine whether or not we should use SSL
            if (false == String.IsNullOrEmpty(Properties.Settings.Default.CertificateThumbprint))
            {
                // Only load the certificate if the server is intending to make use of it - that is to say that if there is a value 
                // present in the CertificateThumbprint that the server configuration has secure connections enabled.  If none is 
                // supplied then the server is set for insecure connections only
                if (Properties.Settings.Default.EncoderConnections != SocketType.Standard ||
                    Properties.Settings.Default.PlayerConnections != SocketType.Standard)
                {
                    // Searches the local machine's personal (My) store. OpenExistingOnly makes
                    // Open fail instead of creating the store.
                    X509Store store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
                    store.Open(OpenFlags.OpenExistingOnly);
                    // With validOnly set to false, expired or untrusted certificates still match
                    // the search; the first match found is the one used.
                    X509Certificate2Collection col = store.Certificates.Find(X509FindType.FindByThumbprint,
                        Properties.Settings.Default.CertificateThumbprint, false);
                    if (col.Count > 0)
                    {
                        Certificate = col[0];
                        if (Program.Certificate.HasPrivateKey)
                        {
                            // Attempt to get the private key - this will be valid if the private key is present AND the current 
                            // identity has permission to use it.  Failure to use the certificate will result in the exception
                            try
                            {
                                // Reading PrivateKey forces the key to be loaded, so a missing
                                // access permission surfaces here as an exception. The key value
                                // itself is discarded.
                                AsymmetricAlgorithm asymmetricAlgorithm = Program.Certificate.PrivateKey;
                            }
                            catch
                            {
                                Trace(TraceLevel.Error, "The current user does not have permission to access the private key of the specified certificate. Either grant the current user permission to access the private key of the certificate or run the Streaming Server Configuration tool to reconfigure the application.");
                                return false;
                            }
                        }
                        else
                        {
                            Trace(TraceLevel.Error, "The SSL certificate specified does not have an associated private key. Run the Streaming Server Configuration tool to reconfigure the application.");
                            return false;
                        }
                    }
                    else
                    {
                        Trace(TraceLevel.Error, "Failed to find the specified SSL certificate. Run the Streaming Server Configuration tool to reconfigure the application.");
                        return false;
                    }
                    store.Close();
                }
            }
            return true;
        }

        /// <summary>
        /// Sees if there is enough space to record to.
        /// </summary>
        /// <returns>True if there is enough space.</returns>
        internal static bool IsEnoughSpaceForRecording()
        {
            return Program_RecordedFilesManagement.IsEnoughSpaceForRecording();
        }

        /// <summary>
        /// Overloads without a level pass TraceLevel.Off, which is 0, the lowest value. Any switch
        /// level is &gt;= 0, so these messages are always written.
        /// </summary>
        internal static void Trace(string text)
        {
            Trace(text, new object[] { });
        }

        internal static void Trace(string format, object arg0)
        {
            Trace(format, new object[] { arg0 });
        }

        internal static void Trace(string format, object arg0, object arg1)
        {
            Trace(format, new object[] { arg0, arg1 });
        }

        internal static void Trace(string format, object arg0, object arg1, object arg2)
        {
            Trace(format, new object[] { arg0, arg1, arg2 });
        }

        internal static void Trace(string format, params object[] args)
        {
            PrivateTrace(TraceLevel.Off, format, args);
        }
        
        internal static void Trace(TraceLevel traceLevel, string text)
        {
            Trace(traceLevel, text, new object[] { });
        }

        internal static void Trace(TraceLevel traceLevel, string format, object arg0)
        {
            Trace(traceLevel, format, new object[] { arg0 });
        }

        internal static void Trace(TraceLevel traceLevel, string format, object arg0, object arg1)
        {
            Trace(traceLevel, format, new object[] { arg0, arg1 });
        }

        internal static void Trace(TraceLevel traceLevel, string format, object arg0, object arg1, object arg2)
        {
            Trace(traceLevel, format, new object[] { arg0, arg1, arg2 });
        }

        internal static void Trace(TraceLevel traceLevel, string format, params object[] args)
        {
            PrivateTrace(traceLevel, format, args);
        }        

        /// <summary>
        /// Writes a message when the switch level is at least the message level. With the switch at
        /// Warning (2), for example, Error (1) and Warning messages are logged but Info (3) and
        /// Verbose (4) are not. Text is always treated as a format string, even when there are no
        /// arguments, so literal braces must be doubled as {{ and }}.
        /// </summary>
        internal static void PrivateTrace(TraceLevel traceLevel, string format, params object[] args)
        {
            if (DailyTraceSwitch.Instance.Level >= traceLevel)
            {
                if (traceLevel == TraceLevel.Error)
                {
                    // Error messages alone get this prefix, which marks them in the activity log.
                    format = "Error: " + format;
                }
                StringBuilder sb = new StringBuilder();
                sb.AppendFormat(format, args);

                ActivityLog.Instance.Log(sb.ToString());
            }
        }

        /// <summary>
        /// Applies the level to the in-memory switch first, then saves all four values to
        /// StreamingServerService.exe.config next to the executing assembly. It then reloads the
        /// settings so later reads of Properties.Settings.Default see the new values. Exceptions
        /// are swallowed, so if the save fails, only the switch level has changed.
        /// </summary>
        internal static void SetLoggingInfo(int activityLogDays, TraceLevel level, bool logEncoderTraffic, bool logPlayerTraffic)
        {
            try
            {
                DailyTraceSwitch.Instance.Level = level;

                ServerSettings serverConfigInfo = new ServerSettings(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "StreamingServerService.exe.config"));
                serverConfigInfo.ActivityLogDays = activityLogDays;
                serverConfigInfo.DailyTraceSwitch = (int)level;
                serverConfigInfo.LogEncoderTraffic = logEncoderTraffic;
                serverConfigInfo.PlayerLogs = logPlayerTraffic;
                serverConfigInfo.Save();
                Properties.Settings.Default.Reload();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Uses the same save-then-reload pattern for the HasLoggingLevelBeenSet flag, and also
        /// ignores failures silently.
        /// </summary>
        internal static void SetOtherStreamingServerConfigData(bool hasLoggingLevelBeenSet)
        {
            try
            {
                ServerSettings serverConfigInfo = new ServerSettings(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "StreamingServerService.exe.config"));
                serverConfigInfo.HasLoggingLevelBeenSet = hasLoggingLevelBeenSet;
                serverConfigInfo.Save();
                Properties.Settings.Default.Reload();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The level comes from the live switch rather than the settings, so it reflects
        /// SetLoggingInfo even when the config save failed. The other three values come from the
        /// reloaded settings.
        /// </summary>
        internal static void GetLoggingInfo(out int activityLogDays, out TraceLevel level, out bool logEncoderTraffic, out bool logPlayerTraffic)
        {
            level = DailyTraceSwitch.Instance.Level;
            activityLogDays = Properties.Settings.Default.ActivityLogDays;
            logEncoderTraffic = Properties.Settings.Default.LogEncoderTraffic;
            logPlayerTraffic = Properties.Settings.Default.PlayerLogs;
        }
        
        /// <summary>
        /// Cached after the first read, with 0 serving as the not-yet-read marker.
        /// </summary>
        internal static int ProcessId
        {
            get
            {
                if (_processId == 0)
                {
                    _processId = Process.GetCurrentProcess().Id;
                }
                return _processId;
            }
        }

        public static string ServiceName { get; internal set; }

        #endregion Helper functions
    }
}
