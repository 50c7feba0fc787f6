/*
 * Composes connectivity probes as async tasks. ConnectionCheck runs either a game server ping or a
 * maintenance status fetch, chosen by CheckType. When that main probe fails it runs an internet
 * check, so FailureType tells a server-side failure from lost connectivity. GameServerCheck
 * completes only when the Ping reply echoes its verification message. MaintenanceModeCheck reads a
 * status JSON file and fails with code 6 when the file marks the app as down or can't be parsed.
 */
using System;
using System.Collections.Generic;

using Core.AsyncTasks;

using Kitty.AsyncTasks;

using gs;
using data = gs.data;

namespace Kitty.Connection
{
    public class ConnectionCheck : AsyncTask
    {
        /// <summary>
        /// StartTask creates the mapped class by reflection, so each class here needs a public
        /// parameterless constructor. A CheckType missing from the map throws on lookup.
        /// </summary>
        private static Dictionary<CheckTypes, Type> checkTypeClassMap =
            new Dictionary<CheckTypes, Type>
            {
            { CheckTypes.GameServer, typeof(GameServerCheck) },
            { CheckTypes.Maintenance, typeof(MaintenanceModeCheck) }
            };

        private AsyncTask activeTask;

        public ConnectionCheck(CheckTypes checkType)
            : base(null)
        {
            CheckType = checkType;
        }

        public enum CheckTypes
        {
            Maintenance,
            GameServer
        }

        public enum FailureTypes
        {
            Main,
            Internet
        }

        public CheckTypes CheckType { get; private set; }

        public FailureTypes FailureType { get; private set; }

        public override void StartTask()
        {
            // Only one child task is held at a time in activeTask. Every handler below clears it
            // before completing, erroring or starting the next probe.
            activeTask = (AsyncTask)Activator.CreateInstance(checkTypeClassMap[CheckType]);

            activeTask.TaskCompleted += OnMainCheckSuccess;
            activeTask.TaskError += OnMainTaskFailure;

            activeTask.StartTask();
        }

        public override void StopTask()
        {
            base.StopTask();

            CleanupCurrentTask();
        }

        private void CleanupCurrentTask()
        {
            if (activeTask != null)
            {
                activeTask.ClearCallbacks();
                activeTask.StopTask();
                activeTask = null;
            }
        }

        private void CheckInternetConnectivity()
        {
            activeTask = new InternetCheck();

            activeTask.TaskCompleted += OnInternetCheckSuccess;
            activeTask.TaskError += OnInternetCheckFailure;

            activeTask.StartTask();
        }

        /// <summary>
        /// The internet is reachable, so the main probe's failure stands: FailureType stays Main
        /// and the main task's error is reported.
        /// </summary>
        private void OnInternetCheckSuccess(IAsyncTask task)
        {
            CleanupCurrentTask();

            Error();
        }

        private void OnInternetCheckFailure(IAsyncTask task)
        {
            // Replaces the main probe's error with the internet check's error, and FailureType
            // becomes Internet.
            FailureType = FailureTypes.Internet;
            AsyncTaskError = task.AsyncTaskError;

            CleanupCurrentTask();

            Error();
        }

        private void OnMainCheckSuccess(IAsyncTask task)
        {
            CleanupCurrentTask();

            Complete();
        }

        private void OnMainTaskFailure(IAsyncTask task)
        {
            FailureType = FailureTypes.Main;
            AsyncTaskError = task.AsyncTaskError;

            // Cleanup must run before CheckInternetConnectivity, which stores its new task in the
            // same activeTask field. In the other order the fresh internet check would be stopped
            // and dropped at once.
            CleanupCurrentTask();

            CheckInternetConnectivity();
        }
    }

    public class GameServerCheck : AsyncTask
    {
        private const string MESSAGE_PATH = "msg";
        private const string VERIFIED_MSG = "verified";

        private NamedAsyncOpTask currentOpTask;

        public GameServerCheck()
            : base(null) { }

        public APIError ErrorResult { get; private set; }

        public override void StartTask()
        {
            currentOpTask = new NamedAsyncOpTask("Ping", (Dictionary<string, object>)gs.data.Data.Obj(MESSAGE_PATH, VERIFIED_MSG));
            currentOpTask.OperationSucceeded += OnOpSuccess;
            currentOpTask.OperationFailed += OnOpFailure;

            currentOpTask.StartTask();
        }

        public override void StopTask()
        {
            // Only detaches the handlers and drops the operation. A result that arrives afterwards
            // no longer reaches this task.
            if (currentOpTask != null)
            {
                currentOpTask.OperationSucceeded -= OnOpSuccess;
                currentOpTask.OperationFailed -= OnOpFailure;

                currentOpTask = null;
            }
        }

        /// <summary>
        /// Success needs the reply to echo msg as verified. A null reply or any other value is
        /// routed to OnOpFailure as a mismatch.
        /// </summary>
        private void OnOpSuccess(IDictionary<string, object> res)
        {
            if ((res != null)
                 && (gs.data.Data.Opt<string>(res, MESSAGE_PATH, null) == VERIFIED_MSG))
            {
                Complete();
            }
            else
            {
                OnOpFailure(new APIError("Verification message mismatch"));
            }
        }

        private void OnOpFailure(APIError err)
        {
            ErrorResult = err;
            // Code 0 marks a game server failure; the maintenance check uses 6, and the HTTP layer
            // uses 7 and 8.
            AsyncTaskError = new AsyncTaskError(err.Message, 0, "error-cannot-reach-server");
            Error();
        }
    }

    public class MaintenanceModeCheck : HttpFileTask
    {
        private const string FILENAME = "appstatus.json";

        private const string STATUS_PATH = "up";

        private const string DOWN_WINDOW_START_PATH = "down.start";

        private const string DOWN_WINDOW_END_PATH = "down.end";

        private const string DOWN_WINDOW_MIN_VERSION_PATH = "down.minVersion";

        private const string DOWN_WINDOW_MAX_VERSION_PATH = "down.maxVersion";

        public MaintenanceModeCheck()
            : base(Url) { }

        private static string Url
        {
            get { return Utils.Environment.Instance.DLCCDNRoot + FILENAME; }
        }

        private static Versioning.BundleVersion CurrentVersion
        {
            get { return Versioning.BundleVersion.Parse(Utils.Environment.Instance.BundleVersion, false); }
        }

        protected override void OnResponse(string contents)
        {
            // This test runs before the HTTP error test, so an empty CDN root also hides any
            // transport error.
            if (string.IsNullOrEmpty(Utils.Environment.Instance.DLCCDNRoot))
            {
                // They don't want us to check for this stuff. Always succeed in this case
                Complete();
                return;
            }

            if (AsyncTaskError != null)
            {
                Error();
                return;
            }

            bool status = false;
            string failureReason = null;

            try
            {
                // A null body, a parse exception and a down result all end in code 6. A thrown
                // exception's message becomes the error text.
                status = contents != null && IsUp(gs.data.JSON.Parse(contents));
            }
            catch (Exception ex)
            {
                failureReason = ex.Message;
            }

            if (status)
            {
                Complete();
            }
            else
            {
                AsyncTaskError = new AsyncTaskError(failureReason ?? "Maintenance mode check failed", 6, "error-maintenance-primary");

                Error();
            }
        }

        /// <summary>
        /// Reads the android section. A time bound of zero, or a version bound that parses to null,
        /// leaves that side open. The app is down when at least one kind of restriction is set and
        /// every set kind matches the current time and version; otherwise the up flag decides,
        /// defaulting to false. Example: start 100, end 0, now 150, no versions gives a matching
        /// window, so false. With now 50 the window doesn't match, and the up flag is returned.
        /// </summary>
        private bool IsUp(object descriptor)
        {
            long startTime = gs.data.Data.Opt<long>(descriptor, "android." + DOWN_WINDOW_START_PATH, 0L);
            long endTime = gs.data.Data.Opt<long>(descriptor, "android." + DOWN_WINDOW_END_PATH, 0L);
            long currTimestamp = Managers.ServerTimestampManager.NowTimestamp;

            bool timeRestricted = startTime != 0L || endTime != 0L;
            bool timeFailingRestricted = timeRestricted && (startTime == 0L || currTimestamp >= startTime) &&
                                         (endTime == 0L || currTimestamp <= endTime);

            Versioning.BundleVersion minVersion = Versioning.BundleVersion.Parse(
                gs.data.Data.Opt<string>(descriptor, "android." + DOWN_WINDOW_MIN_VERSION_PATH, null), false);
            Versioning.BundleVersion maxVersion = Versioning.BundleVersion.Parse(
                gs.data.Data.Opt<string>(descriptor, "android." + DOWN_WINDOW_MAX_VERSION_PATH, null), false);
            Versioning.BundleVersion currentVersion = CurrentVersion;

            // With no current version, version bounds are ignored, so only the time window can
            // mark the app down.
            bool versionRestricted = currentVersion != null && (minVersion != null || maxVersion != null);
            bool versionFailingRestricted = versionRestricted && (minVersion == null || currentVersion >= minVersion) &&
                                            (maxVersion == null || currentVersion <= maxVersion);

            if ((timeRestricted || versionRestricted) &&
                (timeRestricted == timeFailingRestricted) &&
                (versionRestricted == versionFailingRestricted))
            {
                return false; 
            }

            return gs.data.Data.Opt<bool>(descriptor, "android." + STATUS_PATH, false);
        }
    }
}
