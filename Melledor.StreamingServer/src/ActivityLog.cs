using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using Melledor.StreamingServer.Properties;

namespace Melledor.StreamingServer
{
    // Responsible for writing information to the activity log
    public sealed class ActivityLog
    {
        private object _instanceLock = new object();

        // Log file writer thread
        private System.Threading.Thread _thread;
        // Event signalled to terminate the log file writer thread
        private ManualResetEvent _terminate;
        // Event signalled when a log entry has been added
        private ManualResetEvent _entryAdded;

        // Handle to the log entry queue and it's lock
        private Queue<LogEntry> _entries;
        private object _entriesLock;

        // Folder into which to write log files
        private String _folder;

        // File match filter
        private string _filter;

        private ActivityLog()
        {
            _folder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // The eight question marks act as a GetFiles wildcard for housekeeping and as the slot
            // GenerateFileName fills with a yyyyMMdd date, so each day gets one file.
            _filter = "VSS_????????.log";
        }

        public static ActivityLog Instance
        {
            get { return Nested.instance; }
        }

        /// <summary>
        /// The empty static constructor prevents beforefieldinit, so the instance is built
        /// thread-safely on the first read of Instance.
        /// </summary>
        private class Nested
        {
            static Nested()
            {
            }

            internal static readonly ActivityLog instance = new ActivityLog();
        }

        public void Start()
        {
            // A negative ActivityLogDays turns logging off: Start, Stop and Log all do nothing.
            if (Settings.Default.ActivityLogDays >= 0)
            {
                lock (_instanceLock)
                {
                    if (_thread == null)
                    {
                        _terminate = new ManualResetEvent(false);
                        _entryAdded = new ManualResetEvent(false);

                        _entries = new Queue<LogEntry>();
                        _entriesLock = new object();

                        _thread = new System.Threading.Thread(Run);
                        // A background thread does not keep the process alive, so entries still
                        // queued at exit without Stop are not written.
                        _thread.IsBackground = true;
                        _thread.Start();
                    }
                }
            }
        }

        public void Stop()
        {
            if (Settings.Default.ActivityLogDays >= 0)
            {
                lock (_instanceLock)
                {
                    if (_terminate != null)
                    {
                        // Signal before joining, or Join would wait forever. The thread still
                        // writes any queued entries before it exits.
                        _terminate.Set();
                    }

                    if (_thread != null)
                    {
                        _thread.Join();
                    }

                    // The events are closed only after Join, since Run waits on them. Nulling
                    // every field makes Log a no-op and lets Start begin anew.
                    if (_terminate != null)
                    {
                        try
                        {
                            _terminate.Close();
                        }
                        catch
                        {
                            // ignore
                        }
                        finally
                        {
                            _terminate = null;
                        }
                    }

                    if (_entryAdded != null)
                    {
                        try
                        {
                            _entryAdded.Close();
                        }
                        catch
                        {
                            // ignore
                        }
                        finally
                        {
                            _entryAdded = null;
                        }
                    }

                    _entries = null;
                    _entriesLock = null;
                    _thread = null;
                }
            }
        }

        // Write text to log entry file
        public void AuditLog(string text)
        {
            // The text becomes a format string with no arguments, so any literal brace must be
            // doubled, or the entry fails to format and is dropped.
            Log("audit:||@" + text);
        }

        // Write text to log entry file
        public void Log(string text)
        {
            Log(text, new object[] { });
        }

        // Write formatted output to log entry file
        internal void Log(string format, object arg0)
        {
            Log(format, new[] { arg0 });
        }

        // Write formatted output to log entry file
        internal void Log(string format, object arg0, object arg1)
        {
            Log(format, new[] { arg0, arg1 });
        }

        // Write formatted output to log entry file
        internal void Log(string format, object arg0, object arg1, object arg2)
        {
            Log(format, new[] { arg0, arg1, arg2 });
        }

        // Write a log entry to the log entry queue
        internal void Log(string format, params object[] args)
        {
            if (Settings.Default.ActivityLogDays >= 0)
            {
                // Stop holds this lock while joining, so a Log call meanwhile waits, then finds
                // _entriesLock null and is dropped.
                lock (_instanceLock)
                {
                    if (_entriesLock != null)
                    {
                        lock (_entriesLock)
                        {
                            if (_entries != null)
                            {
                                _entries.Enqueue(new LogEntry(format, args));

                                // Only the first entry after a swap needs to set the event,
                                // because the writer resets it under the same lock when it takes
                                // the queue.
                                if (_entries.Count == 1)
                                {
                                    // The log entry file writer thread might be waiting for input
                                    // so inform it that there is a log entry it can write if required
                                    if (_entryAdded != null)
                                    {
                                        _entryAdded.Set();
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        // Log entry file writer thread
        private void Run()
        {
            // Index 0 must be _terminate. WaitAny reports the lowest signalled index, and the loop
            // exits on 0 only after one last swap and write.
            WaitHandle[] waitHandles = { _terminate, _entryAdded };
            int returnedIndex = 0;

            // When starting to log write to an empty queue
            Queue<LogEntry> localQueue = new Queue<LogEntry>();

            // Local handle to the log entry queue
            Queue<LogEntry> logEntries = null;

            // Handle to the current log entry file
            StreamWriter writer = null;

            // The day on which the current log entry queue was started
            DateTime day = DateTime.MinValue.Date;

            do
            {
                // Wait to be terminated or for a log entry to be written
                returnedIndex = WaitHandle.WaitAny(waitHandles);

                lock (_entriesLock)
                {
                    // Swap our empty queue for the current log entry queue containing
                    // the log entries
                    logEntries = _entries;
                    // The two queues alternate so Log callers never wait on file I/O; the lock is
                    // held only for the swap.
                    _entries = localQueue;

                    // Ensure our wait handle is reset for next time around
                    _entryAdded.Reset();
                }

                try
                {
                    // Write log entries until the log entry queue is empty and
                    // then wait for more log entries to be written or a terminate signal
                    while (logEntries.Count > 0)
                    {
                        LogEntry entry = logEntries.Dequeue();

                        try
                        {
                            // Start a new log to file if required
                            if (day != entry.DateTime.Date)
                            {
                                day = entry.DateTime.Date;

                                if (writer != null)
                                {
                                    // Close the current log file
                                    try
                                    {
                                        writer.Close();
                                    }
                                    catch
                                    {
                                        // ignore
                                    }
                                    finally
                                    {
                                        writer = null;
                                    }
                                }

                                // Do some housekeeping in a different thread
                                ThreadPool.QueueUserWorkItem(new WaitCallback(DoHousekeeping), Settings.Default.ActivityLogDays);
                            }

                            // Open a log file
                            if (writer == null)
                            {
                                // Append mode, because the file is reopened for every batch.
                                writer = new StreamWriter(Path.Combine(_folder, GenerateFileName(day)), true);
                            }

                            // Write out details of this log entry
                            writer.WriteLine(entry);
                        }
                        catch
                        {
                            // ignore
                        }
                    }
                }
                catch
                {
                    // ignore
                }
                finally
                {
                    // Reuse the log entry queue
                    localQueue = logEntries;

                    // Make sure the log entry file is closed
                    if (writer != null)
                    {
                        try
                        {
                            writer.Close();
                        }
                        catch
                        {
                            // ignore
                        }
                        finally
                        {
                            writer = null;
                        }
                    }
                }
            } while (returnedIndex != 0);
        }

        // Generate the current log file name
        private string GenerateFileName(DateTime today)
        {
            return _filter.Replace("????????", today.ToString("yyyyMMdd"));
        }

        // This thread is spawned to do housecleaning to remove old log files
        private void DoHousekeeping(object state)
        {
            try
            {
                int days = (int)state;

                // Get the current time
                DateTime now = DateTime.Today;

                // Scan the folder in which the log files are written
                DirectoryInfo folder = new DirectoryInfo(_folder);
                if (folder != null)
                {
                    // Enumerate over all files that match
                    foreach (FileInfo info in folder.GetFiles(_filter, SearchOption.TopDirectoryOnly))
                    {
                        // Remove any that are older than the required date
                        if (info.CreationTime < now.AddDays(0 - days))
                        {
                            try
                            {
                                File.Delete(info.FullName);
                            }
                            catch (Exception)
                            {
                                // ignore
                            }
                        }
                    }
                }
            }
            catch
            {
                // ignore
            }
        }

        private sealed class LogEntry
        {
            public LogEntry(string format, params object[] args)
            {
                // Time and thread id are the caller's at Log time; Args are formatted only when
                // the writer calls ToString.
                DateTime = System.DateTime.Now;
                Format = format;
                Args = args;
                ThreadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
            }

            public override string ToString()
            {
                return string.Format("{0} {1:000}|{2}", DateTime.ToString("yyyy-MM-ddTHH:mm:ss.fff", CultureInfo.InvariantCulture), ThreadId, string.Format(Format, Args));
            }

            public System.DateTime DateTime { get; private set; }
            public string Format { get; private set; }
            public object[] Args { get; private set; }
            public int ThreadId { get; private set; }
        }
    }
}
