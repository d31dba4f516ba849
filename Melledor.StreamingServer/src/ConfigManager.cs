/*
 * Keeps the server's streams, users and unknown-encoder ids in memory, persists them to an
 * encrypted config.dat, and lets callers create, change and remove them. Each change runs inside
 * Globals.MyLock on mConfigLock, saves the full configuration through InternalSave, and raises its
 * event only after the lock block returns. Fast-changing values such as last-connected times,
 * encoder IP addresses and the unknown-encoder list go to two alternating config.vol files,
 * written by a background thread that StartAll creates and StopAll ends. A timer checks every
 * minute whether a day has passed since the last backup, and if so it rolls a set of numbered
 * backups after test-loading a copy of the main file. Load must run before StartAll, because
 * StartAll starts streams from the loaded list and resumes volatile saving from the file that Load
 * picked.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using System.Net;
using System.Timers;

using Melledor.Common;
using Melledor.StreamingServer.Events;
using Melledor.StreamingServer.Properties;
using Melledor.StreamingServer.Udp;
using Melledor.StreamingServer.V264;
using System.Threading;

namespace Melledor.StreamingServer
{
    /// <summary>
    /// Process-wide holder of the configuration, reached only through Instance() because the
    /// constructor is private.
    /// </summary>
    internal class ConfigManager
    {
        /// <summary>
        /// Created by the first call to Instance() and reused afterwards.
        /// </summary>
        private static ConfigManager mInstance;

        /// <summary>
        /// Every event starts with an empty handler, so the class can raise it without a null
        /// check. Each raise happens after the lock block that made the change has returned.
        /// </summary>
        public event StreamEventHandler StreamAdded = delegate(Stream a) { };
        public event StreamEventHandler StreamRemoved = delegate(Stream a) { };
        public event StreamReplacedEventHandler StreamReplaced = delegate(Stream a, Stream b) { };
        public event UserEventHandler UserAdded = delegate(User a) { };
        public event UserEventHandler UserRemoved = delegate(User a) { };
        public event UserEventHandler UserUpdated = delegate(User a) { };
        public event UserEventHandler UserStreamsChanged = delegate(User a) { };

        /// <summary>
        /// Raised by the dynamic-stream setters: Changed when a user moves from one stream to
        /// another, Added when a user had none, Removed when a user's stream is cleared.
        /// </summary>
        public event UserEventHandler UserDynamicStreamChanged = delegate(User a) { };
        public event UserEventHandler UserDynamicStreamAdded = delegate(User a) { };
        public event UserEventHandler UserDynamicStreamRemoved = delegate(User a) { };

        /// <summary>
        /// Encoder listeners that StartAll creates and StopAll stops and sets back to null. The
        /// Secure pair is created only for SSL when the licence allows it and a certificate is
        /// loaded.
        /// </summary>
        private V264EncoderListener mEncoderListener = null;
        private V264EncoderListener mSecureEncoderListener = null;
        private UdpListener mEncoderListenerUdp = null;
        private UdpListener mSecureEncoderListenerUdp = null;
        /// <summary>
        /// Set by InternalLoad; InternalSave writes to this path, so Load must run before any save.
        /// </summary>
        private string mConfigFileName;
        /// <summary>
        /// Upper-cased ids of encoders that have no configured stream. AddUnknownEncoder keeps at
        /// most 30, and they are saved in both the main file and the volatile files.
        /// </summary>
        private List<string> mUnknownEncoders = new List<string>();
        /// <summary>
        /// Kept in natural name order when Settings.Default.SortStreams is on, otherwise in
        /// insertion order. Every reader and writer goes through mConfigLock.
        /// </summary>
        private List<Stream> mStreams = new List<Stream>();
        /// <summary>
        /// Always kept in natural name order, because load, create and rename all insert before the
        /// first user whose name compares greater or equal.
        /// </summary>
        private List<User> mUsers = new List<User>();
        /// <summary>
        /// Guards mStreams, mUsers, mUnknownEncoders, _dynamicUsers and mVolatileSaveState.
        /// InternalSave and the _GetStream/GetUser helpers expect the caller to hold it already.
        /// </summary>
        private object mConfigLock = new object();

        private NaturalStringComparer _naturalStringComparer = new NaturalStringComparer();

        /// <summary>
        /// Drives the daily backup check; the handler turns it off while it runs and back on in its
        /// finally block.
        /// </summary>
        private System.Timers.Timer _backupConfigurationTimer = new System.Timers.Timer();

        /// <summary>
        /// Depth of each numbered backup chain, so config_backup_1.dat up to config_backup_10.dat,
        /// and the same for the vol1 and vol2 chains.
        /// </summary>
        private const int NUMBER_OF_BACKUP_CONFIGURATION_FILES = 10;
        /// <summary>
        /// Minimum gap between two backup rollups, compared against the UTC time stored in
        /// lastBackupTime.dat.
        /// </summary>
        private readonly System.TimeSpan TIME_PERIOD_DIFF_FOR_BACKUP = new System.TimeSpan(24, 0, 0);
        /// <summary>
        /// Minimum gap between two SendLinuxLUILicences passes, measured from _lastLuiLicenceSend.
        /// </summary>
        private readonly System.TimeSpan TIME_PERIOD_DIFF_FOR_LUI_LICENCE_SEND = new System.TimeSpan(24 , 0, 0);
        /// <summary>
        /// The constructor sets this to the current UTC time, so the first licence pass comes at
        /// least one day after start-up.
        /// </summary>
        private System.DateTime _lastLuiLicenceSend = System.DateTime.MinValue;

        /// <summary>
        /// Users added by AddDynamicUser. They live only in memory: InternalSave writes mUsers and
        /// never this list, and only AuthenticateUser looks here.
        /// </summary>
        List<User> _dynamicUsers = new List<User>();

        /// <summary>
        /// AddDynamicUser compares its first comma-separated field of a verified revocation key
        /// against this value.
        /// </summary>
        private const string SJFL = "£sfdas*fsdI@}#97";

        /// <summary>
        /// Starts the backup timer. Interval is never changed afterwards, so the handler runs about
        /// every 60 seconds after each previous run ends.
        /// </summary>
        private ConfigManager()
        {
            _backupConfigurationTimer.Interval = 60000; // First fire in 60 seconds
            _backupConfigurationTimer.Elapsed += new ElapsedEventHandler(_backupConfigurationTimer_Elapsed);
            _backupConfigurationTimer.Enabled = true;

            _lastLuiLicenceSend = System.DateTime.UtcNow;
        }

        /// <summary>
        /// Lazily creates the single instance on first use; later calls return the same object.
        /// </summary>
        public static ConfigManager Instance()
        {
            if (mInstance == null)
            {
                mInstance = new ConfigManager();
            }
            return mInstance;
        }

        /// <summary>
        /// Registers or refreshes an in-memory user who may view a single stream. Empty name or
        /// password is ignored. An existing dynamic user with exactly the same name
        /// (case-sensitive) gets the new password and a stream list holding only this stream.
        /// </summary>
        public void AddDynamicUser(string username, string password, string stream)
        {
            if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
                return;

            Globals.MyLock(mConfigLock, "mConfigLock", () =>
            {
                List<string> streams = new List<string>();
                streams.Add(stream);

                var users = _dynamicUsers.Where(x => x.Name == username).ToList();
                if (users.Count() > 0)
                {
                    users[0].Password = password;
                    users[0].Streams = streams;
                    return;
                }

                // Follows the argument order CreateUser passes to the same constructor: no stream
                // permissions, no dynamic stream, an empty mobile config, not a super user, and
                // only the last two viewer flags set to true, with the current local time as
                // last-connected.
                User usr = new User(System.Guid.NewGuid().ToString(), username, password, streams, "", false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, "", false, false, true
                    , true
                    , DateTime.Now);

                _dynamicUsers.Add(usr);
            });
        }

        /// <summary>
        /// Drops the first dynamic user whose name matches exactly; an unknown or empty name
        /// changes nothing.
        /// </summary>
        public void RemoveDynamicUser(string username, string password)
        {
            if (string.IsNullOrEmpty(username))
                return;

            Globals.MyLock(mConfigLock, "mConfigLock", () =>
            {
                var users = _dynamicUsers.Where(x => x.Name == username).ToList();
                if (users.Count() > 0)
                {
                    _dynamicUsers.Remove(users[0]);
                }
            });
        }

        /// <summary>
        /// Stores a time as zero-padded "year/month/day hour:minute:second" text, the layout
        /// ReadBackupTimeFile splits apart. Write errors are ignored, so the next tick simply sees
        /// the old time again.
        /// </summary>
        private void WriteBackupTimeFile(string path, System.DateTime dt)
        {
            try
            {
                string writeData = string.Format("{0:0000}/{1:00}/{2:00} {3:00}:{4:00}:{5:00}", dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second);
                System.IO.File.WriteAllText(path, writeData);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns DateTime.MinValue when the file is missing or unreadable, which makes the next
        /// backup check treat a backup as overdue.
        /// </summary>
        private System.DateTime ReadBackupTimeFile(string path)
        {
            System.DateTime readData = System.DateTime.MinValue;
            try
            {
                string inText = System.IO.File.ReadAllText(path);
                // Splitting on '/', ' ' and ':' gives six fields: year, month, day, hour, minute,
                // second. The result is marked UTC to match the UtcNow value that was written.
                string[] splits = inText.Split(new char[] { '/', ' ', ':' });
                readData = new DateTime(int.Parse(splits[0]), int.Parse(splits[1]),
                     int.Parse(splits[2]), int.Parse(splits[3]),
                     int.Parse(splits[4]), int.Parse(splits[5]),
                     DateTimeKind.Utc);

            }
            catch
            {
            }
            return readData;
        }

        /// <summary>
        /// Moves sourceFile onto targetFile when copySourceToTarget is true and copies it when
        /// false, deleting any existing target first. A missing source leaves the target untouched,
        /// and every file error is ignored.
        /// </summary>
        private void BackupConfigFile(string sourceFile, string targetFile, bool copySourceToTarget = true)
        {
            if (System.IO.File.Exists(sourceFile))
            {
                if (System.IO.File.Exists(targetFile))
                {
                    try
                    {
                        System.IO.File.Delete(targetFile);
                    }
                    catch
                    {
                    }
                }
                if (copySourceToTarget)
                {
                    try
                    {
                        System.IO.File.Move(sourceFile, targetFile);
                    }
                    catch
                    {
                    }
                }
                else
                {
                    try
                    {
                        System.IO.File.Copy(sourceFile, targetFile);
                    }
                    catch
                    {
                    }
                }
            }
        }
        /// <summary>
        /// Timer handler. It clears the temp file, may resend encoder licences, then under the lock
        /// copies config.dat to a temp file if a day has passed since the last backup. Outside the
        /// lock it test-loads that copy and, if the copy is good, shifts the numbered backups and
        /// writes the new one.
        /// </summary>
        void _backupConfigurationTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Turned off so a slow run cannot overlap the next tick; the finally block turns it
            // back on on every exit path.
            _backupConfigurationTimer.Enabled = false;
            try
            {
                string mainConfigFilePath = ConfigManager.GetConfigFileName();
                string dir = System.IO.Path.GetDirectoryName(mainConfigFilePath);
                string backupTimeFile = System.IO.Path.Combine(dir, "lastBackupTime.dat");
                string tempWorkingFile = System.IO.Path.Combine(dir, "tempWorkingConfig");
                // A temp copy left by an earlier failed run is removed first, so the File.Copy
                // below does not fail because the target already exists.
                if (System.IO.File.Exists(tempWorkingFile))
                {
                    try
                    {
                        System.IO.File.Delete(tempWorkingFile);
                    }
                    catch
                    {
                    }
                }

                System.DateTime dtMainConfigLastBackupTime = System.DateTime.MinValue;
                var currentDt = System.DateTime.UtcNow;

                // Checked on each tick, so licences go out at most once per day, whether or not a
                // backup is due.
                if ((currentDt - _lastLuiLicenceSend > this.TIME_PERIOD_DIFF_FOR_LUI_LICENCE_SEND))
                {
                    SendLinuxLUILicences();

                    _lastLuiLicenceSend = currentDt;
                }
        


                // no need to test if tempWorkingConfig existed, we have already deleted it.
                if (Globals.MyLockToReturn(mConfigLock, "mConfigLock", () =>
                {
                    // Returning true means nothing to back up, and the handler exits. The copy is
                    // made while the lock is held, so InternalSave cannot rewrite config.dat
                    // halfway through it.
                    if (!System.IO.File.Exists(mainConfigFilePath))
                    {
                        // no need to do anything but we will restart the timer.
                        return true;
                    }
                    // With nothing stored yet this is MinValue, so the difference is far past 24
                    // hours and a backup runs. Example: last backup 23 hours ago, so return true
                    // and skip; 25 hours ago, so go on and copy.
                    dtMainConfigLastBackupTime = ReadBackupTimeFile(backupTimeFile);
                    // Only backup if it has 24 hours or more since the last backup.
                    if ((currentDt - dtMainConfigLastBackupTime) < TIME_PERIOD_DIFF_FOR_BACKUP)
                    {
                        return true;
                    }
                    try
                    {
                        System.IO.File.Copy(mainConfigFilePath, tempWorkingFile);
                    }
                    catch
                    {
                    }
                    // False sends the handler on to validate and roll up. A failed copy also gets
                    // here; FileInfo.Length below then throws for the missing file, and the outer
                    // catch ends the run.
                    return false;
                }))
                {
                    // nothing to do;
                    return;
                }

                // we need to ensure the file copy is valid... it may have been created/part created while copy was happening
                long size = new System.IO.FileInfo(tempWorkingFile).Length;
                // Test-loads the copy with no .BAK copy and no volatile overlay into throwaway
                // lists. Decryption or XML errors end up in the catch, so a corrupt or empty copy
                // never enters the backup chain.
                bool processed = true;
                try
                {
                    // read it in and throw it away...
                    List<Stream> temp1 = new List<Stream>();
                    List<User> temp2 = new List<User>();
                    List<string> temp3 = new List<string>();
                    InternalLoadOfData(tempWorkingFile, ref temp1, ref temp2, ref temp3, false, false);
                }
                catch
                {
                    processed = false;
                }
                // A zero-length copy or one that failed to parse is deleted, and
                // lastBackupTime.dat stays unchanged, so the next tick tries again.
                if (size == 0 || (processed == false))
                {
                    try
                    {
                        System.IO.File.Delete(tempWorkingFile);
                    }
                    catch { }
                    return;
                }
                // we have a valid file

                // if we reach here, time to do the rollup and save backup
                string targetFile = "";
                string sourceFile = "";
                // Shifts each chain up by one, oldest first: 9 moves onto 10, then 8 onto 9, down
                // to 1 onto 2. That leaves slot 1 free and drops what was in slot 10. Missing
                // files in a chain are skipped.
                for (int rollUpIdx = NUMBER_OF_BACKUP_CONFIGURATION_FILES; rollUpIdx > 1; rollUpIdx--)
                {
                    targetFile = System.IO.Path.Combine(dir, string.Format("config_backup_{0}.dat", rollUpIdx));
                    sourceFile = System.IO.Path.Combine(dir, string.Format("config_backup_{0}.dat", rollUpIdx - 1));
                    BackupConfigFile(sourceFile, targetFile);

                    targetFile = System.IO.Path.Combine(dir, string.Format("config_vol1_backup_{0}.dat", rollUpIdx));
                    sourceFile = System.IO.Path.Combine(dir, string.Format("config_vol1_backup_{0}.dat", rollUpIdx - 1));
                    BackupConfigFile(sourceFile, targetFile);

                    targetFile = System.IO.Path.Combine(dir, string.Format("config_vol2_backup_{0}.dat", rollUpIdx));
                    sourceFile = System.IO.Path.Combine(dir, string.Format("config_vol2_backup_{0}.dat", rollUpIdx - 1));
                    BackupConfigFile(sourceFile, targetFile);
                }

                // The current volatile files are copied, not moved, into slot 1 of their chains,
                // because the running volatile thread still uses them.
                targetFile = System.IO.Path.Combine(dir, "config_vol1_backup_1.dat");
                sourceFile = System.IO.Path.Combine(dir, "config.vol1");
                BackupConfigFile(sourceFile, targetFile, false);

                targetFile = System.IO.Path.Combine(dir, "config_vol2_backup_1.dat");
                sourceFile = System.IO.Path.Combine(dir, "config.vol2");
                BackupConfigFile(sourceFile, targetFile, false);

                // The validated temp copy becomes config_backup_1.dat; it is copied and then
                // deleted rather than moved.
                targetFile = System.IO.Path.Combine(dir, "config_backup_1.dat");
                if (System.IO.File.Exists(targetFile))
                {
                    try
                    {
                        System.IO.File.Delete(targetFile);
                    }
                    catch
                    {
                    }
                }
                try
                {
                    System.IO.File.Copy(tempWorkingFile, targetFile);
                }
                catch
                {
                }
                try
                {
                    System.IO.File.Delete(tempWorkingFile);
                }
                catch
                {
                }
                // Only reached after a successful rollup, so the 24-hour gap counts from this run.
                WriteBackupTimeFile(backupTimeFile, currentDt);
            }
            catch (System.Exception)
            {

            }
            finally
            {
                // Runs after every exit path, including the early returns above, so the check
                // repeats a minute later.
                _backupConfigurationTimer.Enabled = true;
            }
        }

        /// <summary>
        /// Asks each V264LiveStream to send its licensing if it needs to. Streams of other types
        /// are skipped, and errors are traced instead of thrown.
        /// </summary>
        private void SendLinuxLUILicences()
        {
            Program.Trace("Sending permissions for encoders...");
            try
            {
                // The list is copied under the lock, and the sends run outside it, so a slow
                // network send does not hold up configuration changes.
                Stream[] toProcess =  null;
                Globals.MyLock(mConfigLock, "mConfigLock", () =>
                {
                    toProcess = mStreams.ToArray();
                });

                foreach (var s in toProcess)
                {
                    if (s is V264LiveStream)
                    {
                        ((V264LiveStream)s).SendLuiLicencingIfRequired();
                    }
                }
            }
            catch (Exception ep)
            {
                Program.Trace("Sending permissions for encoders error: " + ep.Message);
            }
            Program.Trace("Finished Sending permissions for encoders");
        }

        /// <summary>
        /// Replaces the in-memory configuration with what is on disk, including the volatile
        /// overlay.
        /// </summary>
        public void Load()
        {
            Globals.MyLock(mConfigLock, "mConfigLock", () =>
            {
                InternalLoad();
            });
        }

        /// <summary>
        /// Returns a snapshot array; later changes to mStreams do not show up in it.
        /// </summary>
        internal Stream[] GetStreams()
        {
            return (Stream[])Globals.MyLockToReturnObject(mConfigLock, "mConfigLock", () =>
            {
                return mStreams.ToArray();
            });
        }

        /// <summary>
        /// Builds a new V264LiveStream, puts it in mStreams, takes its id off the unknown-encoder
        /// list, saves if asked, and starts it. It returns the started stream and raises
        /// StreamAdded; if any of those steps throw, the stream is taken back out and the exception
        /// goes to the caller.
        /// </summary>
        public V264LiveStream CreateV264LiveStream(string id, string name, bool secureConnectionOnly, string notificationEmails, bool notifyEncoderConnections, bool notifyEncoderAlarms, bool enableOutputs, int gps2TcpPort, string vproxyAddress, int vproxyPort, int incomingBufferLen, SIBehaviour siBehaviour, EncoderLicenceType licenceType, bool isPoolLicence, bool isRecording, EncoderEvents encoderEvents,
            string mobileApplictionConfigXml, bool luiLicenced, bool saveChanges = true)
        {
            V264LiveStream retVal = null;

            Globals.MyLock(mConfigLock, "mConfigLock", () =>
                               {
                                   V264LiveStream stream = new V264LiveStream(id, name, secureConnectionOnly, notificationEmails, notifyEncoderConnections, notifyEncoderAlarms, enableOutputs, gps2TcpPort, vproxyAddress, vproxyPort, licenceType, 
                                       incomingBufferLen, (int) siBehaviour, isPoolLicence, isRecording, encoderEvents, mobileApplictionConfigXml, luiLicenced, false);

                                   // Without sorting the stream is appended. With sorting it goes
                                   // before the first stream whose name compares equal or greater.
                                   // Example: names [A, C, D] with a new B give insertIndex 1.
                                   int insertIndex = mStreams.Count;
                                   if (Settings.Default.SortStreams == true)
                                   {
                                       for (int stp = 0; stp < mStreams.Count; stp++)
                                       {
                                           if (_naturalStringComparer.Compare(stream.Name, mStreams[stp].Name) <= 0)
                                           {
                                               insertIndex = stp;
                                               break;
                                           }
                                       }
                                   }
                                   mStreams.Insert(insertIndex, stream);

                                   // RemoveUnknownEncoder only raises the volatile save flag, so a
                                   // failure here comes from InternalSave or Start.
                                   try
                                   {
                                       //Remove from unknown encoders list
                                       RemoveUnknownEncoder(id);

                                       if (saveChanges)
                                       {
                                           InternalSave();
                                       }

                                       stream.Start();

                                       retVal = stream;
                                   }
                                   catch
                                   {
                                       // Takes the in-memory list back to how it was before the
                                       // insert, and retVal stays null so no event is raised.
                                       mStreams.Remove(stream);

                                       throw;
                                   }
                               });
            if (retVal != null)
            {
                StreamAdded(retVal);
            }
            return retVal;
        }

        /// <summary>
        /// Changes the licence type of an existing stream in place and saves. An unknown id throws
        /// ArgumentException. StreamReplaced gets the same object twice to signal an in-place
        /// change, and the method returns true whenever it does not throw.
        /// </summary>
        public bool UpdateV264LiveStreamLicenceType(string currentId, EncoderLicenceType licenceType)
        {
            Stream existingStream = null;
            Globals.MyLock(mConfigLock, "mConfigLock", () =>
                               {

                                   // _GetStream upper-cases both sides itself, so the id match is
                                   // case-insensitive either way.
                                   string ucaseCurrentId = currentId.ToUpper();

                                   existingStream = _GetStream(ucaseCurrentId);
                                   if (existingStream == null)
                                   {
                                       throw new ArgumentException("Invalid stream");
                                   }
                                   
                                   existingStream.UpdateEncoderLicenceType(licenceType);

                                   InternalSave();
                               });

            StreamReplaced(existingStream, existingStream);


            return true;
        }

        /// <summary>
        /// Builds a complete new V264LiveStream from the arguments and swaps it in through
        /// ReplaceStream, which may keep the old id and copies over connection history. The new
        /// object is returned.
        /// </summary>
        public V264LiveStream UpdateV264LiveStream(string currentId, string newId, string name, bool secureConnectionOnly, string notificationEmails, bool notifyEncoderConnections, bool notifyEncoderAlarms, bool enableOutputs,
            int gps2TcpPort, string vproxyAddress, int vproxyPort, int incomingBufferLen, SIBehaviour siBehaviour, EncoderLicenceType licenceType, bool isPoolLicence, bool isRecording, EncoderEvents encoderEvents,
            string mobileApplictionConfigXml, bool luiLicenced, bool luiLicencedRevoked)
        {
            V264LiveStream stream = new V264LiveStream(newId, name, secureConnectionOnly, notificationEmails, notifyEncoderConnections,
                notifyEncoderAlarms, enableOutputs, gps2TcpPort, vproxyAddress, vproxyPort, licenceType, 
                incomingBufferLen, (int)siBehaviour, isPoolLicence, isRecording, encoderEvents, mobileApplictionConfigXml, luiLicenced, luiLicencedRevoked);

            ReplaceStream(currentId, stream);

            return stream;
        }

        /// <summary>
        /// Stores the encoder machine id and the LUI licence flags on a stream and saves. If the
        /// stream is gone the lock block returns without saving, and StreamReplaced is then raised
        /// with null for both arguments, so handlers must accept null.
        /// </summary>
        public void UpdateV264LiveStreamEncoderLicence(string currentId, string encoderMachineID, bool uiLicenced, bool uiLicenceRevokded)
        {
            Stream existingStream = null;

            Globals.MyLock(mConfigLock, "mConfigLock", () =>
            {
               string ucaseCurrentId = currentId.ToUpper();

                existingStream = _GetStream(ucaseCurrentId);
                if (existingStream == null)
                {
                    // stream no long exists 
                    return;
                }

                existingStream.UpdateEncoderMachineID(encoderMachineID);

                existingStream.UpdateLUI_Licence(uiLicenced, uiLicenceRevokded);
                
                // If the licence has been revoked, then the action will be handled on the next connect
                InternalSave();
            });
            // Raised after the lock block returns, as in the other update methods.
            StreamReplaced(existingStream, existingStream);
        }

        /// <summary>
        /// Records whether a licence-on message has been sent to this stream's encoder, and saves.
        /// As above, a missing stream leads to StreamReplaced(null, null).
        /// </summary>
        public void UpdateV264LiveStreamEncoderLicenceSent(string currentId, bool luiLicenceHasBeenSentTurnedOn)
        {
            Stream existingStream = null;

            Globals.MyLock(mConfigLock, "mConfigLock", () =>
            {
                string ucaseCurrentId = currentId.ToUpper();

                existingStream = _GetStream(ucaseCurrentId);
                if (existingStream == null)
                {
                    // stream no long exists 
                    return;
                }

                existingStream.UpdateLUI_LicenceHasBeenSentTurnedOn(luiLicenceHasBeenSentTurnedOn);

                InternalSave();
            });
            StreamReplaced(existingStream, existingStream);
        }

        /// <summary>
        /// Swaps an existing stream, found case-insensitively by currentId, for a new object. It
        /// keeps the licence-sent flag, the CantRun state, LastConnected and the last encoder IP.
        /// After the lock it disconnects the old stream's players and raises StreamReplaced. An
        /// unknown id throws ArgumentException.
        /// </summary>
        private void ReplaceStream(string currentId, Stream stream)
        {
            bool luiLicenceHasBeenSentTurnedOn = false;
            Stream existingStream = null;
            Globals.MyLock(mConfigLock, "mConfigLock", () =>
            {
                string ucaseCurrentId = currentId.ToUpper();
                string ucaseGuid = stream.Guid.ToUpper();

                existingStream = _GetStream(ucaseCurrentId);
                if (existingStream == null)
                {
                    throw new ArgumentException("Invalid stream");
                }

                // If the stream is LUI licenced and has has a connection, you cannot change the encoder id
                if (existingStream.LUI_Licenced && existingStream.StreamState != StreamState.Connected)
                {
                    // A stream that is LUI licensed and not connected keeps its id: the new object
                    // takes the old Guid, and the refusal goes to the audit log.
                    ActivityLog.Instance.AuditLog(string.Format("Replace stream {0} cannot change encoder id due to NOT being connected and LUI licenced", existingStream.Guid));
                    stream.SetGuid(existingStream.Guid);
                }

                // Copied to the new object further down, so the new stream inherits whether a
                // licence-on message was sent.
                luiLicenceHasBeenSentTurnedOn = existingStream.LUI_LicenceHasBeenSentTurnedOn;

                // Only a connected encoder can be told at once; a disconnected one picks up the
                // change when it next connects. When the old stream was unlicensed, so the licence
                // is being turned on, the sent flag is set.
                if ((existingStream.LUI_Licenced != stream.LUI_Licenced) && (existingStream.StreamState == StreamState.Connected))
                {
                    // send a new licence or revoke a licence that has turned from on to off 
                    
                    (existingStream as V264LiveStream)?.SendEncoderPermissionsMessage();
                    if (existingStream.LUI_Licenced == false)
                        luiLicenceHasBeenSentTurnedOn = true;
                    
                }

                // A stream the licence left CantRun stays so until StartAll finds it a licence.
                bool cantRun = existingStream.StreamState == StreamState.CantRun;
                // Read before Stop, which may change StreamState. A stream with no licence slot
                // stays CantRun instead of being started here.
                try
                {
                    existingStream.Stop();
                }
                catch
                {
                }
                // The old object is stopped and removed before the new one is inserted, so the
                // list never holds both. Stop errors are ignored so the replacement still happens.
                mStreams.Remove(existingStream);

                int insertPosition = mStreams.Count;

                if (Settings.Default.SortStreams == true)
                {
                    for (int i = 0; i < mStreams.Count; i++)
                    {
                        if (_naturalStringComparer.Compare(stream.Name, mStreams[i].Name) <= 0)
                        {
                            insertPosition = i;
                            break;
                        }
                    }
                }

                // Uses the same placement rule as CreateV264LiveStream, so a renamed stream moves
                // to its sorted position.
                stream.UpdateLUI_LicenceHasBeenSentTurnedOn(luiLicenceHasBeenSentTurnedOn);

                mStreams.Insert(insertPosition, stream);

                // A changed id is taken off the unknown-encoder list, and each user's stream guid
                // list is moved from the old id to the new one through StreamGuidChanged.
                if (ucaseCurrentId != ucaseGuid)
                {
                    RemoveUnknownEncoder(ucaseGuid);

                    /* Update user guid list */
                    foreach (User user in mUsers)
                    {
                        user.StreamGuidChanged(ucaseCurrentId, ucaseGuid);
                    }
                }

                // The cast means only a V264LiveStream can be passed in; UpdateV264LiveStream
                // always builds one.
                stream.LastConnected = existingStream.LastConnected;
                ((V264LiveStream)stream).LastStoredEncoderIPAddress = existingStream.LastStoredEncoderIPAddress;

                InternalSave();


                try
                {
                    // The list is saved before Start, so an exception from Start, which is ignored
                    // here, does not undo the replacement.
                    if (cantRun)
                        stream.StreamState = StreamState.CantRun;
                    else
                        stream.Start();
                }
                catch
                {
                }
            });

            // Runs outside the lock, so players of the old object are dropped and must reconnect
            // to the replacement.
            PlayerConnectionManager.Instance.DisconnectStreamUsers(existingStream);

            StreamReplaced(existingStream, stream);
        }

        /// <summary>
        /// Removes a stream, found case-insensitively, and strips its guid from every user's list.
        /// Players are disconnected and StreamRemoved is raised after the lock. An unknown guid
        /// throws ArgumentException. A LUI-licensed stream that is not connected is refused: the
        /// refusal is logged and the method returns quietly.
        /// </summary>
        public void RemoveStream(string guid, bool saveChanges = true)
        {
            Stream removed = null;
            // True from the lock block means the removal was refused, and nothing else happens.
            bool cantRemove = Globals.MyLockToReturn(mConfigLock, "mConfigLock", () =>
                                                                      {
                                                                          removed = _GetStream(guid);
                                                                          if (removed == null)
                                                                          {
                                                                              throw new ArgumentException("Invalid stream");
                                                                          }
                                                                          if (removed.LUI_Licenced && removed.StreamState != StreamState.Connected)
                                                                          {
                                                                              ActivityLog.Instance.AuditLog(string.Format("Remove stream {0} failed due to NOT being connected and LUI licenced", removed.Guid));
                                                                              return true;
                                                                          }

                                                                          try
                                                                          {
                                                                              removed.Stop();
                                                                          }
                                                                          catch
                                                                          {
                                                                          }
                                                                          mStreams.Remove(removed);

                                                                          // Every user's stream list loses this guid, so no
                                                                          // user keeps a right to a stream that no longer
                                                                          // exists.
                                                                          foreach (User user in mUsers)
                                                                          {
                                                                              user.RemoveStream(removed.Guid);
                                                                          }

                                                                          if (saveChanges)
                                                                          {
                                                                              InternalSave();
                                                                          }
                                                                          return false;
                                                                      });

            // After a refusal no players are disconnected and no event is raised.
            if (cantRemove)
            {
                return;
            }
            PlayerConnectionManager.Instance.DisconnectStreamUsers(removed);

            if (removed != null)
            {
                StreamRemoved(removed);
            }
        }

        /// <summary>
        /// Case-insensitive lookup by Guid; null when there is no match.
        /// </summary>
        internal Stream GetStreamFromGuid(string guid)
        {
            return (Stream)Globals.MyLockToReturnObject(mConfigLock, "mConfigLock", () => _GetStream(guid));
        }

        /// <summary>
        /// Case-insensitive match on the display name; the first match in list order wins, and null
        /// means none.
        /// </summary>
        internal Stream GetStreamFromName(string name)
        {
            string ucaseName = name.ToUpper();
            return (Stream)Globals.MyLockToReturnObject(mConfigLock, "mConfigLock", () =>
                                  {
                                      foreach (Stream stream in mStreams)
                                      {
                                          if (stream.Name.ToUpper() == ucaseName)
                                          {
                                              return stream;
                                          }
                                      }
                                      return null;
                                  });
        }

        /// <summary>
        /// Resolves the user's DynamicStream guid to a Stream; null when the user or the stream is
        /// unknown.
        /// </summary>
        public Stream GetUserDynamicStream(string userGuid)
        {
            return (Stream)Globals.MyLockToReturnObject(mConfigLock, "mConfigLock", () =>
                                {
                                    User user = GetUser(userGuid);
                                    return user == null ? null : GetStreamFromGuid(user.DynamicStream);

                                }
                                );
        }

        /// <summary>
        /// Let one routine work with either a guid or a name lookup, picking GetUser/GetUserByName
        /// and GetStreamFromGuid/GetStreamFromName.
        /// </summary>
        private delegate User GetUserDelegate(string user); // hold on the the delegate function / pass it someone else can invoke it.
        private delegate Stream GetStreamDelegate(string stream);

        /// <summary>
        /// Clears the dynamic stream of the user with this guid, or of every user when the id is
        /// null or empty.
        /// </summary>
        public void RemoveDynamicStreamFromUserId(string userId)
        {
            RemoveDynamicStreamFromUser(userId, GetUser);
        }

        public void RemoveDynamicStreamFromUserName(string userName)
        {
            RemoveDynamicStreamFromUser(userName, GetUserByName);
        }

        /// <summary>
        /// A null or empty user means every configured user; otherwise it means the single user
        /// from getUser, which may be null and is then skipped. Users whose DynamicStream is not
        /// empty are cleared. The file is saved only if something changed, and
        /// UserDynamicStreamRemoved is raised for each cleared user after the lock.
        /// </summary>
        private void RemoveDynamicStreamFromUser(string user, GetUserDelegate getUser)
        {
            List<User> affectedUsers = new List<User>();
            Globals.MyLock(mConfigLock, "mConfigLock", () =>
                                {
                                    bool affected = false;
                                    // The whole-list case iterates mUsers directly; that works
                                    // because the loop only changes properties, never the list
                                    // itself.
                                    List<User> deviceUsers = string.IsNullOrEmpty(user) ? mUsers : new List<User> { getUser(user) };

                                    foreach (var deviceUser in deviceUsers)
                                    {
                                        // if a specific user is passed we need to make sure it has not been removed
                                        if (deviceUser != null)
                                        {
                                            if (deviceUser.DynamicStream != string.Empty)
                                            {
                                                affected = true;
                                                deviceUser.DynamicStream = string.Empty;
                                                affectedUsers.Add(deviceUser);
                                            }
                                        }
                                    }
                                    if (affected)
                                    {
                                        InternalSave();
                                    }
                                });
            foreach (User user2 in affectedUsers)
            {
                UserDynamicStreamRemoved(user2);
            }
        }

        /// <summary>
        /// The four public variants choose whether the user is found by guid or by name and whether
        /// the stream is found by guid or by name; all of them go to SetUserDynamicStreamGuid.
        /// </summary>
        public void SetUserIdDynamicStreamGuid(string user, string stream)
        {
            SetUserDynamicStreamGuid(user, GetUser, stream, GetStreamFromGuid);
        }

        public void SetUserIdDynamicStreamName(string user, string stream)
        {
            SetUserDynamicStreamGuid(user, GetUser, stream, GetStreamFromName);
        }

        public void SetUserNameDynamicStreamGuid(string user, string stream)
        {
            SetUserDynamicStreamGuid(user, GetUserByName, stream, GetStreamFromGuid);
        }

        public void SetUserNameDynamicStreamName(string user, string stream)
        {
            SetUserDynamicStreamGuid(user, GetUserByName, stream, GetStreamFromName);
        }

        /// <summary>
        /// Points one user, or every user when user is empty, at a stream found by getStream. Users
        /// already on it are left alone. Players of users who switched streams are moved over, and
        /// the events are raised after the lock.
        /// </summary>
        private void SetUserDynamicStreamGuid(string user, GetUserDelegate getUser, string stream, GetStreamDelegate getStream)
        {

            // An empty stream argument does nothing; clearing is done by
            // RemoveDynamicStreamFromUser.
            if (string.IsNullOrEmpty(stream))
                return;
            
            Stream s = null;
            List<User> usersDynamicStreamChanged = new List<User>();
            List<User> usersDynamicStreamAdded = new List<User>();
            
            Globals.MyLock(mConfigLock, "mConfigLock", () =>
                                {
                                    // An unknown stream leaves every user unchanged, saves nothing
                                    // and raises no events.
                                    if ((s = getStream(stream)) != null)
                                    {
                                        List<User> deviceUsers = string.IsNullOrEmpty(user) ? mUsers : new List<User> { getUser(user) };
                                        foreach (var deviceUser in deviceUsers)
                                        {

                                            // if a specific user is passed we need to make sure it has not been removed
                                            if (deviceUser != null && deviceUser.DynamicStream != s.Guid)
                                            {
                                                // Example: user A has no dynamic stream and goes to
                                                // the added list, user B is on stream X and goes to
                                                // the changed list, and user C is already on this
                                                // stream and was skipped by the check above.
                                                if (string.IsNullOrEmpty(deviceUser.DynamicStream))
                                                {
                                                    usersDynamicStreamAdded.Add(deviceUser);
                                                }
                                                else
                                                {
                                                    usersDynamicStreamChanged.Add(deviceUser);
                                                }
                                                deviceUser.DynamicStream = s.Guid;
                                            }
                                        }

                                        // Saves only when at least one user changed, so a repeated
                                        // call with the same stream writes nothing.
                                        if (usersDynamicStreamChanged.Count > 0 || usersDynamicStreamAdded.Count > 0)
                                        {
                                            InternalSave();
                                        }
                                    }
                                });
            // Only users who switched from another stream have live players, so only they get
            // ChangeStream with the new stream's name.
            foreach (User user2 in usersDynamicStreamChanged)
            {
                if (s != null)
                {
                    PlayerConnectionManager.Instance.ChangeStream(user2.Guid, s.Name);
                }
                UserDynamicStreamChanged(user2);
            }
            foreach (User user2 in usersDynamicStreamAdded)
            {
                UserDynamicStreamAdded(user2);
            }
        }

        /// <summary>
        /// Records the id of an encoder that connected without a configured stream. Ids that are
        /// empty or contain any of the listed punctuation are dropped. An id that matches a stream
        /// is taken off the list instead. New ids are upper-cased, de-duplicated without regard to
        /// case, and capped at 30.
        /// </summary>
        public void AddUnknownEncoder(string streamGuid)
        {
            if (string.IsNullOrEmpty(streamGuid))
                return;

            char[] invalidChars = new char[] { ',', '.', '/', '\\', '|', '@', ':', '?', '<', '>', '"', '+', '\'', '%', '$', '&', '#', '=', ';' };
            if (streamGuid.IndexOfAny(invalidChars) != -1)
                return;

            string ucaseStreamGuid = streamGuid.ToUpper();

            bool found = false;

            Globals.MyLock(mConfigLock, "mConfigLock", () =>
                                {
                                    // _GetStream matches without regard to case, so a configured
                                    // stream in any case counts as known.
                                    if (null != _GetStream(streamGuid))
                                    {
                                        //Already existing stream
                                        RemoveUnknownEncoder(streamGuid);
                                        return;
                                    }

                                    // Case-insensitive search, so "ab12" and "AB12" count as the
                                    // same encoder.
                                    for (int i = 0; i < mUnknownEncoders.Count; i++)
                                    {
                                        if (string.Compare(mUnknownEncoders[i], ucaseStreamGuid, true) == 0)
                                        {
                                            found = true;
                                            break;
                                        }
                                    }
                                    if (!found)
                                    {
                                        // The oldest entries drop off the front. Example: with 30
                                        // stored, adding one gives 31, and index 0 is removed to
                                        // get back to 30.
                                        mUnknownEncoders.Add(ucaseStreamGuid);
                                        while (mUnknownEncoders.Count > 30)
                                        {
                                            mUnknownEncoders.RemoveAt(0);
                                        }

                                        // Only raises the volatile save flag; the id reaches disk
                                        // on the background thread's next pass.
                                        SaveVolatile();
                                    }
                                });
        }

        /// <summary>
        /// Removes every case-insensitive match of the id and raises the volatile save flag only if
        /// something was removed.
        /// </summary>
        private void RemoveUnknownEncoder(string streamGuid)
        {
            if (string.IsNullOrEmpty(streamGuid))
                return;

            string ucaseStreamGuid = streamGuid.ToUpper();

            bool modified = false;
            Globals.MyLock(mConfigLock, "mConfigLock", () =>
                                {
                                    // Walks backwards so RemoveAt does not shift an entry that has
                                    // not been checked yet.
                                    for (int i = (mUnknownEncoders.Count - 1); i >= 0; i--)
                                    {
                                        if (string.Compare(mUnknownEncoders[i], ucaseStreamGuid, true) == 0)
                                        {
                                            mUnknownEncoders.RemoveAt(i);
                                            modified = true;
                                        }
                                    }

                                    if (modified)
                                    {
                                        SaveVolatile();
                                    }
                                });
        }

        /// <summary>
        /// Empties the unknown-encoder list and raises the volatile save flag even when it was
        /// already empty.
        /// </summary>
        internal void ClearUnknownEncoders()
        {
            Globals.MyLock(mConfigLock, "mConfigLock", () =>
                                {
                                    mUnknownEncoders.Clear();
                                    SaveVolatile();
                                });
        }

        /// <summary>
        /// Checks a signed revocation key and, if it is valid, clears the LUI licence of the first
        /// stream whose EncoderMachineID equals the encoder id in the key. It returns true only
        /// when such a stream was found and updated; a key that fails any check returns false.
        /// </summary>
        internal bool ClearRevokedEncoder(string key)
        {
            // Input that is not valid Base64 throws FormatException, which goes to the caller.
            byte[] keyBytes = Convert.FromBase64String(key);

            // The first zero byte separates the signed text from the signature. With no zero byte
            // the key is rejected.
            int endOfString = -1;
            for (int i = 0; i < keyBytes.Length; i++)
            {
                if (keyBytes[i] == 0)
                {
                    endOfString = i;
                    break; // found the end of the fist string
                }
            }

            if (endOfString != -1)
            {
                // Example: 300 decoded bytes with the zero at index 44 give a 44-byte message and
                // a 300 - 44 - 1 = 255-byte signature.
                byte[] message = new byte[endOfString];
                Buffer.BlockCopy(keyBytes, 0, message, 0, endOfString);

                byte[] signature = new byte[keyBytes.Length - endOfString - 1];
                Buffer.BlockCopy(keyBytes, endOfString + 1, signature, 0, signature.Length);

                // The public key comes from the resources; VerifyData hashes the message with
                // SHA-1 and checks that hash against the signature.
                RSACryptoServiceProvider verifier = new RSACryptoServiceProvider(2048);
                verifier.FromXmlString(Melledor.StreamingServer.Properties.Resources.PublicKey);

                if (verifier.VerifyData(message, new SHA1CryptoServiceProvider(), signature))
                {
                    // The verified text splits on commas: the first field must equal SJFL and the
                    // second field is the encoder machine id. Further fields are ignored, and
                    // fewer than two fields means rejection.
                    string[] segments = Encoding.UTF8.GetString(message, 0, endOfString).Split(new char[] { ',' });
                    if (segments.Length >= 2)
                    {
                        if (segments[0] != SJFL)
                        {
                            return false;
                        }

                        string encoderId = segments[1];

                        Stream foundStream = null;
                        // Both licence flags and the sent flag are cleared, and the file is saved
                        // only when a stream matched.
                        Globals.MyLock(mConfigLock, "mConfigLock", () =>
                               {
                                   foreach (Stream s in mStreams)
                                   {
                                       if (s.EncoderMachineID == encoderId)
                                       {
                                           foundStream = s;
                                           s.UpdateLUI_Licence(false, false);
                                           s.UpdateLUI_LicenceHasBeenSentTurnedOn(false);
                                           break;
                                       }
                                   }
                                   if (foundStream != null)
                                   {
                                       InternalSave();
                                   }
                               });
                        if (foundStream != null)
                        {
                            StreamReplaced(foundStream, foundStream);
                            return true;
                        }
                    }

                }
            }

            return false;
        }

        /// <summary>
        /// Names of streams whose stored last encoder IP is exactly the given string; an empty
        /// array when none match.
        /// </summary>
        internal string[] GetEncodersWithSameIPAddress(string ipAddress)
        {
            return (string[])Globals.MyLockToReturnObject(mConfigLock, "mConfigLock", () =>
                                {
                                    List<string> temp = new List<string>();
                                    foreach (Stream s in mStreams)
                                    {
                                        if (s.LastStoredEncoderIPAddress == ipAddress)
                                        {
                                            temp.Add(s.Name);
                                        }
                                    }
                                    return temp.ToArray();
                                });
        }

        /// <summary>
        /// Cleans the unknown-encoder list before returning a copy of it: exact duplicates are
        /// removed, along with ids that now equal a stream Guid. If anything was removed the
        /// volatile save flag is raised.
        /// </summary>
        internal string[] GetUnknownEncoders()
        {
            return (string[])Globals.MyLockToReturnObject(mConfigLock, "mConfigLock", () =>
                                {
                                    bool changed = false;
                                    // Keeps the first occurrence of each id. Example: [A, B, A, A]
                                    // becomes [A, B] while i is 0. The matching is exact and
                                    // case-sensitive, unlike AddUnknownEncoder.
                                    for (int i = 0; i < mUnknownEncoders.Count; i++)
                                    {
                                        string s = mUnknownEncoders[i];
                                        while (true)
                                        {
                                            int index = mUnknownEncoders.IndexOf(s, i + 1);
                                            if (index < 0)
                                            {
                                                break;
                                            }

                                            mUnknownEncoders.RemoveAt(index);
                                            changed = true;
                                        }
                                    }

                                    try
                                    {
                                        // Walks backwards so that removing an entry does not skip
                                        // the one that follows. The comparison with s.Guid is
                                        // case-sensitive.
                                        for (int i = mUnknownEncoders.Count - 1; i > -1; i--)
                                        {
                                            string guid = mUnknownEncoders[i];
                                            foreach (Stream s in mStreams)
                                            {
                                                if (s.Guid == guid)
                                                {
                                                    mUnknownEncoders.RemoveAt(i);
                                                    changed = true;
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                    catch
                                    {
                                    }
                                    if (changed)
                                    {
                                        SaveVolatile();
                                    }
                                    return mUnknownEncoders.ToArray();
                                });
        }

        /// <summary>
        /// Case-insensitive Guid lookup returning the stream's name, or null when there is no
        /// match.
        /// </summary>
        private string GetNameFromGuid(string StreamGuid)
        {
            string lcaseGuid = StreamGuid.ToLower();
            return (string)Globals.MyLockToReturnObject(mStreams, "mStreams", () =>
            {
                foreach (Stream stream in mStreams)
                {
                    if (stream.Guid.ToLower() == lcaseGuid)
                    {
                        return stream.Name;
                    }
                }
                return null;
            });
        }

        /// <summary>
        /// Checks a plain password. Configured users are tried first, with a case-insensitive name
        /// and an exact password. Then dynamic users are tried, with an exact name. Returns null on
        /// failure. A dynamic user whose name matched but whose password did not is written to the
        /// activity log.
        /// </summary>
        public User AuthenticateUser(string userName, string pwd)
        {
            User user = null;
            Globals.MyLock(mConfigLock, "mConfigLock", () =>
                                {
                                    user = GetUser(userName, pwd);
                                    if (user == null)
                                    {
                                        var users = _dynamicUsers.Where(x => x.Name == userName).ToList();
                                        if (users.Count() > 0)
                                        {
                                            var u = users[0];
                                            if (u.Password == pwd)
                                            {
                                                user = u;
                                                return;
                                            }
                                            ActivityLog.Instance.Log(string.Format("Invalid DynamicUser:{0}", userName));
                                        }
                                    }
                                });
            return user;
        }

        /// <summary>
        /// Digest login. The client sends Base64(SHA-1(nonce, date string, password)), and the
        /// server computes the same digest from the stored password. Configured users come first,
        /// then dynamic users, as in the plain version.
        /// </summary>
        public User AuthenticateUser(string userName, string hashedPassword, string datestring, string nonce)
        {
            User user = null;
            Globals.MyLock(mConfigLock, "mConfigLock", () =>
            {
                user = GetUser(userName, hashedPassword, datestring, nonce);
                if (user == null)
                {
                    var users = _dynamicUsers.Where(x => x.Name == userName).ToList();
                    if (users.Count() > 0)
                    {
                        var u = users[0];
                        if (hashedPassword == ComputePasswordDigest(u.Password, datestring, nonce))
                        {
                            user = u;
                            return;
                        }
                        ActivityLog.Instance.Log(string.Format("Invalid DynamicUser:{0}", userName));
                    }
                }
            });
            return user;
        }
        /// <summary>
        /// Finds a stream by name without regard to case. An empty name, or the configured default
        /// channel name, is first swapped for the name of the user's dynamic stream when the user
        /// has one that exists. Example: a request for "" from a user whose dynamic stream is
        /// "Lobby" looks up "lobby". Returns null when nothing matches.
        /// </summary>
        internal Stream GetStream(string streamName, User user)
        {
            Stream retVal = null;

            Globals.MyLock(mConfigLock, "mConfigLock", () =>
                                {
                                    streamName = streamName.ToLower();
                                    if (streamName.Length == 0 || streamName == Settings.Default.DefaultChannelName.ToLower())
                                    {
                                        if (user != null && !string.IsNullOrEmpty(user.DynamicStream))
                                        {
                                            Stream dynstream = GetStreamFromGuid(user.DynamicStream);
                                            if (dynstream != null)
                                            {
                                                streamName = dynstream.Name.ToLower();
                                            }
                                        }
                                    }
                                    // A default-channel request from a user with no dynamic stream
                                    // still searches for a stream literally named like the default
                                    // channel.
                                    foreach (Stream stream in mStreams)
                                    {
                                        if (stream.Name.ToLower() == streamName)
                                        {
                                            retVal = stream;
                                            break;
                                        }
                                    }
                                });
            return retVal;
        }

        /// <summary>
        /// Stops the encoder listeners and sets them to null, stops every stream, and signals the
        /// volatile thread to make its last pass and exit. The listener fields are null afterwards,
        /// so a second call skips them.
        /// </summary>
        public void StopAll()
        {
            // The UDP handler is unhooked before Stop so no more datagrams reach UdpSessionManager
            // while the listener shuts down.
            if (mEncoderListenerUdp != null)
            {
                mEncoderListenerUdp.DataReceived -= UdpSessionManager.DataReceived;
                mEncoderListenerUdp.Stop();
                mEncoderListenerUdp = null;
            }
            if (mSecureEncoderListenerUdp != null)
            {
                mSecureEncoderListenerUdp.DataReceived -= UdpSessionManager.DataReceived;
                mSecureEncoderListenerUdp.Stop();
                mSecureEncoderListenerUdp = null;
            }
            if (mEncoderListener != null)
            {
                mEncoderListener.Stop();
                mEncoderListener = null;
            }
            if (mSecureEncoderListener != null)
            {
                mSecureEncoderListener.Stop();
                mSecureEncoderListener = null;
            }
            Globals.MyLock(mConfigLock, "mConfigLock", () =>
                                {
                                    foreach (Stream stream in mStreams)
                                    {
                                        stream.Stop();
                                    }
                                    // Setting Terminate makes the thread's wait return early. It
                                    // then makes one final write if a save is pending and ends;
                                    // dropping the reference makes SaveVolatile a no-op until
                                    // StartAll runs again.
                                    if (mVolatileSaveState != null)
                                    {
                                        mVolatileSaveState.Terminate.Set();
                                        mVolatileSaveState = null;
                                    }
                                });
        }

        /// <summary>
        /// Starts streams within the licence limits, opens the encoder listeners the settings ask
        /// for, and starts the volatile save thread. Calling it twice without StopAll in between
        /// would create a second set of listeners and a second thread.
        /// </summary>
        public void StartAll()
        {
            Globals.MyLock(mConfigLock, "mConfigLock", () =>
                                {
                                    // Local counters that each licensed stream uses up in list
                                    // order. Example: with MaxVB2XEncoders at 2 and three VB2X
                                    // streams, the first two start and the third is marked
                                    // CantRun.
                                    int unrestrictedAvailable = Program.ServerLicence.MaxUnrestrictedEncoders;
                                    int vb3xAvailable = Program.ServerLicence.MaxVB3XEncoders;
                                    int vb2xAvailable = Program.ServerLicence.MaxVB2XEncoders;
                                    int vb1xAvailable = Program.ServerLicence.MaxVB1XEncoders;
                                    int vb1xPoolAvailable = Program.ServerLicence.MaxVB1XPoolEncoders;

                                    bool startStream = false;
                                    for (int i = 0; i < mStreams.Count; i++)
                                    {
                                        startStream = false;
                                        // A licence type not listed here leaves startStream false,
                                        // so such a stream is always marked CantRun.
                                        switch (mStreams[i].EncoderLicenceType)
                                        {
                                            case EncoderLicenceType.Unrestricted:
                                                if (unrestrictedAvailable > 0)
                                                {
                                                    unrestrictedAvailable--;
                                                    startStream = true;
                                                }
                                                break;

                                            case EncoderLicenceType.VB3X:
                                                if (vb3xAvailable > 0)
                                                {
                                                    vb3xAvailable--;
                                                    startStream = true;
                                                }
                                                break;

                                            case EncoderLicenceType.VB2X:
                                                if (vb2xAvailable > 0)
                                                {
                                                    vb2xAvailable--;
                                                    startStream = true;
                                                }
                                                break;

                                            // VB1X and VB1XBodycam share the same two pools;
                                            // IsPoolLicence decides which pool the stream draws
                                            // from.
                                            case EncoderLicenceType.VB1X:
                                            case EncoderLicenceType.VB1XBodycam:
                                                if (mStreams[i].IsPoolLicence)
                                                {
                                                    if (vb1xPoolAvailable > 0)
                                                    {
                                                        vb1xPoolAvailable--;
                                                        startStream = true;
                                                    }
                                                }
                                                else
                                                {
                                                    if (vb1xAvailable > 0)
                                                    {
                                                        vb1xAvailable--;
                                                        startStream = true;
                                                    }
                                                }
                                                break;
                                        }

                                        if (startStream)
                                        {
                                            mStreams[i].Start();
                                        }
                                        else
                                        {
                                            mStreams[i].StreamState = StreamState.CantRun;
                                        }
                                    }

                                    // Standard or Both opens the plain listener on EncoderPort,
                                    // plus a UDP listener on the same port number when UDP is on.
                                    if (Settings.Default.EncoderConnections == SocketType.Standard || Settings.Default.EncoderConnections == SocketType.Both)
                                    {
                                        mEncoderListener = new V264EncoderListener(Settings.Default.EncoderPort);
                                        mEncoderListener.Start();

                                        if (Settings.Default.EncoderUdpEnable)
                                        {
                                            mEncoderListenerUdp = new UdpListener(Settings.Default.EncoderPort);
                                            SetupUdpListener(mEncoderListenerUdp);
                                            mEncoderListenerUdp.DataReceived += UdpSessionManager.DataReceived;
                                            mEncoderListenerUdp.Start();
                                        }
                                    }
                                    // SSL or Both opens the secure listener only when the server
                                    // licence allows SSL and a certificate is loaded; otherwise no
                                    // secure port is opened.
                                    if (Settings.Default.EncoderConnections == SocketType.SSL || Settings.Default.EncoderConnections == SocketType.Both)
                                    {
                                        if (Program.ServerLicence.AllowSSL && Program.Certificate != null)
                                        {
                                            mSecureEncoderListener = new V264EncoderListener(Settings.Default.EncoderSecurePort, Program.Certificate);
                                            mSecureEncoderListener.Start();

                                            if (Settings.Default.EncoderUdpEnable)
                                            {
                                                mSecureEncoderListenerUdp = new UdpListener(Settings.Default.EncoderSecurePort);
                                                SetupUdpListener(mSecureEncoderListenerUdp);
                                                mSecureEncoderListenerUdp.DataReceived += UdpSessionManager.DataReceived;
                                                mSecureEncoderListenerUdp.Start();
                                            }
                                        }
                                    }
                                    // Starts from the volatile file index that
                                    // LoadVolatileProperties chose, so the first write goes to the
                                    // other, older file.
                                    mVolatileSaveState = new VolatileSaveState(mVolatilePropertyFile);
                                    mVolatileSaveState.Thread = new Thread(SaveVolatilePropertiesThread);
                                    mVolatileSaveState.Thread.Start(mVolatileSaveState);
                                });
        }

        /// <summary>
        /// Sizes the UDP socket buffers from the number of configured streams, counting every
        /// stream whether connected or not, times the per-encoder setting, with 65536 bytes as the
        /// minimum. Example: 10 streams at 4096 bytes give 40960, which is raised to 65536, while
        /// 100 streams give 409600.
        /// </summary>
        private void SetupUdpListener(UdpListener listener)
        {
            if (listener == null)
            {
                return;
            }

            int bufferSizePerEncoder = Settings.Default.UdpBufferSizeForEncoder;

            int connectedEncoders = 0;
            Stream[] streams = GetStreams();
            if (streams != null)
            {
                connectedEncoders = streams.Count();
            }

            int desiredTotalBufferSize = connectedEncoders * bufferSizePerEncoder;
            if (desiredTotalBufferSize < 65536)
            {
                desiredTotalBufferSize = 65536;
            }
            listener.SetUDPBufferSizes(desiredTotalBufferSize);
        }

        /// <summary>
        /// Writes the full configuration under the lock; the public way to save without changing
        /// anything.
        /// </summary>
        public void Save()
        {
            Globals.MyLock(mConfigLock, "mConfigLock", () =>
                                {
                                    InternalSave();
                                });
        }

        /// <summary>
        /// Only marks a volatile save as pending; the background thread writes it within about 20
        /// seconds. Before StartAll or after StopAll there is no state object, and the request is
        /// dropped.
        /// </summary>
        public void SaveVolatile()
        {
            Globals.MyLock(mConfigLock, "mConfigLock", () =>
                                {
                                    if (mVolatileSaveState != null)
                                    {
                                        mVolatileSaveState.SaveRequired = true;
                                    }
                                });
        }

        /// <summary>
        /// Serialises streams, users and any unknown encoders to indented UTF-8 XML without a
        /// byte-order mark, encrypts it, and overwrites config.dat. Callers must hold mConfigLock
        /// and must have run Load first so mConfigFileName is set.
        /// </summary>
        private void InternalSave()
        {
            using (MemoryStream ms = new MemoryStream())
            {
                // The XML is built in memory and written in one WriteAllBytes call, so an error
                // while serialising leaves the existing file untouched.
                using (XmlTextWriter writer = new XmlTextWriter(ms, new UTF8Encoding(false)))
                {
                    writer.Formatting = Formatting.Indented;

                    writer.WriteStartDocument();
                    {
                        writer.WriteStartElement("config");
                        {
                            writer.WriteStartElement("streams");

                            foreach (Stream stream in mStreams)
                            {
                                stream.WriteXml(writer);
                            }

                            writer.WriteEndElement();
                        }
                        {
                            writer.WriteStartElement("users");

                            foreach (User user in mUsers)
                            {
                                user.WriteXml(writer);
                            }

                            writer.WriteEndElement();
                        }
                        // The unknownencoders element is written only when the list is not empty;
                        // the loader treats a missing element as an empty list.
                        if (mUnknownEncoders != null && mUnknownEncoders.Count > 0)
                        {
                            writer.WriteStartElement("unknownencoders");

                            foreach (string encoder in mUnknownEncoders)
                            {
                                writer.WriteStartElement("encoder");

                                writer.WriteAttributeString("id", encoder);

                                writer.WriteEndElement();
                            }

                            writer.WriteEndElement();
                        }

                        writer.WriteEndElement();
                    }
                    writer.WriteEndDocument();
                }

                // The creation time read before the write is put back afterwards, so it keeps the
                // original value even though the file is rewritten.
                DateTime ct = File.GetCreationTime(mConfigFileName);
                File.WriteAllBytes(mConfigFileName, Encrypt(ms.ToArray()));
                File.SetCreationTime(mConfigFileName, ct);

                // The main file now holds the current unknown-encoder list, so a pending volatile
                // save is no longer needed.
                if (mVolatileSaveState != null)
                {
                    mVolatileSaveState.SaveRequired = false;
                }

                // Deletes config.vol1 and config.vol2, so a later Load finds no volatile file
                // unless the background thread writes one after this point.
                DeleteVolatileProperties();
            }
        }

        /// <summary>
        /// Appends the configuration in configFile to the given lists without clearing them first.
        /// Decryption or XML errors throw, and the backup validation relies on that.
        /// backupMainConfig also writes a .BAK copy, and loadVolatile applies the newest volatile
        /// file on top.
        /// </summary>
        private void InternalLoadOfData(string configFile, ref List<Stream> streams, ref List<User> users, ref List<string> unknownEncoders, bool backupMainConfig, bool loadVolatile)
        {
            // Migration: when the file is missing but a same-named .xml sits beside it, for
            // example config.xml next to config.dat, the plain XML is encrypted into the expected
            // file and the .xml is deleted.
            if (!File.Exists(configFile))
            {
                // Check for legacy
                string legacyFile = Path.Combine(Path.GetDirectoryName(configFile), string.Format("{0}.xml", Path.GetFileNameWithoutExtension(configFile)));
                if (File.Exists(legacyFile))
                {
                    File.WriteAllBytes(configFile, Encrypt(File.ReadAllBytes(legacyFile)));
                    File.Delete(legacyFile);
                }
            }

            if (File.Exists(configFile))
            {
                XmlDocument settingsDocument = new XmlDocument();
                // Decrypt throws CryptographicException on a damaged file or bad padding, and
                // LoadXml throws on malformed text; neither is caught here.
                settingsDocument.LoadXml(Encoding.UTF8.GetString(Decrypt(File.ReadAllBytes(configFile))));

                // A failed .BAK copy is ignored so that loading still goes ahead.
                if (backupMainConfig)
                {
                    // Backup
                    /* if this fails we should not stop; between restarts of the app some cleanup may need to happen*/
                    try
                    {
                        File.Copy(configFile, string.Format("{0}.BAK", configFile), true);
                    }
                    catch { }

                }
                XPathNavigator navigator = settingsDocument.CreateNavigator();
                XPathExpression expression = navigator.Compile("config/streams/stream");
                XPathNodeIterator iterator = navigator.Select(expression);
                while (iterator.MoveNext())
                {
                    IHasXmlNode item = iterator.Current as IHasXmlNode;
                    if (item != null)
                    {
                        // Stream.Create may return null for an entry it does not handle, and such
                        // an entry is skipped instead of failing the load.
                        Stream stream = Stream.Create(item.GetNode());
                        if (stream != null)
                        {
                            int insertPosition = streams.Count;

                            // Streams use the same insertion rule as at run time, so order on load
                            // matches order after creates and replaces.
                            if (Settings.Default.SortStreams == true)
                            {
                                for (int i = 0; i < streams.Count; i++)
                                {
                                    if (_naturalStringComparer.Compare(stream.Name, streams[i].Name) <= 0)
                                    {
                                        insertPosition = i;
                                        break;
                                    }
                                }
                            }

                            streams.Insert(insertPosition, stream);
                        }
                    }
                }
                expression = navigator.Compile("config/users/user");
                iterator = navigator.Select(expression);
                while (iterator.MoveNext())
                {
                    int insertPosition = users.Count;
                    IHasXmlNode item = iterator.Current as IHasXmlNode;
                    if (item != null)
                    {
                        // Users are sorted every time, whatever SortStreams says.
                        User user = new User(item.GetNode());

                        for (int i = 0; i < users.Count; i++)
                        {
                            if (_naturalStringComparer.Compare(user.Name, users[i].Name) <= 0)
                            {
                                insertPosition = i;
                                break;
                            }
                        }

                        users.Insert(insertPosition, user);
                    }
                }
                expression = navigator.Compile("config/unknownencoders/encoder");
                iterator = navigator.Select(expression);
                while (iterator.MoveNext())
                {
                    IHasXmlNode item = iterator.Current as IHasXmlNode;
                    if (item != null)
                    {
                        // Ids are trimmed, and missing or blank id attributes are skipped.
                        string encoder = item.GetNode()?.SelectSingleNode("@id")?.InnerText?.Trim();
                        if (!string.IsNullOrEmpty(encoder))
                        {
                            unknownEncoders.Add(encoder);
                        }
                    }
                }
                // The volatile overlay may replace the unknown-encoder list that was just read, as
                // long as the chosen volatile file lists at least one encoder.
                if (loadVolatile)
                {
                    LoadVolatileProperties(streams, users, ref unknownEncoders);
                }
            }
        }

        /// <summary>
        /// The members are cleared before loading because InternalLoadOfData only appends. A throw
        /// part way through leaves the lists partly filled.
        /// </summary>
        private void InternalLoad()
        {
            mStreams.Clear();
            mUsers.Clear();
            mUnknownEncoders.Clear();

            mConfigFileName = GetConfigFileName();
            InternalLoadOfData(mConfigFileName, ref mStreams, ref mUsers, ref mUnknownEncoders, true, true);
        }

        /// <summary>
        /// config.dat in the folder of the running assembly; the backups, lastBackupTime.dat and
        /// the volatile files sit in the same folder.
        /// </summary>
        internal static string GetConfigFileName()
        {
            string retval = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "config.dat");
            return retval;
        }

        /// <summary>
        /// Case-insensitive Guid lookup over mStreams; the caller must hold mConfigLock.
        /// </summary>
        private Stream _GetStream(string streamGuid)
        {
            Stream retval = null;
            foreach (var stream in mStreams)
            {
                if (stream.Guid.ToUpper() == streamGuid.ToUpper())
                {
                    retval = stream;
                    break;
                }
            }
            return retval;
        }
        /// <summary>
        /// Case-insensitive Guid lookup over configured users only; dynamic users are not found.
        /// </summary>
        private User GetUser(string guid)
        {
            User foundUser = null;
            foreach (User user in mUsers)
            {
                if (user.Guid.ToLower() == guid.ToLower())
                {
                    foundUser = user;
                    break;
                }
            }
            return foundUser;
        }

        /// <summary>
        /// Case-insensitive name lookup over configured users; CreateUser and UpdateUser use it to
        /// keep names unique.
        /// </summary>
        private User GetUserByName(string name)
        {
            User foundUser = null;
            foreach (User user in mUsers)
            {
                if (user.Name.ToLower() == name.ToLower())
                {
                    foundUser = user;
                    break;
                }
            }
            return foundUser;
        }

        /// <summary>
        /// The name is matched without regard to case and the password must match exactly; null
        /// when no user passes both.
        /// </summary>
        private User GetUser(string username, string password)
        {
            User retVal = null;
            foreach (User user in mUsers)
            {
                if (user.Name.ToLower() == username.ToLower() && user.Password == password)
                {
                    retVal = user;
                    break;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Only the first user whose name matches is checked; a digest mismatch ends the search
        /// with null rather than trying further users.
        /// </summary>
        private User GetUser(string username, string hashedPassword, string datestring, string nonce)
        {
            User retVal = null;
            foreach (User user in mUsers)
            {
                if (user.Name.ToLower() == username.ToLower())
                {
                    string mypassword = ComputePasswordDigest(user.Password, datestring, nonce);
                    if (hashedPassword != mypassword)
                    {
                        break;
                    }
                    retVal = user;
                    break;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Joins the Base64-decoded nonce, the UTF-8 date string and the UTF-8 password, hashes the
        /// result with SHA-1, and returns it as Base64. A nonce that is not valid Base64 throws
        /// FormatException.
        /// </summary>
        private static string ComputePasswordDigest(string password, string datestring, string nonce)
        {
            byte[] bnonce = Convert.FromBase64String(nonce);
            byte[] bDatestring = Encoding.UTF8.GetBytes(datestring);
            byte[] bPassword = Encoding.UTF8.GetBytes(password);
            // Example: a 16-byte nonce, a 20-byte date string and an 8-byte password give a
            // 44-byte buffer, with the parts starting at offsets 0, 16 and 36.
            byte[] bConcatData = new byte[bnonce.Length + bDatestring.Length + bPassword.Length];
            System.Buffer.BlockCopy(bnonce, 0, bConcatData, 0, bnonce.Length);
            System.Buffer.BlockCopy(bDatestring, 0, bConcatData, bnonce.Length, bDatestring.Length);
            System.Buffer.BlockCopy(bPassword, 0, bConcatData, bnonce.Length + bDatestring.Length, bPassword.Length);

            SHA1 hash = System.Security.Cryptography.SHA1.Create();
            byte[] hashBytes = hash.ComputeHash(bConcatData);
            return System.Convert.ToBase64String(hashBytes);
        }

        /// <summary>
        /// Returns a snapshot array of configured users; dynamic users are not included.
        /// </summary>
        internal User[] GetUsers()
        {
            return (User[])Globals.MyLockToReturnObject(mConfigLock, "mConfigLock", () =>
                                {
                                    return mUsers.ToArray();
                                });
        }

        /// <summary>
        /// Adds a configured user unless another user already has the name, compared without regard
        /// to case; in that case it returns null and raises no event. The user goes into sorted
        /// position and the file is saved if asked. If the save throws, the insert is undone and
        /// the exception goes to the caller.
        /// </summary>
        public User CreateUser(string name, string password, List<string> streams, string dynamicStream, bool allowPTZ, bool allowProfile, bool allowInput, bool allowFileAccess, bool allowEventAccess, bool allowFileDelete, bool allowEventDelete, bool allowAlarmOutput, bool allowAudioOutput, bool allowUserConfiguration, bool allowAdmin, bool allowRecordControl, bool allowLocalRecord, bool allowLocalSnapshot, bool encryptionServices, bool allowRemoteServices, string mobileApplictionConfigXml, bool isSuperUser, bool allowVB1xViewer, bool allowWebViewer, bool allowWebAdvancedViewer, bool saveChanges = true)
        {
            User retval = null;
            Globals.MyLock(mConfigLock, "mConfigLock", () =>
                                {
                                    if (GetUserByName(name) == null)
                                    {
                                        retval = new User(System.Guid.NewGuid().ToString(), name, password, streams, dynamicStream, allowPTZ, allowProfile, allowInput, allowFileAccess, allowEventAccess, allowFileDelete, allowEventDelete, allowAlarmOutput, allowAudioOutput, allowUserConfiguration, allowAdmin, allowRecordControl, allowLocalRecord, allowLocalSnapshot, encryptionServices, allowRemoteServices, mobileApplictionConfigXml, isSuperUser, allowVB1xViewer, allowWebViewer, allowWebAdvancedViewer,
                                            DateTime.MinValue);
                                        
                                        int insertPosition = mUsers.Count;

                                        // Example: with users [Ann, Cy] a new Bo stops at index 1,
                                        // since Bo compares before Cy.
                                        for (int i = 0; i < mUsers.Count; i++)
                                        {
                                            if (_naturalStringComparer.Compare(retval.Name, mUsers[i].Name) <= 0)
                                            {
                                                insertPosition = i;
                                                break;
                                            }
                                        }

                                        mUsers.Insert(insertPosition, retval);

                                        try
                                        {
                                            if (saveChanges)
                                            {
                                                InternalSave();
                                            }
                                        }
                                        catch
                                        {
                                            // Takes the list back to how it was before the insert;
                                            // retval is cleared so UserAdded is not raised.
                                            mUsers.Remove(retval);

                                            retval = null;

                                            throw;
                                        }
                                    }
                                });

            if (retval != null)
            {
                UserAdded(retval);
            }
            return retval;
        }

        /// <summary>
        /// Records a user's last connection time on a new thread, so the caller does not wait for
        /// the lock. Only the volatile save flag is raised, and an unknown guid is ignored.
        /// </summary>
        public void UpdateUserConnectionTime(string guid, DateTime lastConnected)
        {
            // We can do this on its own thread so that the client does not need to wait for it to open the session
            Thread th = new Thread(() =>
                                       {
                                           User user = null;

                                           Globals.MyLock(mConfigLock, "mConfigLock", () =>
                                                                           {
                                                                               user = GetUser(guid);
                                                                               if (user == null)
                                                                               {
                                                                                   return;
                                                                               }
                                                                               user.LastConnected = lastConnected;

                                                                               SaveVolatile();
                                                                           });
                                       });
            th.Start();
        }

        /// <summary>
        /// Replaces a user's name, password, permission flags and mobile config; the stream list
        /// and dynamic stream are left alone. An unknown guid throws ArgumentException. If another
        /// user already has the new name, compared without regard to case, nothing changes and null
        /// is returned without an event.
        /// </summary>
        public User UpdateUser(string guid, string name, string newPassword, bool allowPTZ, bool allowProfile, bool allowInput, bool allowFileAccess, bool allowEventAccess, bool allowFileDelete, bool allowEventDelete, bool allowAlarmOutput, bool allowAudioOutput, bool allowUserConfiguration, bool allowAdmin, bool allowRecordControl, bool allowLocalRecord, bool allowLocalSnapshot, bool allowEncryptionServices, bool allowRemoteServices, string mobileApplictionConfig, bool isSuperUser, bool allowVB1xViewer, bool allowWebViewer, bool allowWebAdvancedViewer)
        {
            User retval = null;
            Globals.MyLock(mConfigLock, "mConfigLock", () =>
                                {
                                    User user = GetUser(guid);
                                    if (user == null)
                                    {
                                        throw new ArgumentException("Invalid user");
                                    }
                                    User temp = GetUserByName(name);
                                    if (temp == null || temp.Guid == user.Guid)
                                    {
                                        // Compared case-sensitively, so a change in letter case
                                        // alone also triggers a re-sort.
                                        bool positionChanged = user.Name != name;

                                        user.Name = name;

                                        user.Password = newPassword;
                                        user.IsSuperUser = isSuperUser;
                                        user.AllowPTZ = allowPTZ;
                                        user.AllowProfile = allowProfile;
                                        user.AllowInput = allowInput;
                                        user.AllowFileAccess = allowFileAccess;
                                        user.AllowEventAccess = allowEventAccess;
                                        user.AllowFileDelete = allowFileDelete;
                                        user.AllowEventDelete = allowEventDelete;
                                        user.AllowAlarmOutput = allowAlarmOutput;
                                        user.AllowAudioOutput = allowAudioOutput;
                                        user.AllowUserConfiguration = allowUserConfiguration;
                                        user.AllowAdmin = allowAdmin;
                                        user.AllowRecordControl = allowRecordControl;
                                        user.AllowLocalRecord = allowLocalRecord;
                                        user.AllowLocalSnapshot = allowLocalSnapshot;
                                        user.AllowEncryptionServices = allowEncryptionServices;
                                        user.AllowRemoteServices = allowRemoteServices;
                                        user.AllowVB1XViewer = allowVB1xViewer;
                                        user.AllowWebViewer = allowWebViewer;
                                        user.AllowWebAdvancedViewer = allowWebAdvancedViewer;
                                        user.MobileApplictionConfigXml = mobileApplictionConfig;

                                        // Removing the user and inserting it again with the usual
                                        // rule keeps mUsers sorted after a rename.
                                        if (positionChanged)
                                        {
                                            /* Remove and re-insert in correct position */
                                            mUsers.Remove(user);

                                            int insertPosition = mUsers.Count;

                                            for (int i = 0; i < mUsers.Count; i++)
                                            {
                                                if (_naturalStringComparer.Compare(user.Name, mUsers[i].Name) <= 0)
                                                {
                                                    insertPosition = i;
                                                    break;
                                                }
                                            }

                                            mUsers.Insert(insertPosition, user);
                                        }

                                        InternalSave();

                                        retval = user;
                                    }
                                });
            if (retval != null)
            {
                UserUpdated(retval);
            }
            return retval;
        }

        /// <summary>
        /// Convenience overload that always saves.
        /// </summary>
        public User UpdateUserStreams(string guid, List<string> streams) { return UpdateUserStreams(guid, streams, true); }

        /// <summary>
        /// Replaces the user's stream guid list with the list passed in and saves unless save is
        /// false. UserStreamsChanged is raised whether or not it saved. An unknown guid returns
        /// null with no event.
        /// </summary>
        public User UpdateUserStreams(string guid, List<string> streams, bool save)
        {
            User retval = null;
            Globals.MyLock(mConfigLock, "mConfigLock", () =>
                                {
                                    retval = GetUser(guid);
                                    if (retval != null)
                                    {
                                        retval.Streams = streams;

                                        if (save)
                                        {
                                            InternalSave();
                                        }
                                    }
                                });
            if (retval != null)
            {
                UserStreamsChanged(retval);
            }
            return retval;
        }

        /// <summary>
        /// Removes a configured user, saves if asked, then disconnects that user's players and
        /// raises UserRemoved. An unknown guid throws ArgumentException.
        /// </summary>
        public User RemoveUser(string guid, bool saveChanges = true)
        {
            User removed = null;
            Globals.MyLock(mConfigLock, "mConfigLock", () =>
                                {
                                    removed = GetUser(guid);
                                    if (removed == null)
                                    {
                                        throw new ArgumentException("Invalid user");
                                    }
                                    mUsers.Remove(removed);

                                    if (saveChanges)
                                    {
                                        InternalSave();
                                    }
                                });
            if (removed != null)
            {
                PlayerConnectionManager.Instance.DisconnectUser(guid);

                UserRemoved(removed);
            }
            return removed;
        }

        /// <summary>
        /// Encrypts with Triple DES in ECB mode with PKCS7 padding and a fixed 16-byte key that
        /// Decrypt repeats. The output is padded to whole 8-byte blocks: 100 bytes give 104, and
        /// 104 bytes give 112, because an input that already fills its blocks gets a whole extra
        /// block.
        /// </summary>
        internal static byte[] Encrypt(byte[] input)
        {
            TripleDESCryptoServiceProvider des = new TripleDESCryptoServiceProvider();
            des.Key = new byte[]
                                 {
                                     0x11, 0x22, 0x33, 0x44, 0x55, 0x66, 0x77, 0x88, 0x99, 0xAA, 0xBB, 0xCC, 0xDD, 0xEE,
                                     0xFF, 0x10
                                 };
            des.Mode = CipherMode.ECB;
            des.Padding = PaddingMode.PKCS7;
            ICryptoTransform encryptor = des.CreateEncryptor();
            byte[] retVal = encryptor.TransformFinalBlock(input, 0, input.Length);
            encryptor.Dispose();
            des.Clear();
            return retVal;
        }

        /// <summary>
        /// Reverses Encrypt with the same key, mode and padding. Data that was not made by Encrypt,
        /// or is truncated, usually fails the padding check and throws.
        /// </summary>
        internal static byte[] Decrypt(byte[] input)
        {
            TripleDESCryptoServiceProvider des = new TripleDESCryptoServiceProvider();
            des.Key = new byte[]
                                 {
                                     0x11, 0x22, 0x33, 0x44, 0x55, 0x66, 0x77, 0x88, 0x99, 0xAA, 0xBB, 0xCC, 0xDD, 0xEE,
                                     0xFF, 0x10
                                 };
            des.Mode = CipherMode.ECB;
            des.Padding = PaddingMode.PKCS7;
            ICryptoTransform decryptor = des.CreateDecryptor();
            byte[] retVal = decryptor.TransformFinalBlock(input, 0, input.Length);
            decryptor.Dispose();
            des.Clear();
            return retVal;
        }

        /// <summary>
        /// State shared by StartAll, SaveVolatile, InternalSave, StopAll and the volatile save
        /// thread, and always read or changed under mConfigLock.
        /// </summary>
        private class VolatileSaveState
        {
            public VolatileSaveState(int fileIndex)
            {
                FileIndex = fileIndex;
                Terminate = new ManualResetEvent(false);
                Thread = null;
                SaveRequired = false;
            }

            /// <summary>
            /// Index of the volatile file written last: 1 or 2, or 0 when none has been written or
            /// loaded.
            /// </summary>
            public int FileIndex
            {
                get;
                set;
            }

            public Thread Thread
            {
                get;
                set;
            }

            /// <summary>
            /// Set by StopAll to end the thread; the thread closes it on exit.
            /// </summary>
            public ManualResetEvent Terminate
            {
                get;
                set;
            }

            /// <summary>
            /// Raised by SaveVolatile and cleared by InternalSave or by a successful volatile
            /// write.
            /// </summary>
            public bool SaveRequired
            {
                get;
                set;
            }
        }

        /// <summary>
        /// Set by LoadVolatileProperties to the index of the newest readable volatile file, or 0,
        /// and handed to the thread by StartAll.
        /// </summary>
        private int mVolatilePropertyFile = 0;

        private VolatileSaveState mVolatileSaveState = null;

        /// <summary>
        /// Builds config.vol1 or config.vol2 in the folder that holds config.dat.
        /// </summary>
        private string GetVolatilePropertiesFilePath(int index)
        {
            return (Path.Combine(Path.GetDirectoryName(GetConfigFileName()), string.Format("config.vol{0}", index)));
        }

        /// <summary>
        /// Delete errors are ignored, so a locked volatile file is simply left in place.
        /// </summary>
        private void DeleteVolatileProperties()
        {
            SafeDeleteFile(GetVolatilePropertiesFilePath(1));

            SafeDeleteFile(GetVolatilePropertiesFilePath(2));
        }

        private void SafeDeleteFile(string filepath)
        {
            try
            {
                if (File.Exists(filepath))
                {
                    File.Delete(filepath);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Chooses the newer of config.vol1 and config.vol2 by stored timestamp and overlays
        /// last-connected times and last encoder IPs onto the loaded streams and users. It may also
        /// replace the unknown-encoder list. Every stream is cast to V264LiveStream here.
        /// </summary>
        private void LoadVolatileProperties(List<Stream> streams, List<User> users, ref List<string> unknownEnc)
        {
            long timeStamp1;
            XmlDocument doc1;
            timeStamp1 = GetVolatileDocumentAndTimestamp(1, out doc1);

            long timeStamp2;
            XmlDocument doc2;
            timeStamp2 = GetVolatileDocumentAndTimestamp(2, out doc2);


            // -1 means missing or unreadable, and a tie goes to file 1. Example: -1 and 500 choose
            // 2; 700 and 700 choose 1; -1 and -1 choose 0, and nothing is applied.
            mVolatilePropertyFile = ((timeStamp1 > -1) ? ((timeStamp1 >= timeStamp2) ? 1 : 2) : ((timeStamp2 > -1) ? 2 : 0));

            XmlDocument doc = ((mVolatilePropertyFile == 1) ? doc1 : ((mVolatilePropertyFile == 2) ? doc2 : null));

            if (doc != null)
            {
                foreach (Stream stream in streams)
                {
                    // Ticks are parsed as a long and rebuilt into a DateTime; entries that fail to
                    // parse keep the value from the main file.
                    XmlNode node = doc.SelectSingleNode(string.Format("/settings/streams/stream[@guid='{0}']/lastconnected", stream.Guid));
                    if (node != null)
                    {
                        long value;
                        if (long.TryParse(node.InnerText, out value))
                        {
                            stream.LastConnected = new DateTime(value);
                        }
                    }
                    node = doc.SelectSingleNode(string.Format("/settings/streams/stream[@guid='{0}']/lastencoderip", stream.Guid));
                    if (node != null)
                    {
                        ((V264LiveStream)stream).LastStoredEncoderIPAddress = node.InnerText;
                        IPAddress ip;
                        // An encoder IP stored as an IPv4-mapped IPv6 address is kept in its plain
                        // IPv4 form, so equality checks in GetEncodersWithSameIPAddress see the
                        // same text as other IPv4 entries.
                        if (!string.IsNullOrEmpty(node.InnerText) && IPAddress.TryParse(node.InnerText, out ip) && ip.IsIPv4MappedToIPv6)
                        {
                            ((V264LiveStream)stream).LastStoredEncoderIPAddress = ip.MapToIPv4().ToString();
                        }
                    }
                }

                
                foreach (User user in users)
                {
                    XmlNode node = doc.SelectSingleNode(string.Format("/settings/users/user[@guid='{0}']/lastconnected", user.Guid));
                    if (node != null)
                    {
                        long value;
                        if (long.TryParse(node.InnerText, out value))
                        {
                            user.LastConnected = new DateTime(value);
                        }
                    }
                }

                // The list is replaced when the file has at least one encoder element, even if
                // every id in it is blank; no element at all keeps the list from the main file.
                List<string> unknownEncoders = null;
                XmlNodeList list = doc.SelectNodes("/settings/unknownencoders/encoder");
                if (list.Count > 0)
                {
                    unknownEncoders = new List<string>();

                    foreach (XmlNode encoder in list)
                    {
                        string id = encoder.SelectSingleNode("@id")?.InnerText?.Trim();
                        if (!string.IsNullOrEmpty(id))
                        {
                            unknownEncoders.Add(id);
                        }
                    }
                }

                if (unknownEncoders != null)
                {
                    unknownEnc = unknownEncoders;
                }
            }
        }

        /// <summary>
        /// Loads a volatile file and returns its timestamp ticks. A missing file, a parse error or
        /// a missing timestamp gives -1 with a null document.
        /// </summary>
        private long GetVolatileDocumentAndTimestamp(int index, out XmlDocument document)
        {
            document = null;
            long retVal = -1;
            try
            {
                string filepath = GetVolatilePropertiesFilePath(index);
                if (File.Exists(filepath))
                {
                    document = new XmlDocument();
                    document.Load(filepath);
                    retVal = long.Parse(document.SelectSingleNode("/settings/timestamp").InnerText);
                }
            }
            catch
            {
                document = null;
            }
            return retVal;
        }

        /// <summary>
        /// Background loop that wakes every 20 seconds, or at once when Terminate is set, and
        /// writes the volatile file while a save is pending. Writes alternate between the two
        /// files, so the newer file survives a failed write. One last pass runs after Terminate,
        /// and the event is then closed.
        /// </summary>
        private void SaveVolatilePropertiesThread(object arg)
        {
            VolatileSaveState state = arg as VolatileSaveState;
            if (state == null)
            {
                return;
            }
            if (state.Terminate == null)
            {
                return;
            }

            bool newlyWrittenFile = false;
            int nextIndex = 0;
            bool set = false;
            do
            {
                // True only once Terminate has been set; that pass is the last one.
                set = state.Terminate.WaitOne(20000);

                Globals.MyLock(mConfigLock, "mConfigLock", () =>
                {
                    try
                    {
                        if (state.SaveRequired)
                        {
                            // Normally switches to the other file: 0 or 2 go to 1, and 1 goes to
                            // 2. On the final pass after a pass that wrote a file, it writes the
                            // same index again, so the newest file is overwritten and not the
                            // older one.
                            nextIndex = (set == false || newlyWrittenFile == false) ? ((state.FileIndex == 2) ? 1 : state.FileIndex + 1) : state.FileIndex;

                            using (XmlTextWriter writer = new XmlTextWriter(GetVolatilePropertiesFilePath(nextIndex),
                                               new UTF8Encoding(false)))
                            {
                                writer.Formatting = Formatting.Indented;

                                writer.WriteStartDocument();
                                {
                                    writer.WriteStartElement("settings");

                                    // Timestamp in UTC ticks, which LoadVolatileProperties
                                    // compares to pick the newer file.
                                    writer.WriteElementString("timestamp", DateTime.UtcNow.Ticks.ToString());

                                    writer.WriteStartElement("streams");

                                    foreach (Stream stream in mStreams)
                                    {
                                        writer.WriteStartElement("stream");
                                        writer.WriteAttributeString("guid", stream.Guid);

                                        writer.WriteElementString("lastconnected", stream.LastConnected.Ticks.ToString());
                                        // Every stream is cast to V264LiveStream here as well.
                                        writer.WriteElementString("lastencoderip", ((V264LiveStream)stream).GetEncoderIPAddress());

                                        writer.WriteEndElement();
                                    }

                                    writer.WriteEndElement();

                                    writer.WriteStartElement("users");

                                    foreach (User user in mUsers)
                                    {
                                        writer.WriteStartElement("user");
                                        writer.WriteAttributeString("guid", user.Guid);

                                        writer.WriteElementString("lastconnected", user.LastConnected.Ticks.ToString());

                                        writer.WriteEndElement();
                                    }

                                    writer.WriteEndElement();

                                    if (mUnknownEncoders != null && mUnknownEncoders.Count > 0)
                                    {
                                        writer.WriteStartElement("unknownencoders");

                                        foreach (string encoder in mUnknownEncoders)
                                        {
                                            writer.WriteStartElement("encoder");
                                            writer.WriteAttributeString("id", encoder);
                                            writer.WriteEndElement();
                                        }

                                        writer.WriteEndElement();
                                    }

                                    writer.WriteEndElement();
                                }
                                writer.WriteEndDocument();
                            }

                            // Updated only after the writer closed without an exception; after a
                            // failed write SaveRequired stays set and the next pass tries again
                            // with the same choice of file.
                            state.FileIndex = nextIndex;
                            newlyWrittenFile = true;

                            state.SaveRequired = false;
                        }
                        else
                        {
                            // A pass with nothing to write resets this, so a later final pass goes
                            // back to alternating files.
                            newlyWrittenFile = false;
                        }
                    }
                    catch
                    {
                    }
                });
            } while (set == false);

            // Errors on Close are ignored because the thread is ending anyway.
            try
            {
                state.Terminate.Close();
            }
            catch
            {
            }
        }
    }
}
