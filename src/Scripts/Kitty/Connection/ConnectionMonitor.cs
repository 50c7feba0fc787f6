/*
 * Tracks how far the client can reach, as a ConnectionStatus plus a maintenance flag, and raises
 * ConnectionStatusChanged when either changes. Game server API connection events move the status
 * directly. Losing the connection, returning to the foreground or the ping timeout starts a
 * maintenance check, and a passing check that leaves the status below GameServer is followed by a
 * game server check. At most one check runs at a time, because every start goes through
 * StopAllChecks, which also cancels a pending maintenance retry. BeginMonitoring sets everything
 * up and Dispose tears it down.
 */
using System;

using Core;
using Core.AsyncTasks;

using gs;
using data = gs.data;
using log = gs.log;
using connection = gs.connection.checker;

using Kitty.Managers;

namespace Kitty.Connection
{
    public class ConnectionMonitor : IDisposable
    {
        private const float PING_DELAY_SECONDS = 30f;

        private const float INTERNET_RETRY_DELAY_SECONDS = 10f;

        private const float MAINTENANCE_MODE_RETRY_DELAY_SECONDS = 10f;

        private static readonly log.Logger logger = LoggerFactory.GetLogger<ConnectionMonitor>();

        private bool monitoring;

        private GameServerCheck gameServerCheck;

        private MaintenanceModeCheck maintenanceModeCheck;

        private bool dispatchedInitialStatus;

        public event EventHandler<ConnectionStatusChangedEventArgs> ConnectionStatusChanged = delegate {};

        public ConnectionStatus CurrentStatus { get; private set; }

        public bool MaintenanceModeActive { get; private set; }

        /// <summary>
        /// Lets the ping timeout skip its maintenance check while another check is still running.
        /// </summary>
        private bool ChecksInProgress
        {
            get { return gameServerCheck != null || maintenanceModeCheck != null; }
        }

        public void BeginMonitoring()
        {
            if (monitoring)
            {
                return;
            }

            monitoring = true;

            // Set without raising the event. The first UpdateStatus call still dispatches, because
            // dispatchedInitialStatus is false until then.
            CurrentStatus = ConnectionStatus.GameServer;

            MonitorGsConnectionStatus();

            MonoBehaviourProxy.Instance.ApplicationResumeEvent += OnForeground;

            // No check runs here. The first maintenance check waits for this 30 second timer, a
            // foreground event or a connection event.
            DelayedCallController.DelayCall(PING_DELAY_SECONDS, OnPingTimeout, true);
        }

        public void Dispose()
        {
            StopAllChecks();

            DelayedCallController.CancelCall(OnPingTimeout);

            MonoBehaviourProxy.Instance.ApplicationResumeEvent -= OnForeground;

            StopGsConnectionStatusMonitoring();
        }

        public class ConnectionStatusChangedEventArgs : EventArgs
        {
            public ConnectionStatusChangedEventArgs(ConnectionStatus status)
            {
                Status = status;
            }

            public ConnectionStatus Status { get; private set; }
        }

        private void MonitorGsConnectionStatus()
        {
            gs.api.ConcreteAPI api = GS.Api as gs.api.ConcreteAPI;

            if (api == null)
            {
                logger.Error("Failed to resolve GS API; connection monitoring will cease");

                // Without the concrete API no status events arrive, so monitoring is switched off.
                // BeginMonitoring still hooks the resume handler and the ping timer.
                monitoring = false;

                return;
            }

            api.OnConnectionStatusChange += OnGsConnectionStatusChange;
        }

        private void StopGsConnectionStatusMonitoring()
        {
            gs.api.ConcreteAPI api = GS.GetAPI() as gs.api.ConcreteAPI;

            if (api != null)
            {
                api.OnConnectionStatusChange -= OnGsConnectionStatusChange;
            }
        }

        private void OnForeground()
        {
            CheckMaintenance();
        }

        private void OnPingTimeout()
        {
            if (!ChecksInProgress)
            {
                CheckMaintenance();
            }
        }

        private void OnGsConnectionStatusChange(object sender, EventArgs e)
        {
            // Any running check or pending retry is dropped, since the event's availability is the
            // newer answer.
            StopAllChecks();

            connection.ConnectionStatusEventArgs connectionStatusEventArgs = (connection.ConnectionStatusEventArgs)e;

            logger.Debug("GS connection is now {0}, previous status is {1}",
                         connectionStatusEventArgs.ConnectionAvailable,
                         CurrentStatus);

            //If GS connection is there, no need to check maintenance mode etc.
            if (connectionStatusEventArgs.ConnectionAvailable && CurrentStatus < ConnectionStatus.GameServer)
            {
                // The comparisons rank ConnectionStatus with None lowest and GameServer highest. A
                // regained connection lifts a lower status to GameServer. A lost one drops any
                // status above None to Internet and starts a maintenance check.
                UpdateStatus(ConnectionStatus.GameServer, MaintenanceModeActive);
            }
            else if (!connectionStatusEventArgs.ConnectionAvailable && CurrentStatus > ConnectionStatus.None)
            {
                UpdateStatus(ConnectionStatus.Internet, MaintenanceModeActive);
                CheckMaintenance();
            }
        }

        private void CheckGameServer()
        {
            StopAllChecks();

            gameServerCheck = new GameServerCheck();
            gameServerCheck.TaskCompleted += OnGameServerCheckCompleted;
            gameServerCheck.TaskError += OnGameServerCheckError;

            gameServerCheck.StartTask();
        }

        private void OnGameServerCheckCompleted(IAsyncTask task)
        {
            StopGameServerCheck();

            UpdateStatus(ConnectionStatus.GameServer, MaintenanceModeActive);
        }

        private void OnGameServerCheckError(IAsyncTask task)
        {
            StopGameServerCheck();

            // A failed ping only demotes GameServer to Internet; a lower status is kept.
            UpdateStatus((CurrentStatus != ConnectionStatus.GameServer) ? CurrentStatus : ConnectionStatus.Internet, MaintenanceModeActive);
        }

        private void StopGameServerCheck()
        {
            if (gameServerCheck != null)
            {
                gameServerCheck.StopTask();
                gameServerCheck.TaskCompleted -= OnGameServerCheckCompleted;
                gameServerCheck.TaskError -= OnGameServerCheckError;
                gameServerCheck = null;
            }
        }

        private void CheckMaintenance()
        {
            StopAllChecks();

            maintenanceModeCheck = new MaintenanceModeCheck();
            maintenanceModeCheck.TaskCompleted += OnMaintenanceModeCheckCompleted;
            maintenanceModeCheck.TaskError += OnMaintenanceModeCheckError;

            maintenanceModeCheck.StartTask();
        }

        private void OnMaintenanceModeCheckCompleted(IAsyncTask task)
        {
            StopMaintenanceModeCheck();

            // A passing check clears the maintenance flag and lifts the status to at least
            // Internet. A GameServer status stays put, and no ping follows.
            UpdateStatus(CurrentStatus >= ConnectionStatus.Internet ? CurrentStatus : ConnectionStatus.Internet, false);

            if (CurrentStatus < ConnectionStatus.GameServer)
            {
                CheckGameServer();
            }
        }

        private void OnMaintenanceModeCheckError(IAsyncTask task)
        {
            StopMaintenanceModeCheck();

            // Codes come from the check chain: 6 from MaintenanceModeCheck when the file says down
            // or can't be parsed, 8 from HttpFileTask on a timeout. Code 7, any other transport
            // failure, falls to the default branch, which doesn't retry.
            switch (task.AsyncTaskError.ErrorCode)
            {
            case 6: // Maintenance mode check failure -- they didn't pass the checks they're supposed to
                    // to ensure that maintenance mode wasn't active.
                UpdateStatus(CurrentStatus >= ConnectionStatus.Internet ? CurrentStatus : ConnectionStatus.Internet, true);

                // The retry goes through CheckMaintenance, which StopAllChecks cancels. A
                // connection event or another check started meanwhile replaces it.
                DelayedCallController.DelayCall(MAINTENANCE_MODE_RETRY_DELAY_SECONDS, CheckMaintenance, false);

                break;
            case 8: // Failed to reach -- we don't know if we're in maintenance mode or not
                // A timeout means even the status file couldn't be fetched, so the status drops to
                // None.
                UpdateStatus(ConnectionStatus.None, false);

                DelayedCallController.DelayCall(MAINTENANCE_MODE_RETRY_DELAY_SECONDS, CheckMaintenance, false);

                break;
            default:   // Unknown error
                UpdateStatus(CurrentStatus >= ConnectionStatus.Internet ? CurrentStatus : ConnectionStatus.Internet, false);

                break;
            }
        }

        private void StopMaintenanceModeCheck()
        {
            if (maintenanceModeCheck != null)
            {
                maintenanceModeCheck.StopTask();
                maintenanceModeCheck.TaskCompleted -= OnMaintenanceModeCheckCompleted;
                maintenanceModeCheck.TaskError -= OnMaintenanceModeCheckError;
                maintenanceModeCheck = null;
            }
        }

        private void StopAllChecks()
        {
            StopMaintenanceModeCheck();
            StopGameServerCheck();

            DelayedCallController.CancelCall(CheckMaintenance);
        }

        /// <summary>
        /// Example: with status Internet and the flag false, after the first dispatch,
        /// UpdateStatus(Internet, false) raises nothing, while UpdateStatus(Internet, true) raises
        /// the event. The args carry only the status, so listeners read MaintenanceModeActive from
        /// the monitor.
        /// </summary>
        private void UpdateStatus(ConnectionStatus status, bool maintenanceModeActive)
        {
            if (MaintenanceModeActive != maintenanceModeActive ||
                status != CurrentStatus ||
                !dispatchedInitialStatus)
            {
                MaintenanceModeActive = maintenanceModeActive;

                dispatchedInitialStatus = true;

                CurrentStatus = status;

                ConnectionStatusChanged(this, new ConnectionStatusChangedEventArgs(status));
            }
        }
    }
}
