/*
 * Forwards alarm and GPS status messages from the streaming server to one or two remote Sentinel
 * event-processor endpoints over WCF. A lazily created SentinelManager builds a Sentinel for each
 * configured host and passes Start, Stop and AddMessage on to each of them. Each running Sentinel
 * owns a ThreadContext shared by a worker thread (OnStart), a timer thread (OnGPSSendTrigger) and
 * the OnSent callback. Callers enqueue messages under QueueLock and signal QueueAddedEvent. The
 * worker turns alarm messages into SentinelEvents at once and keeps only the latest parsed GPS fix
 * per stream, reporting those fixes as LocationReport events each time the timer fires. Events are
 * sent one at a time, and each send waits for OnSent to signal MessageSent or for TerminateEvent
 * to end the run.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using Melledor.StreamingServer.CommsMessages.VB20;
using Melledor.StreamingServer.CommsMessages;
using Melledor.StreamingServer.Private;
using Melledor.StreamingServer.Properties;
using Melledor.StreamingServer.Sentinel;

namespace Melledor.StreamingServer
{
    /// <summary>
    /// The Sentinel list is filled only in the constructor, and Instance builds the object once, so
    /// the settings are read a single time.
    /// </summary>
    internal class SentinelManager
    {
        /// <summary>
        /// _instanceLock is the lock object passed to Globals.MyLock by Start, Stop and AddMessage,
        /// and to Globals.MyLockToReturnObject by Instance.
        /// </summary>
        private static SentinelManager _instance = null;
        private static object          _instanceLock = new object();
        /// <summary>
        /// Holds zero, one or two entries: none when SentinelEnable is false, otherwise one per
        /// non-empty host setting. With an empty list, Start, Stop and AddMessage do nothing.
        /// </summary>
        private List<Sentinel>         _sentinelList = new List<Sentinel>();

        /// <summary>
        /// Both sentinels share the upper-cased SentinelServerId, which becomes the prefix of every
        /// EntityID they send. Host 1 is added before host 2, so it is started and fed first.
        /// </summary>
        private SentinelManager()
        {
            if (Settings.Default.SentinelEnable)
            {
                if (!string.IsNullOrEmpty(Settings.Default.SentinelHost1))
				{
                    _sentinelList.Add(new Sentinel(Settings.Default.SentinelServerId.ToUpper(), Settings.Default.SentinelHost1, Settings.Default.SentinelPort1));
				}
				if (!string.IsNullOrEmpty(Settings.Default.SentinelHost2))
				{
                    _sentinelList.Add(new Sentinel(Settings.Default.SentinelServerId.ToUpper(), Settings.Default.SentinelHost2, Settings.Default.SentinelPort2));
                }
            }
        }

        /// <summary>
        /// The null check and the creation run inside the callback given to
        /// Globals.MyLockToReturnObject with _instanceLock, the same lock object the other members
        /// use.
        /// </summary>
        public static SentinelManager Instance
        {
            get
            {
                return (SentinelManager)Globals.MyLockToReturnObject(_instanceLock, "_instanceLock", () =>
                {
                    if (_instance == null)
                    {
                        _instance = new SentinelManager();
                    }
                    return _instance;
                });
            }
        }

        /// <summary>
        /// Starting an already running sentinel does nothing (see Sentinel.Start), so calling Start
        /// twice starts no extra threads.
        /// </summary>
        public void Start()
        {
            Globals.MyLock(_instanceLock, "_instanceLock", () =>
            {
                foreach (Sentinel sentinel in _sentinelList)
                {
                    sentinel.Start();
                }
            });
        }

        /// <summary>
        /// Only signals each worker to end and returns without waiting. Each worker leaves its wait
        /// once TerminateEvent is set, then disposes its own context.
        /// </summary>
        public void Stop()
        {
            Globals.MyLock(_instanceLock, "_instanceLock", () =>
            {
                foreach (Sentinel sentinel in _sentinelList)
                {
                    sentinel.Stop();
                }
            });
        }

        /// <summary>
        /// The same message object is queued to every sentinel. A sentinel that is stopped drops
        /// the message.
        /// </summary>
        public void AddMessage(Comms_CommsMsg message)
        {
            Globals.MyLock(_instanceLock, "_instanceLock", () =>
            {
                foreach (Sentinel sentinel in _sentinelList)
                {
                    sentinel.AddMessage(message);
                }
            });
        }

        /// <summary>
        /// One remote endpoint. Each Start creates a fresh ThreadContext that the worker thread
        /// owns and disposes at the end. The Sentinel keeps a reference only while running, so that
        /// Stop and AddMessage can reach it.
        /// </summary>
        private class Sentinel
        {
            /// <summary>
            /// Non-null from Start until Stop, and read and written only under _threadcontextLock.
            /// </summary>
            private ThreadContext          _threadcontext;
            private object                 _threadcontextLock = new object();
 
            public Sentinel(string serverId, string host, int port)
            {
                ServerId = serverId;
                Host = host;
                Port = port;
            }

            public string ServerId
            {
				get;
				private set;
            }

            public string Host
            {
				get;
				private set;
			}

            public int Port
            {
                get;
                private set;
            }

            /// <summary>
            /// The context is assigned inside the argument to Thread.Start, so _threadcontext is
            /// set and handed to the new thread in one step under the lock. After Stop, a second
            /// Start makes a new context and thread, while the old worker may still be closing down
            /// on its own context.
            /// </summary>
            public void Start()
            {
                Globals.MyLock(_threadcontextLock, "_threadcontextLock", () =>
                {
                    if (_threadcontext == null)
                    {
                        new Thread(OnStart) { IsBackground = true }.Start(_threadcontext = new ThreadContext(ServerId, Host, Port));
                    }
                });
            }

            /// <summary>
            /// Clearing the reference right after setting TerminateEvent leaves the context to the
            /// worker thread, which disposes it. Later AddMessage calls see null and drop their
            /// messages.
            /// </summary>
            public void Stop()
            {
                Globals.MyLock(_threadcontextLock, "_threadcontextLock", () =>
                {
                    if (_threadcontext != null)
                    {
                        _threadcontext.TerminateEvent.Set();
                        _threadcontext = null;
                    }
                });
            }

            /// <summary>
            /// Adding and setting QueueAddedEvent inside QueueLock matches the worker, which swaps
            /// the queue and resets the event inside the same lock. An add therefore either lands
            /// in the swapped batch or signals the event again for the next pass.
            /// </summary>
            public void AddMessage(Comms_CommsMsg message)
            {
                Globals.MyLock(_threadcontextLock, "_threadcontextLock", () =>
                {
                    if (_threadcontext != null)
                    {
                        Globals.MyLock(_threadcontext.QueueLock, "QueueLock", () =>
                        {
                            _threadcontext.Queue.Add(message);
                            _threadcontext.QueueAddedEvent.Set();
                        });
                    }
                });
            }

            /// <summary>
            /// Worker loop for one run. It waits on TerminateEvent, QueueAddedEvent and SendGPS.
            /// WaitAny reports the lowest signaled index, so termination wins over pending work and
            /// ends the loop. Queued messages become pending events, and GPS fixes are collected
            /// per stream until SendGPS fires. After each wake-up the pending events are sent one
            /// by one before waiting again. On exit it aborts the factory and disposes the context.
            /// </summary>
            private void OnStart(object obj)
            {
                ThreadContext threadcontext = obj as ThreadContext;

                if (threadcontext == null)
                {
                    return;
                }

                ChannelFactory<IEventProcessor> channelFactory = null;

                try
                {
                    // The endpoint configuration name is looked up in the application's
                    // configuration. If creation fails, the run goes on with a null factory, and
                    // the message branch then discards queued messages without converting them, so
                    // gpsData stays empty and nothing is sent.
                    channelFactory = new ChannelFactory<IEventProcessor>("BasicHttpBinding_IEventProcessor");
                }
                catch (Exception ex)
                {
                    Program.Trace(TraceLevel.Warning, "Failed to create IEventProcessor: 0x{0:X}", ex.HResult);
                }
                
                // messages is the spare buffer exchanged with threadcontext.Queue on each wake-up.
                // It is cleared after processing, so the list handed back as the next queue starts
                // empty.
                List<Comms_CommsMsg> messages = new List<Comms_CommsMsg>();
                List<Comms_CommsMsg> tmpMessage = null;
                // Index order matters: 0 is terminate, 1 is new messages and 2 is the GPS timer.
                // The main loop and the send wait both treat index 0 as shutdown.
                WaitHandle         [] mainEvents = new WaitHandle[] { threadcontext.TerminateEvent, threadcontext.QueueAddedEvent, threadcontext.SendGPS };
                WaitHandle         [] sendEvents = new WaitHandle[] { threadcontext.TerminateEvent, threadcontext.MessageSent };
                char               [] seps = new char[] { '\r', '\n' };
                List<SentinelEvent>   events = new List<SentinelEvent>();
                // Keyed by upper-cased stream name. A newer fix for the same stream overwrites the
                // older one within an interval, and all entries are removed after each
                // LocationReport batch.
                Dictionary<string, GPSData>   gpsData = new Dictionary<string, GPSData>();
                int                   index;

                // The trigger thread shares this context and stops once TerminateEvent is set.
                new Thread(OnGPSSendTrigger) { IsBackground = true }.Start(threadcontext);

                while ((index = WaitHandle.WaitAny(mainEvents)) != 0)
                {
                    if (index == 1)
                    {

                        // Swapping rather than copying hands the worker the filled list and gives
                        // the queue the empty one, so the lock is held only for three assignments
                        // and the reset.
                        Globals.MyLock(threadcontext.QueueLock, "QueueLock", () =>
                        {
                            tmpMessage = threadcontext.Queue;
                            threadcontext.Queue = messages;
                            messages = tmpMessage;
                            threadcontext.QueueAddedEvent.Reset();
                        });

                        if (channelFactory != null)
                        {
                            foreach (Comms_CommsMsg message in messages)
                            {
                                if (message is Comms_GPSStatusVB20MsgV2)
                                {
                                    Comms_GPSStatusVB20MsgV2 msg = message as Comms_GPSStatusVB20MsgV2;

                                    if (msg != null && msg.StreamName != null)
                                    {
                                        // A status text may hold several NMEA sentences separated
                                        // by CR/LF, and empty entries from CRLF pairs are removed.
                                        // Each line is tried as GPRMC first, then GPGGA, and the
                                        // last valid line wins for that stream.
                                        string[] status = msg.Status.Split(seps, StringSplitOptions.RemoveEmptyEntries);

                                        foreach (string line in status)
                                        {
                                            GPSData tmp = null;

                                            if ((tmp = ParseGPRMC(line)) != null)
                                            {
                                                gpsData[msg.StreamName.ToUpper()] = tmp;
                                            }
                                            else if ((tmp = ParseGPGGA(line)) != null)
                                            {
                                                gpsData[msg.StreamName.ToUpper()] = tmp;
                                            }
                                        }
                                    }
                                }
                                else if (message is Comms_AlarmEventVB20MsgV2)
                                {
                                    Comms_AlarmEventVB20MsgV2 msg      = message as Comms_AlarmEventVB20MsgV2;
                                    DateTime                  dateTime;
                                    string                    eventType;
                                    int                       number;
                                    string                    additionalInfo;

                                    // Messages whose EventString fails ParseAlarm are skipped
                                    // without logging.
                                    if (msg != null && ParseAlarm(msg.EventString, out dateTime, out eventType, out number, out additionalInfo))
                                    {
                                        SentinelEvent sentinelEvent = new SentinelEvent();

                                        sentinelEvent.EntityDetails = new EntityDetails();
                                        // With a server id the EntityID is SERVERID-STREAM; for
                                        // example, server MS1 and stream cam2 give MS1-CAM2.
                                        // Without one it is just the upper-cased stream name.
                                        sentinelEvent.EntityDetails.EntityID = string.IsNullOrEmpty(threadcontext.ServerId) ? msg.StreamName.ToUpper() : string.Format("{0}-{1}", threadcontext.ServerId, msg.StreamName.ToUpper());
                                        sentinelEvent.Events = new Event[1];
                                        Event ev = new Event();
                                        ev.ActivationTime = dateTime;
                                        ev.CommsChannel = null;
                                        ev.EventSource = "Melledor";
                                        ev.EventType =  eventType;

                                        ev.AlarmSystem = new AlarmSystem();
                                        // Only AlarmInput sets a Zone and only VMD sets a CCTV
                                        // camera. ParseAlarm returns no other event types.
                                        if (eventType == "AlarmInput")
                                        {
                                            ev.AlarmSystem.Zone = new Zone();
                                            ev.AlarmSystem.Zone.ZoneID = number;
                                        }
                                        else if (eventType == "VMD")
                                        {
                                            ev.AlarmSystem.CCTV = new CCTV();
                                            ev.AlarmSystem.CCTV.CameraID = number;
                                        }

                                        // ParseAlarm sets additionalInfo only for VMD, as "Area n
                                        // of m".
                                        if (!string.IsNullOrEmpty(additionalInfo))
                                        {
                                            ev.AdditionalInformation = additionalInfo;
                                        }

                                        sentinelEvent.Events[0] = ev;

                                        events.Add(sentinelEvent);
                                    }
                                }
                            }
                        }

                        messages.Clear();
                    }
                    else if (index == 2)
                    {
                        // Reset before building, so a timer tick that arrives during the send loop
                        // is kept for the next pass.
                        threadcontext.SendGPS.Reset();

                        Dictionary<string, GPSData>.Enumerator enumerator = gpsData.GetEnumerator();

                        while (enumerator.MoveNext())
                        {
                            SentinelEvent  sentinelEvent = new SentinelEvent();

                            sentinelEvent.EntityDetails = new EntityDetails();
                            sentinelEvent.EntityDetails.EntityID = string.IsNullOrEmpty(threadcontext.ServerId) ? enumerator.Current.Key : string.Format("{0}-{1}", threadcontext.ServerId, enumerator.Current.Key);
                            sentinelEvent.Events = new Event[1];
                            Event ev = new Event();
                            // ActivationTime is the local report time, while LocationTime is the
                            // fix time parsed from the sentence.
                            ev.ActivationTime = DateTime.Now;
                            ev.CommsChannel = null;
                            ev.EventSource = "Melledor";
                            ev.EventType = "LocationReport";                            
                            ev.Locations = new Location[1];
                            ev.Locations[0] = new Location();
                            ev.Locations[0].Latitude = enumerator.Current.Value.Latitude;
                            ev.Locations[0].Longitude = enumerator.Current.Value.Longitude;
                            ev.Locations[0].IsCurrent = true;
                            ev.Locations[0].LocationTime = enumerator.Current.Value.DateTime;                            
                            ev.Locations[0].Speed = enumerator.Current.Value.Speed;
                            ev.Locations[0].Direction = enumerator.Current.Value.Direction;

                            sentinelEvent.Events[0] = ev;

                            events.Add(sentinelEvent);
                        }

                        // Because of this clear, a stream that gets no new fix during the next
                        // interval is not reported again.
                        gpsData.Clear();
                    }

                    // Runs after either branch. The list is cleared below, which also drops any
                    // events left unsent after a break.
                    foreach (SentinelEvent evt in events)
                    {
                        // MessageSent is manual-reset, so it must be cleared before each send, or
                        // the wait below would return at once from the previous event's signal.
                        threadcontext.MessageSent.Reset();

                        try
                        {
                            // The configured endpoint address supplies the scheme and path. Only
                            // the host and port are replaced, with the values from this context.
                            UriBuilder builder = new UriBuilder(channelFactory.Endpoint.Address.Uri);

                            builder.Host = threadcontext.Host;
                            builder.Port = threadcontext.Port;

                            // A new channel is created for each event, and OnSent closes and
                            // clears it after completion.
                            threadcontext.IEventProcessor = channelFactory.CreateChannel(new EndpointAddress(builder.Uri));
                            threadcontext.IEventProcessor.BeginSendEvent(evt, OnSent, threadcontext);

                            // Blocks until OnSent signals MessageSent or the run is terminated,
                            // with no timeout. On terminate the remaining events are abandoned,
                            // and the outer WaitAny then returns 0.
                            if (WaitHandle.WaitAny(sendEvents) == 0)
                            {
                                break;
                            }
                        }
                        catch (Exception ex)
                        {
                            // The failure is logged and the loop moves on to the next event
                            // without waiting for MessageSent.
                            Program.Trace(TraceLevel.Warning, "Failed to send message to Sentinel: 0x{0:X}", ex.HResult);
                        }
                    }

                    events.Clear();
                }

                // Abort ends the factory without waiting. Any exception is ignored because the run
                // is ending.
                if (channelFactory != null)
                {
                    try
                    {
                        channelFactory.Abort();
                    }
                    catch { }
                }

                // The worker disposes the context it owns. Stop has already cleared the Sentinel's
                // reference to it.
                threadcontext.Dispose();
            }

            /// <summary>
            /// Timer thread that sets SendGPS every SentinelGPSInterval seconds; a setting of 30,
            /// for example, waits 30000 ms between signals. WaitOne returns true once
            /// TerminateEvent is set, which ends the loop. The empty catch ends the thread quietly
            /// if the events are closed first, for example after the worker disposes the context.
            /// </summary>
            private void OnGPSSendTrigger(object obj)
            {
                ThreadContext threadcontext = obj as ThreadContext;

                if (threadcontext == null)
                {
                    return;
                }

                try
                {
                    int interval = Settings.Default.SentinelGPSInterval * 1000;

                    while (!threadcontext.TerminateEvent.WaitOne(interval))
                    {
                        threadcontext.SendGPS.Set();
                    }
                }
                catch { }
            }

            /// <summary>
            /// Parses "&lt;dd-MM-yyyy_HH-mm-ss&gt; &lt;kind&gt; &lt;fields&gt;" split on
            /// Globals.Space. Because empty entries are kept, repeated separators shift or break
            /// the tokens. ALARM needs an integer third token: "&lt;time&gt; ALARM 3" gives
            /// AlarmInput with number 3, and any extra tokens are ignored. VMD needs exactly four
            /// or five tokens: "&lt;time&gt; VMD 2 4" gives camera 1 and "Area 2 of 4", and a fifth
            /// token sets the camera number. On failure it returns false, and some out values may
            /// already be set.
            /// </summary>
            private bool ParseAlarm(string eventString, out DateTime dateTime, out string eventType, out int number, out string additionalInfo)
            {
                dateTime = DateTime.MinValue;
                eventType = string.Empty;
                number = 0;
                additionalInfo = null;

                if (string.IsNullOrEmpty(eventString))
                {
                    // Bad event
                    return false;
                }

                string[] splits = eventString.Split(new char[] { Globals.Space });

                if (splits.Length < 3)
                {
                    // Bad event
                    return false;
                }

                if (!DateTime.TryParseExact(splits[0], "dd-MM-yyyy_HH-mm-ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out dateTime))
                {
                    return false;
                }

                string tmp = splits[1].ToUpper();

                // The kind token is upper-cased first, so "alarm" and "Vmd" match too.
                if (tmp == "ALARM")
                {
                    if (!int.TryParse(splits[2], out number))
                    {
                        return false;
                    }

                    eventType = "AlarmInput";
                }
                else if (tmp == "VMD")
                {
                    if (splits.Length == 4)
                    {
                        number = 1;
                    }
                    else if (splits.Length == 5)
                    {
                        if (!int.TryParse(splits[4], out number))
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }

                    int area;
                    int areaTotal;

                    if (!int.TryParse(splits[2], out area))
                    {
                        return false;
                    }
                    if (!int.TryParse(splits[3], out areaTotal))
                    {
                        return false;
                    }                   

                    additionalInfo = string.Format("Area {0} of {1}", area, areaTotal);

                    eventType = "VMD";
                }
                else
                {
                    return false;
                }

                return true;
            }

            /// <summary>
            /// A parsed fix. Speed keeps the sentence's original text after it was checked as a
            /// number, and Direction is the course truncated to whole degrees. GPGGA fixes leave
            /// Speed empty and Direction 0.
            /// </summary>
            class GPSData
            {
                public GPSData(DateTime dateTime, double latitude, double longitude, string speed, int direction)
                {
                    DateTime = dateTime;
                    Latitude = latitude;
                    Longitude = longitude;
                    Speed = speed;
                    Direction = direction;
                }

				public DateTime DateTime
				{
					get;
					set;
				}

				public double Latitude
				{
					get;
					set;
				}

				public double Longitude
				{
					get;
					set;
				}

				public string Speed
				{
					get;
					set;
				}			

				public int Direction
				{
					get;
					set;
				}
			}

			/// <summary>
			/// Returns null unless the line is a $GPRMC sentence with at least 12 comma fields,
			/// status A, a time of six or more characters, a valid date and time, valid hemisphere
			/// letters, and numeric speed and course. Fields used: 1 time, 3 and 4 latitude, 5 and
			/// 6 longitude, 7 speed, 8 course, 9 date.
			/// </summary>
			private GPSData ParseGPRMC(string input)
            {
                DateTime dateTime = DateTime.MinValue;
                double   latitude = 0;
                double   longitude = 0;
                string   speed = string.Empty;
                int      direction = 0;

                if (string.IsNullOrEmpty(input))
                {
                    return null;
                }

                if (!input.StartsWith("$GPRMC"))
                {
                    return null;
                }

                string[] sgrmc = input.Split(new char[] { Globals.Comma });

                if (sgrmc.Length < 12)
                {
                    return null;
                }

                if (sgrmc[2] != "A")
                {
                    return null;
                }

                if (sgrmc[1].Length < 6)
                {
                    return null;
                }

                // The date field (NMEA ddmmyy) and the first six characters of the time field are
                // joined and parsed as ddMMyyHHmmss. Fractional seconds are dropped by the Substring.
                if (!DateTime.TryParseExact(string.Format("{0}{1}", sgrmc[9], sgrmc[1].Substring(0,6)), "ddMMyyHHmmss", null, DateTimeStyles.AdjustToUniversal, out dateTime))
                {
                    return null;
                }

                double tmp;

                if (!double.TryParse(sgrmc[3], NumberStyles.Any, CultureInfo.InvariantCulture, out tmp))
                {
                    return null;
                }

                // Converts NMEA ddmm.mmmm to decimal degrees. Integer division by 100 keeps the
                // degrees and the remainder is minutes, so 4807.038 gives 48 + 7.038/60 = 48.1173.
                tmp = (int)tmp / 100 + (tmp % 100) / 60;

                if (sgrmc[4] == "N")
                {
                    latitude = tmp;
                }
                else if (sgrmc[4] == "S")
                {
                    latitude = -tmp;
                }
                else
                {
                    return null;
                }

                if (!double.TryParse(sgrmc[5], NumberStyles.Any, CultureInfo.InvariantCulture, out tmp))
                {
                    return null;
                }

                // Same conversion for dddmm.mmmm: 01131.000 gives 11 + 31/60 = 11.5167.
                tmp = (int)tmp / 100 + (tmp % 100) / 60;

                if (sgrmc[6] == "E")
                {
                    longitude = tmp;
                }
                else if (sgrmc[6] == "W")
                {
                    longitude = -tmp;
                }
                else
                {
                    return null;
                }

                // An empty speed or course field fails TryParse, so sentences without them are
                // rejected.
                if (!double.TryParse(sgrmc[7], NumberStyles.Any, CultureInfo.InvariantCulture, out tmp))
                {
                    return null;                    
                }

                speed = sgrmc[7];

                if (!double.TryParse(sgrmc[8], NumberStyles.Any, CultureInfo.InvariantCulture, out tmp))
                {
                    return null;
                }
                else
                {
                    direction = (int)tmp;
                }

                return new GPSData(dateTime, latitude, longitude, speed, direction);
            }

            /// <summary>
            /// Returns null unless the line is a $GPGGA sentence with at least 7 fields, a fix
            /// quality other than "0", and a valid time and coordinates. Fields used: 1 time, 2 and
            /// 3 latitude, 4 and 5 longitude, 6 fix quality.
            /// </summary>
            private GPSData ParseGPGGA(string input)
            {
                DateTime dateTime = DateTime.MinValue;
                double latitude = 0;
                double longitude = 0;
                string speed = string.Empty;
                int direction = 0;

                if (string.IsNullOrEmpty(input))
                {
                    return null;
                }

                if (!input.StartsWith("$GPGGA"))
                {
                    return null;
                }

                string[] sgpgga = input.Split(new char[] { Globals.Comma });

                if (sgpgga.Length < 7)
                {
                    return null;
                }

                if (sgpgga[6] == "0")
                {
                    return null;
                }

                if (sgpgga[1].Length < 6)
                {
                    return null;
                }

                double tmp;

                // GGA carries only a time, so the current UTC date is joined to it. A fix taken
                // just before UTC midnight and parsed just after gets the new day.
                if (!DateTime.TryParseExact(string.Format("{0}{1}", DateTime.UtcNow.Date.ToString("yyMMdd"), sgpgga[1].Substring(0, 6)), "yyMMddHHmmss", null, DateTimeStyles.AdjustToUniversal, out dateTime))
                {
                    return null;
                }

                if (!double.TryParse(sgpgga[2], NumberStyles.Any, CultureInfo.InvariantCulture, out tmp))
                {
                    return null;
                }

                tmp = (int)tmp / 100 + (tmp % 100) / 60;

                if (sgpgga[3] == "N")
                {
                    latitude = tmp;
                }
                else if (sgpgga[3] == "S")
                {
                    latitude = -tmp;
                }
                else
                {
                    return null;
                }

                if (!double.TryParse(sgpgga[4], NumberStyles.Any, CultureInfo.InvariantCulture, out tmp))
                {
                    return null;
                }

                tmp = (int)tmp / 100 + (tmp % 100) / 60;

                if (sgpgga[5] == "E")
                {
                    longitude = tmp;
                }
                else if (sgpgga[5] == "W")
                {
                    longitude = -tmp;
                }
                else
                {
                    return null;
                }

                return new GPSData(dateTime, latitude, longitude, speed, direction);
            }

            /// <summary>
            /// Completion callback for BeginSendEvent, run on a thread other than the worker's. It
            /// ends the call and logs the response. Its finally block then closes the channel and
            /// sets MessageSent, so the worker's send wait resumes even after a failure.
            /// </summary>
            private void OnSent(IAsyncResult result)
            {
                ThreadContext threadcontext = null;

                try
                {
                    threadcontext = result.AsyncState as ThreadContext;

                    SentinelEventResponse eventResponse = threadcontext.IEventProcessor.EndSendEvent(result);

                    // A completed call can still report failure through Success and ErrorCode.
                    if (!eventResponse.Success)
                    {
                        Program.Trace(TraceLevel.Warning, "Failed to send message to Sentinel: Error Code = {0}", eventResponse.ErrorCode);
                    }
                    else
                    {
                        Program.Trace(TraceLevel.Verbose, "Message sent to Sentinel");
                    }
                }
                catch (Exception ex)
                {
                    Program.Trace(TraceLevel.Warning, "Failed to send message to Sentinel: 0x{0:X}", ex.HResult);
                }
                finally
                {
                    try
                    {
                        // Closing and clearing the channel here pairs each BeginSendEvent with
                        // exactly one channel. (Under Mono, Abort would dispose the factory's
                        // inner channel factory, and the next CreateChannel would fail.)
                        ((ICommunicationObject)threadcontext.IEventProcessor).Close();
                        threadcontext.IEventProcessor = null;
                    }
                    catch { }

                    try
                    {
                        threadcontext.MessageSent.Set();
                    }
                    catch { }
                }
            }

			/// <summary>
			/// Per-run state shared by the worker, the trigger thread, OnSent and the Sentinel's
			/// AddMessage. All four events are manual-reset. TerminateEvent is never reset, so once
			/// set it keeps every wait on it returning, while the worker resets the other three
			/// itself.
			/// </summary>
			private class ThreadContext : IDisposable
			{
				private bool disposed;

				public ThreadContext(string serverId, string host, int port)
				{
                    ServerId = serverId;
                    Host = host;
                    Port = port;
                    
                    TerminateEvent = new ManualResetEvent(false);
					MessageSent = new ManualResetEvent(false);
					QueueAddedEvent = new ManualResetEvent(false);
                    SendGPS = new ManualResetEvent(false);
                    QueueLock = new object();
                    Queue = new List<Comms_CommsMsg>();
				}

                public string ServerId
                {
                    get;
                    private set;
                }

                public string Host
				{
					get;
					private set;
				}

                public int Port
                {
                    get;
                    private set;
                }

                public ManualResetEvent TerminateEvent
				{
					get;
					private set;
				}

				public ManualResetEvent MessageSent
				{
					get;
					private set;
				}

				public ManualResetEvent QueueAddedEvent
				{
					get;
					private set;
				}

				public ManualResetEvent SendGPS
				{
					get;
					private set;
				}

				/// <summary>
				/// Replaced by the worker on each swap, so it is read and assigned only under
				/// QueueLock.
				/// </summary>
				public List<Comms_CommsMsg> Queue
				{
					get;
					set;
				}

				public object QueueLock
				{
					get;
					set;
				}

				/// <summary>
				/// The channel for the current event, set by the worker before BeginSendEvent and
				/// closed and cleared by OnSent. While the worker waits for MessageSent, no second
				/// send starts.
				/// </summary>
				public IEventProcessor IEventProcessor
                {
                    get;
                    set;
                }
                
                public void Dispose()
				{
					Dispose(true);
					GC.SuppressFinalize(this);
				}

				/// <summary>
				/// Closes the four events once; the disposed flag makes later calls do nothing.
				/// Queue, QueueLock and IEventProcessor are left as they are, and with disposing
				/// false nothing happens.
				/// </summary>
				protected virtual void Dispose(bool disposing)
				{
					if (disposing && !disposed)
					{
						if (TerminateEvent != null)
						{
							TerminateEvent.Close();
							TerminateEvent = null;
						}

						if (QueueAddedEvent != null)
						{
							QueueAddedEvent.Close();
							QueueAddedEvent = null;
						}

						if (MessageSent != null)
						{
							MessageSent.Close();
							MessageSent = null;
						}

						if (SendGPS != null)
						{
							SendGPS.Close();
							SendGPS = null;
						}

						disposed = true;
					}
                }
            }
        }
    }
}
