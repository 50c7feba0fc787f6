namespace Kitty.Managers
{
    using System;
    using Core;
    using Core.AsyncTasks;
    using GameStates;
    using ServerTime;
    using UnityEngine;

    /// <summary>
    /// Keeps a server-time anchor paired with the device UTC time at which it was set. Now advances
    /// from that anchor by elapsed device time, plus TimeOffsetSeconds. Server refreshes are
    /// throttled by a cooldown read from globals, defaulting to "5s".
    /// </summary>
    public static class ServerTimestampManager
    {
        private static readonly gs.log.Logger logger = gs.LoggerFactory.GetLogger("Kitty.Managers.ServerTimestampManager");

        /// <summary>
        /// How often (at minimum) to update the server time
        /// </summary>
        private const string DEFAULT_UPDATE_SERVER_TIME_COOLDOWN_STR = "5s";

        /// <summary>
        /// How often (at minimum) to update the server time
        /// </summary>
        private const string UPDATE_SERVER_TIME_COOLDOWN_KEY = "update-server-time-cooldown";

        /// <summary>
        /// Key for the global config that determines whether server time should be used
        /// </summary>
        private const string GLOBAL_SERVER_TIME_ENABLED_CONFIG_KEY = "use-servertime";

        /// <summary>
        /// Event dispatched when we get a fresh value from the server in order to notify
        /// classes which could be listening that the server time changed;
        /// For server time, this event may be dispatched a few times per second, always
        /// respecting the cooldown time defined in GlobalsManager, if server time is enabled;
        /// When not using server time, this event will also be dispatched a few times per second,
        /// in order for Now to return the right value.
        /// </summary>
        public static event Action ServerTimeUpdated = delegate { };

        /// <summary>
        /// Event dispatched always after ServerTimeUpdated, used by classes that really need to
        /// listen for first change in server time after the initial setup
        /// </summary>
        public static event Action LateServerTimeUpdated = delegate { };

        /// <summary>
        /// When did we get the last successful server time update
        /// </summary>
        private static DateTime lastSuccessfulServerSyncTime = DateTime.MinValue;

        /// <summary>
        /// In case we need to disable all requests coming from here
        /// </summary>
        private static GetServerTimeTask currentGetServerTimeTask = null;

        /// <summary>
        /// serverTime and localTime are only written together, in the Now setter; Now depends on
        /// them staying a pair.
        /// </summary>
        private static DateTime           serverTime;
        private static DateTime           localTime;
        private static bool               syncOnForeground;
        private static IDisposable        loadingPanelHandle;

        /// <summary>
        /// Updates the server time and time offset from user's perspective
        /// </summary>
        /// <param name="serverNow">The server's time, typically returned with a request to the server</param>
        public static void Update(DateTime serverNow)
        {
            // The Now setter records the new anchor and raises both update events.
            Now = serverNow;

            // A callback is passed rather than a value, so the countdown reads the live time on
            // every call.
            CountdownController.Instance.SetNowCallback(GetNow);
        }

        /// <summary>
        /// Creates an async task that gets the current time from the backend
        /// </summary>
        /// <returns> An async task that gets the current time from the backend </returns>
        private static IAsyncTask UpdateFromServer(bool showLoading = false)
        {
            // Stops and unhooks any task in flight, so only the newest task can apply its result.
            CleanupCurrentServerTimeTask();

            return CreateServerTimeTask(showLoading);
        }

        private static void OnGetServerTimeTaskSuccess(IAsyncTask task)
        {
            if(currentGetServerTimeTask != task)
            {
                return; // this isn't the current task anymore; task was stopped before it could return
            }

            if(UseServerTime && loadingPanelHandle != null)
            {
                loadingPanelHandle.Dispose();
                loadingPanelHandle = null;
            }

            // The fetched offset is applied to the device clock at completion; an offset of +30 s
            // at device time T sets Now to T + 30 s.
            Update(DateTime.UtcNow + currentGetServerTimeTask.OffsetFromDeviceTime);
            
            // Starts the cooldown that ShouldUpdateServerTime measures against.
            lastSuccessfulServerSyncTime = DateTime.UtcNow;

            // Also closes the loading panel when UseServerTime was off by the time the task
            // finished.
            CleanupCurrentServerTimeTask();
        }

        private static GetServerTimeTask CreateServerTimeTask(bool showLoading)
        {
            // At most one loading panel is open. It is skipped while a handle exists, when server
            // time is off, or when no WorldViewerUI exists.
            if(showLoading && UseServerTime && WorldViewerUI.Instance != null && loadingPanelHandle == null)
            {
                loadingPanelHandle = WorldViewerUI.Instance.ShowLoadingPanel();
            }
            
            // The task is given the current gap between Now and device time.
            currentGetServerTimeTask = new GetServerTimeTask(Now - DateTime.UtcNow);

            currentGetServerTimeTask.TaskCompleted += OnGetServerTimeTaskSuccess;

            return currentGetServerTimeTask;
        }

        private static void CleanupCurrentServerTimeTask()
        {
            // The panel is closed whenever a task is replaced or finished, not only on success.
            if(loadingPanelHandle != null)
            {
                loadingPanelHandle.Dispose();
                loadingPanelHandle = null;
            }

            if(currentGetServerTimeTask != null)
            {
                currentGetServerTimeTask.TaskCompleted -= OnGetServerTimeTaskSuccess;

                // Unhooked before StopTask, so stopping cannot reach OnGetServerTimeTaskSuccess.
                currentGetServerTimeTask.StopTask();

                currentGetServerTimeTask = null;
            }
        }

        /// <summary>
        /// Computes the difference between server time and device time
        /// </summary>
        /// <param name="serverTimestamp">The server timestamp to base calculations upon</param>
        /// <param name="update">Whether to also update internal offsets and trigger events</param>
        /// <returns> The time offset between device and server time </returns>
        public static TimeSpan CalculateOffsetFromDeviceTime(long serverTimestamp, bool update = false)
        {
            // Adjust server time the way the client perceives it;
            TimeSpan offsetFromDevice = DateUtils.FromTimestampMS(serverTimestamp) - DateTime.UtcNow;

            // serverTimestamp is in milliseconds. A positive offset means the server is ahead of
            // the device; 5000 ms ahead gives +5 s.
            logger.Debug("New time offset: {0}", offsetFromDevice);

            if(update)
            {
                // Adding the offset back to the device clock makes Now equal the server timestamp
                // at this moment.
                Update(DateTime.UtcNow + offsetFromDevice);
            }

            return offsetFromDevice;
        }

        public static string GetDuration(long timestamp)
        {
            // Uses FromTimestamp, not the MS variant used by CalculateOffsetFromDeviceTime.
            var ts = Now - DateUtils.FromTimestamp(timestamp);

            // Only whole days and the hour component are used; minutes are dropped.
            int hours = ts.Hours;
            int days  = ts.Days;

            // Anything under one hour shows as "1h", so the text is never empty for past times. 40
            // minutes gives "1h", 2 days gives "2d ", 1 day 5 hours gives "1d 5h". A timestamp
            // over an hour in the future gives negative parts and an empty string.
            if(hours == 0 && days == 0)
            {
                hours = 1;
            }

            string duration = (days < 1 ? string.Empty : days + "d ") + (hours < 1 ? string.Empty : hours + "h");

            return duration;
        }

        /// <summary>
        /// Returns the unix timestamp for the current server time
        /// </summary>
        public static long ServerTimestamp
        {
            // Reads the stored anchor, not Now, so the value does not advance between updates.
            get { return DateUtils.ToTimestamp(serverTime); }
        }
        
        /// <summary>
        /// Returns the unix timestamp for the current server time
        /// </summary>
        public static long ServerTimestampMS
        {
            get { return DateUtils.ToTimestampMS(serverTime); }
        }

        /// <summary>
        /// Returns the user's perceived server time
        /// </summary>
        public static DateTime Now
        {
            get
            {
                // Example: anchor 10:00:00 set at device 09:59:50; at device 10:00:20, 30 s have
                // elapsed, giving 10:00:30 plus TimeOffsetSeconds.
                var now = serverTime.Add(DateTime.UtcNow.Subtract(localTime)).AddSeconds(TimeOffsetSeconds);

                return now;
            }

            set
            {
                // get time from server
                serverTime = value;

                // mark corresponding local time
                localTime = DateTime.UtcNow;

                logger.Info("Updating time; server: {0}, local: {1}", serverTime, localTime);

                DispatchUpdatedEvents();
            }
        }

        /// <summary>
        /// LateServerTimeUpdated always runs after every ServerTimeUpdated listener has run.
        /// </summary>
        public static void DispatchUpdatedEvents()
        {
            ServerTimeUpdated();
            LateServerTimeUpdated();
        }

        /// <summary>
        /// Returns the user's perceived server time using the local timestamp
        /// </summary>
        public static DateTime NowLocal => Now.ToLocalTime();
    
        public static DateTime GetNow()
        {
            // Caching Now is dangerous. The value of Now can change without warning, because
            // of factors like: work with timeMachine module, switching to the app after a while,
            // system clock deviation from real time, etc. etc. It's best to always return
            // Now, when possible;

            return Now;
        }

        /// <summary>
        /// Returns the unix timestamp for the current server time
        /// </summary>
        public static long NowTimestamp => DateUtils.ToTimestamp(Now);

        /// <summary>
        /// Returns the unix timestamp for the current server time
        /// </summary>
        public static long NowTimestampMS => DateUtils.ToTimestampMS(Now);

        /// <summary>
        /// Returns the user's perceived server time using the local timestamp
        /// </summary>
        public static long NowLocalTimestamp => DateUtils.ToTimestamp(NowLocal);

        /// <summary>
        /// Returns the user's perceived server time using the local timestamp
        /// </summary>
        public static long NowLocalTimestampMS => DateUtils.ToTimestampMS(NowLocal);

        /// <summary>
        /// Time offset in seconds (used for testing)
        /// </summary>
        /// <value>The time offset seconds.</value>
        public static int TimeOffsetSeconds { get; set; }

        /// <summary>
        /// Enables/disables sync of server time when the app is resumed from paused state.
        /// </summary>
        public static bool SyncOnForeground
        {
            get { return syncOnForeground; }
            set
            {
                // Without this guard, setting true twice would attach the resume handler twice and
                // sync twice per resume.
                if(value != syncOnForeground)
                {
                    syncOnForeground = value;

                    if(value)
                    {
                        MonoBehaviourProxy.Instance.ApplicationResumeEvent += OnForegroundSync;
                    }
                    else
                    {
                        MonoBehaviourProxy.Instance.ApplicationResumeEvent -= OnForegroundSync;
                    }
                }
            }
        }

        private static void OnForegroundSync()
        {
            // Inside the cooldown, or with sync off, events are still raised so listeners refresh
            // Now after the pause.
            if(SyncOnForeground && ShouldUpdateServerTime)
            {
                // Requests the loading panel for the duration of the sync; it only appears when
                // server time is enabled.
                var updateTask = UpdateFromServer(true);

                updateTask.StartTask();
            }
            else
            {
                DispatchUpdatedEvents();
            }
        }

        /// <summary>
        /// Gets a value indicating whether an initial sync was performed or not.
        /// </summary>
        private static bool HasSynced => lastSuccessfulServerSyncTime != DateTime.MinValue;

        /// <summary>
        /// Gets a value indicating whether server should be used or not. Returns false
        /// if server time was synced very recently; or true if the cooldown period has
        /// passed.
        /// </summary>
        /// <returns> A value indicating whether server should be used or not. </returns>
        private static bool ShouldUpdateServerTime =>
            !HasSynced ||
            DateTime.UtcNow - lastSuccessfulServerSyncTime >
            TimeUtils.FormattedTimeToTimeSpan(GlobalsManager.Opt(UPDATE_SERVER_TIME_COOLDOWN_KEY,
                DEFAULT_UPDATE_SERVER_TIME_COOLDOWN_STR), true);

        /// <summary>
        /// Returns true if the global that indicates server time should be used is 
        /// either missing or set to true.
        /// </summary>
        /// <returns></returns>
        public static bool UseServerTime => GlobalsManager.Opt(GLOBAL_SERVER_TIME_ENABLED_CONFIG_KEY, true);
    }
}
