/*
 * Builds the configuration descriptor for the gs client library and runs its start-up as an async
 * task that ends in Complete or Error. StartTask assembles apiDescriptor, which holds the
 * dependency-injection type map, URLs, timeouts, platform settings and cached config and state.
 * InitGS then resets any running API and calls GS.Init with GSInitComplete as the callback. A
 * failed init goes to GSInitFailed, which runs an InternetCheck and then another InitGS until the
 * retries run out. A pause during init forces a fresh InitGS, and restoring a remembered social ID
 * resets GS and reruns StartTask. The fields apiDescriptor, currentRetries, backgroundOccurred and
 * currentInternetCheck carry state across these callbacks.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Core.AsyncTasks;
using Core.AssetManager;
using Kitty.Analytics;
using Kitty.Connection;
using Kitty.Managers;
using Kitty.MVCC;
using Kitty.Utils;
using Kitty.UI.Errors;
using Kitty.UI.Popup;

using gs;
using gs.data;
using gs.platform;
using gs.util;

using Core.Profiling;
using Core;
using Kitty.State;
using Kitty.Config;

namespace Kitty.AsyncTasks
{
    public class GSInitAsyncTask : AsyncTask
    {
        const string DEFAULT_GS_URL = "http://gs.offline.example/gs/";
        /// <summary>
        /// Retries allowed after the first failed init. With 2, the third consecutive GS.Init
        /// failure ends the task with the no-server error.
        /// </summary>
        const int MAX_INIT_RETRIES = 2;

        const int DEFAULT_SM_UPDATE = 60000;    // 1 minute
        const int DEFAULT_ASYNC_OP_TIMEOUT = 60000; // 1 minute

        /// <summary>
        /// Ping gets a shorter timeout than the 60 second default, applied in the asyncOps block of
        /// StartTask.
        /// </summary>
        const int DEFAULT_PING_ASYNC_OP_TIMEOUT = 10000;    // 10 seconds

        const string TEST_ANALYTICS_APP_ID = "YOUR_TEST_ANALYTICS_APP_ID";

        const string IOS_APP_ID = "YOUR_IOS_APP_ID";
        const string GOOGLE_APP_ID = "YOUR_GOOGLE_APP_ID";

        /// <summary>
        /// These URLs are read from the environment singleton on every access. An empty or null
        /// ServerURL switches StartTask into offline mode.
        /// </summary>
        public static string ServerURL { get { return Kitty.Utils.Environment.Instance.ServerURL; } }
        public static string CrmURL { get { return Kitty.Utils.Environment.Instance.CrmURL; } }
        public static string ChatServerURL { get { return Kitty.Utils.Environment.Instance.ChatServerURL; } }
        /// <summary>
        /// Built once per StartTask and reused by every InitGS retry, so each retry sends the same
        /// configuration.
        /// </summary>
        Dictionary<string, object> apiDescriptor;

        /// <summary>
        /// Counts failed inits for the whole lifetime of this task. It is not reset when StartTask
        /// reruns after a social ID restore.
        /// </summary>
        int currentRetries = 0;
        /// <summary>
        /// Parent transform for the error UI that the storage and config monitors create.
        /// </summary>
        Transform uiRoot;
        /// <summary>
        /// Sent as event_unix_tm in the APP_INIT_START analytics event.
        /// </summary>
        double initStartTimestamp;

        /// <summary>
        /// At most one connectivity check is held here. StopInternetCheck detaches and stops it
        /// before a new one is made and when the task ends.
        /// </summary>
        InternetCheck currentInternetCheck;

        public GSInitAsyncTask(Transform uiRoot, double initStartTimestamp, bool skipGSRestart)
            : base(null)
        {
            this.uiRoot = uiRoot;
            this.initStartTimestamp = initStartTimestamp;
            this.skipGSRestart = skipGSRestart;
        }

        /// <summary>
        /// When true and a gs API already exists, StartTask skips building the descriptor and
        /// initializing. It goes straight to GSInitComplete with the existing API.
        /// </summary>
        bool skipGSRestart = false;
        public override void StartTask()
        {
            if (skipGSRestart && GS.GetAPI() != null)
            {
                GSInitComplete();
                return;
            }
            SessionProfiler.RecordSample();
            // Log levels default to WARNING for every logger. Debug builds can override them from
            // the _kitty_loglevels PlayerPrefs entry.
            IDictionary<string, object> loggingLevel = new Dictionary<string, object>()
            {
                {".default", gs.log.LogLevel.WARNING}
            };
            if (UnityEngine.Debug.isDebugBuild && PlayerPrefs.HasKey("_kitty_loglevels"))
            {
                // The entry must be a JSON object. Each value is unboxed as long and narrowed to
                // int, so a value not parsed as a long makes the cast throw.
                loggingLevel = ((IDictionary<string, object>)JSON.Parse(PlayerPrefs.GetString("_kitty_loglevels"))).ToDictionary<KeyValuePair<string, object>, string, object>((kvp) => kvp.Key, (kvp) => (int)(long)kvp.Value);
            }
            GS.Debug(gs.debug.DebugFlags.LOGGING, loggingLevel);

            // Maps gs interface type names to implementation type names. Entries are adjusted
            // below for the editor, analytics and offline mode.
            Dictionary<string, object> diDescriptor = new Dictionary<string, object>()
            {
                {"gs.clan.ClanManager", "gs.clan.AsyncOpClanManager"},
                {"gs.currency.Wallet", "Kitty.Currency.DefaultWallet"},
                {"gs.store.Store", "gs.store.FileStore"},
                {"gs.bootstrap.Bootstrap", "gs.bootstrap.ServerBootstrap"},
                {"gs.chat.ChatManager", "gs.chat.DefaultChatManager"},
                {"gs.servertime.ServerTime", "Kitty.ServerTime.ServerTimeProvider"},
                {"gs.security.Authentication", "gs.security.HMACAuthentication"},
            };

            // Analytics framework pointer
            if (UnityEngine.Application.isEditor || !Kitty.Utils.Environment.Instance.AnalyticsTrackingEnabled)
            {
                // The editor and builds with tracking disabled get the no-op analytics
                // implementation.
                diDescriptor["gs.analytics.Analytics"] = "gs.analytics.NullAnalytics";
            }
            else
            {
                diDescriptor["gs.analytics.Analytics"] = "gs.analytics.DefaultAnalytics";
            }

            if (UnityEngine.Application.isEditor)
            {
                // In the editor, DLC and CRM also use no-op adapters. Device builds add no entry
                // for them here.
                diDescriptor["gs.dlc.DLCAdapter"] = "gs.dlc.NullDLCAdapter";
                diDescriptor["gs.crm.CRMAdapter"] = "gs.crm.NullCRMAdapter";
            }

            diDescriptor["gs.util.GSGameObjectFactory"] = "gs.util.UnityGameObjectFactory";

            // Top-level settings for GS.Init. appVersion keeps only major.minor, so bundle version
            // 2.15.7 gives 2.15. Each currency type gets an empty settings object.
            apiDescriptor = new Dictionary<string, object>
            {
                {"gameId", "kitty"},
                {"version", 2},
                {"appId", Kitty.Utils.Environment.Instance.ClientAppId},
                {"appVersion", Kitty.Versioning.BundleVersion.Parse(Kitty.Utils.Environment.Instance.BundleVersion).CanonicalRelease},
                {"locale", LocalizationUtils.GetLocale()},
                {"di", diDescriptor},
                {"crm", new Dictionary<string, object>
                    {
                        {"url", CrmURL},
                    }
                },
                {"chat", new Dictionary<string, object>
                    {
                        {"url", ChatServerURL},
                    }
                },
                {"currencies", Kitty.DataModel.CurrencyType.CurrencyTypes.ToDictionary(type => type, type => (Dictionary<string, object>)Data.Obj())},
                {"allowConfigEditing", false},
            };

            // sm.update is the state manager update delay in milliseconds. KittyDeviceStateManager
            // reads this same path in OnStartup.
            Data.Set<int>(apiDescriptor, "sm.update", DEFAULT_SM_UPDATE);
            Data.Set<bool>(apiDescriptor, "sm.allowSendFullUpdate", false);
            Data.Set<int>(apiDescriptor, "asyncOp.defaultTimeout", DEFAULT_ASYNC_OP_TIMEOUT);
            // The same 60 second value serves as both the async-op default and the general
            // timeout.
            Data.Set<int>(apiDescriptor, "timeout", DEFAULT_ASYNC_OP_TIMEOUT);

            Dictionary<string, object> asyncOps = new Dictionary<string, object>()
            {
                {"Ping", new Dictionary<string, object>
                    {
                        {"timeout", DEFAULT_PING_ASYNC_OP_TIMEOUT},
                        {"alwaysImmediate", true},
                    }
                },
            };

            Data.Set<Dictionary<string, object>>(apiDescriptor, "asyncOps", asyncOps);

            // Platform and store are fixed to Android and Google Play whatever the device.
            Data.Set<string>(apiDescriptor, "platform", "android");
            Data.Set<string>(apiDescriptor, "store", PlatformOptions.GetStore(PlatformOptions.STORE.GOOGLE_PLAY));

            string url = ServerURL;
            Data.Set<string>(apiDescriptor, "http.url", url);

            Debug.Log(string.IsNullOrEmpty(url) ? "Running in Offline Mode" : "Using server URL " + url);

            // if we're null
            if (String.IsNullOrEmpty(url))
            {
                // then remove bootstrap from the DI
                diDescriptor.Remove("gs.bootstrap.Bootstrap");
            }

            // diDescriptor is already inside apiDescriptor, and these edits still apply because
            // the descriptor holds the same dictionary. An empty URL selects the offline state
            // manager and any other URL the networked one. The assembly holding the chosen class
            // is listed under assemblyPaths.
            if (String.IsNullOrEmpty(url))
            {
                // if offline point the state manager to
                // the offline file
                diDescriptor["gs.state.StateManager"] = "Kitty.State.OfflineDeviceStateManager";
                apiDescriptor["assemblyPaths"] = new string[] { typeof(OfflineDeviceStateManager).Assembly.ToString() };
            }
            else
            {
                diDescriptor["gs.state.StateManager"] = "Kitty.State.KittyDeviceStateManager";
                apiDescriptor["assemblyPaths"] = new string[] { typeof(KittyDeviceStateManager).Assembly.ToString() };
            }

            // Cached config and state from KittyDataManager are handed to the library as config0
            // and state0.
            apiDescriptor["config0"] = KittyDataManager.Config0;
            apiDescriptor["state0"] = KittyDataManager.State0;

            string appId = GOOGLE_APP_ID;

            Data.Set<string>(apiDescriptor, "appId", appId);

            string idfa = string.Empty;

            // The Google Play advertiser ID is sent under the idfa key.
            idfa = AndroidUtils.GooglePlayAdvertiserId;

            Data.Set<string>(apiDescriptor, "idfa", idfa);

            SessionProfiler.RecordSample();
            InitGS();

            SessionProfiler.RecordSample();
        }

        /// <summary>
        /// Called for the first attempt and for every retry. The pause listener is attached before
        /// GS.Init so a pause during init is noticed. An existing API is reset so Init starts from
        /// nothing.
        /// </summary>
        void InitGS()
        {
            ListenForBackgroundEvent();

            if (GS.GetAPI() != null)
            {
                GS.Reset();
            }

            GS.Init(apiDescriptor, GSInitComplete);
        }

        /// <summary>
        /// Callback of GS.Init, also entered directly from StartTask when skipGSRestart reuses a
        /// live API. A null API means init failed, and a pause during init discards the result and
        /// reinitializes. Otherwise start-up continues with the social restore check, monitoring,
        /// analytics and the final Complete.
        /// </summary>
        void GSInitComplete()
        {
            // Detached first so pauses after init no longer mark this run as backgrounded.
            MonoBehaviourProxy.Instance.ApplicationPauseEvent -= OnAppBackgrounded;

            if (GS.GetAPI() == null)
            {
                GSInitFailed();
                return;
            }

            if (backgroundOccurred)
            {
                // InitGS clears backgroundOccurred through ListenForBackgroundEvent before
                // retrying.
                InitGS();
                return;
            }

            // globals.profiler.value from the server config, defaulting to false, is passed to the
            // failed-load report.
            Kitty.Utils.Environment.Instance.TryReportFailedLoad(Data.Opt<bool>(GS.Api.Config, "globals.profiler.value", false));
            SessionProfiler.RecordSample();

            // Check if connection with facebook should be restored.
            if (TryRestoreSocialId(GS.Api))
            {
                // A restore is in progress. OnRestoreSocialIdComplete resets GS and reruns
                // StartTask, so the rest of this method waits for that rerun.
                return;
            }

            SessionProfiler.RecordSample();

            AnalyticsManager.TrackEvent("APP_INIT_START", new Dictionary<string, object>
                {
                    {"event_unix_tm", initStartTimestamp.ToString()}
                }
            );
            AnalyticsManager.Flush();

            AnalyticsManager.TrackEvent(new FlowItemLoadStartTracking("gs", Math.Floor(DateTime.UtcNow.EpochMilliseconds() / 1000d)));

            // LowStorageMonitor.BeginMonitoring throws while a monitor is active. This line must
            // not run twice without LowStorageMonitor.StopMonitoring in between.
            MonitorLowStorage();
            MonitorConfigChange();

            // Stores the client and social IDs in state, where TryRestoreSocialId looks for them
            // on a later start.
            AssociateClientWithState();

            GS.Api.Update();

            GlobalEventDispatcher.DispatchEvent("STATE_FLUSH_REQUESTED");

            // Complete runs on the next frame, after the update and the flush request issued in
            // this frame.
            DelayedCallController.WaitForNextFrame(Complete);

            SessionProfiler.RecordSample();

            AbTestGroupHook.TrackAbTestGroups();
        }

        /// <summary>
        /// Trace with MAX_INIT_RETRIES at 2: the first and second failures each start an
        /// InternetCheck, and a successful check calls InitGS again. The third failure reports no
        /// server without checking. A failed check at any point ends with the no-internet error.
        /// </summary>
        void GSInitFailed()
        {
            // Drops any check left from an earlier failure so its events cannot fire into this
            // attempt.
            StopInternetCheck();

            if (++currentRetries > MAX_INIT_RETRIES)
            {
                ErrorNoServer();
            }
            else
            {
                currentInternetCheck = new InternetCheck();
                currentInternetCheck.TaskCompleted += OnInternetCheckSuccess;
                currentInternetCheck.TaskError += OnInternetCheckFailure;

                currentInternetCheck.StartTask();
            }
        }

        // Background event tracking logic for effective restarts.

        bool backgroundOccurred = false;

        void OnAppBackgrounded()
        {
            backgroundOccurred = true;
        }

        void ListenForBackgroundEvent()
        {
            // Reset on every attempt so a pause seen during an earlier attempt does not force
            // another retry.
            backgroundOccurred = false;
            MonoBehaviourProxy.Instance.ApplicationPauseEvent += OnAppBackgrounded;
        }

        void StopInternetCheck()
        {
            if (currentInternetCheck != null)
            {
                currentInternetCheck.TaskCompleted -= OnInternetCheckSuccess;
                currentInternetCheck.TaskError -= OnInternetCheckFailure;

                currentInternetCheck.StopTask();
                currentInternetCheck = null;
            }

        }

        // Error handling

        // If server is unreachable after a couple of retries, there's no point in trying
        // to check if it's just the internet
        void ErrorNoServer()
        {
            // Code 0 and its message key set this apart from the no-internet error, which uses
            // code 4.
            AsyncTaskError = new AsyncTaskError("Failed to initialize GS.",
                                                0, "error-cannot-reach-server");
            Error();
        }

        /* 
        Checking for internet connection can fail for 3 reasons:
            1. No internet connection
            2. No internet access due to captive portal
            3. The service is unavailable
        */

        // Runs only when the first server request fails
        void ErrorNoInternet()
        {
            AsyncTaskError = new AsyncTaskError("No internet connection while initializing GS.",
                                                4, "error-no-internet-primary");

            Error();
        }

        void OnInternetCheckSuccess(IAsyncTask task)
        {
            // internet connection is present, retry again
            InitGS();
        }

        void OnInternetCheckFailure(IAsyncTask task)
        {
            ErrorNoInternet();
        }

        /// <summary>
        /// Returns true when it starts a restore. That happens when the client has no social ID but
        /// state remembers a different one under mvcc.lsid. The disconnect marker file means the
        /// user left the social account, so the remembered ID and the file are deleted and start-up
        /// continues. Otherwise the remembered ID is put back on the client, and the task waits for
        /// a state change or state exception.
        /// </summary>
        bool TryRestoreSocialId(gs.Client client)
        {
            string lastSocialId = Data.Opt<string>(client.State, "mvcc.lsid");
            string socialId = client.SocialId;

            if (String.IsNullOrEmpty(socialId) && socialId != lastSocialId)
            {
                if (File.Exists(MvccConsts.SOCIAL_DISCONNECTING_FILE_PATH))
                {
                    Debug.Log("Respecting disconnect from social ID " + lastSocialId);
                    Data.Del(client.State, "mvcc.lsid");
                    File.Delete(MvccConsts.SOCIAL_DISCONNECTING_FILE_PATH);

                    return false;
                }

                Debug.Log("Restoring social ID " + lastSocialId);
                GlobalEventDispatcher.DispatchEvent("STATE_FLUSH_REQUESTED", true);
                // Both events are handled the same way, and whichever fires first ends the wait.
                client.OnStateException += OnRestoreSocialIdComplete;
                client.OnStateChange += OnRestoreSocialIdComplete;
                client.SocialId = lastSocialId;
                GlobalEventDispatcher.DispatchEvent("SOCIAL_CONNECTED_STATE_CHANGED", true);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Detaches from GS.Api, the client passed to TryRestoreSocialId, then resets the library
        /// and rebuilds everything from StartTask. currentRetries carries over.
        /// </summary>
        void OnRestoreSocialIdComplete(object sender, EventArgs e)
        {
            GS.Api.OnStateException -= OnRestoreSocialIdComplete;
            GS.Api.OnStateChange -= OnRestoreSocialIdComplete;

            GS.Reset();

            StartTask();
        }

        public override void StopTask()
        {
            // not supported yet
        }

        /// <summary>
        /// After base completion, stops any leftover connectivity check and refreshes the world
        /// UI's client info when a world UI exists.
        /// </summary>
        protected override void Complete()
        {
            base.Complete();

            StopInternetCheck();

            if (Kitty.GameStates.World.WorldUI.Instance != null)
            {
                Kitty.GameStates.World.WorldUI.Instance.UpdateClientInfoString();
            }

            AnalyticsManager.TrackEvent(new FlowItemLoadEndTracking("gs"));
        }

        /// <summary>
        /// Also stops any running connectivity check, so a late check result cannot call InitGS
        /// after the task failed.
        /// </summary>
        protected override void Error()
        {
            base.Error();

            StopInternetCheck();
        }


        /// <summary>
        /// Both monitors get the same factory, which instantiates ErrorHandlingUI under uiRoot and
        /// calls Init before returning it.
        /// </summary>
        private LowStorageMonitor MonitorLowStorage()
        {
            return LowStorageMonitor.BeginMonitoring(GS.Api, () =>
            {
                var errorUIScene = AssetManager.Instance.Instantiate<GameObject>("ErrorHandlingUI").GetComponent<ErrorHandlingUI>();
                errorUIScene.transform.SetParent(this.uiRoot, false);
                errorUIScene.Init();
                return errorUIScene;
            });
        }

        private ConfigChangeMonitor MonitorConfigChange()
        {
            return ConfigChangeMonitor.BeginMonitoring(GS.Api, () =>
            {
                var errorUIScene = AssetManager.Instance.Instantiate<GameObject>("ErrorHandlingUI").GetComponent<ErrorHandlingUI>();
                errorUIScene.transform.SetParent(this.uiRoot, false);
                errorUIScene.Init();
                return errorUIScene;
            });
        }

        // State/client reusability management
        private void AssociateClientWithState()
        {
            // mvcc.lcid records the client ID that last used this state. lsid is written only when
            // a social ID is set, so a missing ID never erases the remembered one.
            Data.Set<string>(GS.Api.State, "mvcc.lcid", GS.Api.ClientId);

            if (!String.IsNullOrEmpty(GS.Api.SocialId))
            {
                Data.Set<string>(GS.Api.State, "mvcc.lsid", GS.Api.SocialId);
            }
        }
    }
}
