/*
 * Authenticates the player with Unity's Social API on the Google Play Games platform and reports
 * achievement progress, with each operation returned as an async task. The constructor activates
 * the platform and reads the achievement id mapping from config. Init runs a native Play Services
 * check through a temporary callback object and starts authentication only when that check reports
 * success. In every case the init task completes rather than erroring. A static flag is set once
 * the first authentication attempt reports back, and from then on Authenticate hands out an
 * AutoCompleteTask instead of a new attempt. Achievement reports translate a game id to the
 * platform id and clamp progress to 0–100.
 */
namespace Kitty.GameServices
{
    using Core.AsyncTasks;
    using UnityEngine;
    using gs.log;
    using gs;
    using System;
    using Kitty.Services;
    using Kitty.Managers;
    using System.Collections.Generic;
    using gs.data;
    using Social = UnityEngine.Social;

    public class DefaultGameServicesManager : IGameServicesManager, IInitializable
    {
        private const string DEF_CONFIG_PATH = "pgs";

        private static readonly Logger logger = LoggerFactory.GetLogger<DefaultGameServicesManager>();

        /// <summary>
        /// Static, so it is shared by every instance; it is set when an authentication callback
        /// arrives, whether it succeeded or failed.
        /// </summary>
        private static bool initialized = false;

        private GameServicesDef def;

        public DefaultGameServicesManager()
        {
            GooglePlayGames.PlayGamesPlatform.Activate();
            // Reads the "pgs" config section; GameServicesDef turns a null section into an empty
            // achievement map.
            def = new GameServicesDef(Data.Opt<IDictionary<string, object>>(KittyDataManager.Config, DEF_CONFIG_PATH));
        }

        public IAsyncTask Init()
        {
            // Authenticate() is evaluated here, so the choice between a real attempt and an
            // auto-complete task is fixed when Init is called, not when the Play Services check
            // returns.
            return new InitTask(Authenticate());
        }

        #region IGameServicesManager implementations

        public bool Authenticated
        {
            get
            {
                return Social.localUser.authenticated;
            }
        }

        public IAsyncTask Authenticate()
        {
            return initialized ? (IAsyncTask)new AutoCompleteTask() : new AuthenticateTask();
        }

        public void ShowAchievementsUI()
        {
            Social.ShowAchievementsUI();
            
        }

        public IAsyncTask ReportAchievementProgress(string id, double progress)
        {
            PlatformAchievementDef platformAchievement;
            // An id missing from the config map gives an error task with UNDEFINED_ACHIEVEMENT_ID,
            // and the platform is not called.
            if (!def.PlatformAchievements.TryGetValue(id, out platformAchievement))
            {
                return (new AutoErrorTask(new AsyncTaskError("Undefined achievement ID " + id, GameServicesErrorCodes.UNDEFINED_ACHIEVEMENT_ID)));
            }

            // Progress is clamped before reporting, e.g. 120 becomes 100 and -5 becomes 0; the
            // platform id comes from CurrentId.
            return (new ReportAchievementProgressTask(platformAchievement.CurrentId, Math.Min(100, Math.Max(0, progress))));
        }

        #endregion // IGameServicesManager implementations

        class InitTask : AsyncTask
        {
            private const float PLAY_SERVICES_POLL_INTERVAL_SECONDS = 3.0f;

            private readonly IAsyncTask authTask;

            public InitTask(IAsyncTask authTask)
                : base(null)
            {
                this.authTask = authTask;
            }

            public override void StartTask()
            {
                // The callback object's name and method name go to the Java plugin so the native
                // side can address its result to this object.
                var callback = PlayServicesCheckerCallback.Create();
                callback.ReceivedResult += OnReceivedPlayServicesCheckResult;
                var plugin =
                    new AndroidJavaObject("com.lanvania.unity.play_services_checker.PlayServicesChecker",
                                          callback.gameObject.name,
                                          PlayServicesCheckerCallback.CALLBACK_METHOD_NAME);
                plugin.Call("CheckAndResolve");
            }

            private void OnReceivedPlayServicesCheckResult(object sender, PlayServicesCheckerCallback.ReceivedResultEventArgs e)
            {
                // Only Success leads to authentication; Ignored, Unsupported or any other code
                // completes init without authenticating.
                if (e.ResultCode == PlayServicesCheckerCallback.ResultCode.Success)
                {
                    logger.Info("Player has Google Play Services installed and up-to-date");
                    Authenticate();
                }
                else
                {
                    logger.Info("Player does not Google Play Services installed or not up-to-date and opted not to resolve it");
                    Complete();
                }

                // The handler unsubscribes and destroys the temporary object so each check uses
                // its own callback once.
                var callback = (PlayServicesCheckerCallback)sender;
                callback.ReceivedResult -= OnReceivedPlayServicesCheckResult;
                GameObject.Destroy(callback.gameObject);
            }

            private void Authenticate()
            {
                // Both callbacks call Complete, so a failed authentication still lets init finish
                // normally.
                authTask.StartTask(_ => Complete(), _ => Complete());
            }
        }

        class AuthenticateTask : AsyncTask
        {
            public AuthenticateTask()
                : base(null)
            {

            }

            public override void StartTask()
            {
                logger.Info("Authenticating for game services...");
                try
                {
                    // An exception thrown here completes the task without setting the static flag,
                    // so a later Authenticate call makes a new attempt.
                    Social.localUser.Authenticate(OnCompleted);
                }
                catch (Exception ex)
                {
                    logger.Error("Exception when authenticating Social {0}", ex.Message);
                    Complete();
                }
            }

            private void OnCompleted(bool success)
            {
                // Set even when success is false, so after one failed attempt Authenticate no
                // longer retries.
                initialized = true;
                logger.Info("Authentication {0}", success ? "SUCCEEDED" : "FAILED");
                if (!success)
                {
                    logger.Error("Failed to authenticate game services.");
                }

                // Completes rather than erroring on failure; callers must check Authenticated to
                // learn the outcome.
                Complete();
            }
        }

        class ReportAchievementProgressTask : AsyncTask
        {
            private readonly string id;
            private readonly double progress;
            public ReportAchievementProgressTask(string id, double progress)
                : base(null)
            {
                this.id = id;
                this.progress = progress;
            }

            #region implemented abstract members of AsyncTask

            public override void StartTask()
            {
                // Reporting requires an authenticated user; otherwise the task errors with
                // NOT_AUTHENTICATED and the platform is not called.
                if (!Social.localUser.authenticated)
                { // not authenticated yet
                    AsyncTaskError = new AsyncTaskError("User not authenticated", GameServicesErrorCodes.NOT_AUTHENTICATED);
                    Error();
                }
                else
                {
                    Social.ReportProgress(id, progress, OnCompleted);
                }
            }

            #endregion

            private void OnCompleted(bool success)
            {
                if (success)
                {
                    Complete();
                }
                else
                {
                    // A false result from the platform becomes an error carrying the platform id
                    // and REPORT_ACHIEVEMENT_PROGRESS_FAILED.
                    AsyncTaskError = new AsyncTaskError("Failed to report progress for achievement with ID " + id, GameServicesErrorCodes.REPORT_ACHIEVEMENT_PROGRESS_FAILED);
                    Error();
                }
            }
        }
    }
}
