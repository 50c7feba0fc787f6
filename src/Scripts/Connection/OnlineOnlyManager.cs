/*
 * Keeps the game online-only. At startup, StartupMaintenanceCheckTask holds until the server
 * passes a maintenance check, showing an error and retrying on maintenance or connectivity
 * failures. BeginMonitoringTask then starts persistent monitoring of the connection and of state
 * branching. Both tasks reach the singleton through Instance, so Init must run first, and both
 * skip enforcement when no server URL is set. All errors go through one lazily created error UI,
 * and state errors stop monitoring and offer a game reload.
 */
using gs;
using gs.state;

using Core;
using Core.AsyncTasks;

using Kitty.AsyncTasks;
using Kitty.Analytics;
using Kitty.CustomerCare;
using Kitty.GameStates;
using Kitty.Managers;
using Kitty.State;
using Kitty.UI.Errors;

using UnityEngine;

namespace Kitty.Connection {
  public class OnlineOnlyManager : System.IDisposable {
    public static OnlineOnlyManager Instance { get; private set; }

    /// <summary>
    /// Completes once a maintenance check passes or fails with an unhandled code; error code 6
    /// shows the maintenance error and code 8 the internet error, and both retry after retryDelay.
    /// </summary>
    public class StartupMaintenanceCheckTask : AsyncTask {
      private readonly float retryDelay;
      private MaintenanceModeCheck maintenanceChecker;

      /// <summary>
      /// These record which error this task put up, so retries don't show it again and HideError
      /// only hides what this task showed.
      /// </summary>
      private bool showingMaintenanceError = false;
      private bool showingInternetError = false;

      public StartupMaintenanceCheckTask(float retryDelay = 10f) : base(null) {
        this.retryDelay = retryDelay;
      }

      public override void StartTask() {
        if (string.IsNullOrEmpty(GSInitAsyncTask.ServerURL)) {
          logger.Info("Offline mode is active; no maintenance lockouts will be enforced.");
          Complete();
        } else {
          DoMaintenanceCheck();
        }
      }

      public override void StopTask() {
        if (maintenanceChecker != null) {
          maintenanceChecker.StopTask();
          CleanupMaintenanceChecker();
        } else {
          DelayedCallController.CancelCall(DoMaintenanceCheck);
        }
      }

      private void DoMaintenanceCheck() {
        maintenanceChecker = new MaintenanceModeCheck();
        maintenanceChecker.TaskCompleted += OnMaintenanceCheckComplete;
        maintenanceChecker.TaskError += OnMaintenanceCheckError;
        maintenanceChecker.StartTask();
      }

      private void CleanupMaintenanceChecker() {
        if (maintenanceChecker != null) {
          maintenanceChecker.TaskCompleted -= OnMaintenanceCheckComplete;
          maintenanceChecker.TaskError -= OnMaintenanceCheckError;
          maintenanceChecker = null;
        }
      }

      private void OnMaintenanceCheckComplete(IAsyncTask task) {
        // Cleared first so that a later StopTask finds no checker and only cancels pending calls.
        CleanupMaintenanceChecker();
        HideError();
        Complete();
      }

      private void OnMaintenanceCheckError(IAsyncTask task) {
        CleanupMaintenanceChecker();

        switch (task.AsyncTaskError.ErrorCode) {
          case 6:
            ShowMaintenanceError();
            DelayedCallController.DelayCall(retryDelay, DoMaintenanceCheck);
            break;
          case 8:
            ShowInternetError();
            DelayedCallController.DelayCall(retryDelay, DoMaintenanceCheck);
            break;
          // Any other error ends the check as if it had passed, so startup continues.
          default:
            HideError();
            Complete();
            break;
        }
      }

      private void HideError() {
        if (showingMaintenanceError || showingInternetError) {
          showingInternetError = false;
          showingMaintenanceError = false;
          Instance.HideError();
        }
      }

      private void ShowInternetError() {
        // Switching errors clears the other flag; asking for the error already shown does nothing.
        if (showingInternetError == false) {
          showingMaintenanceError = false;
          showingInternetError = true;
          Instance.ShowInternetError();
        }
      }

      private void ShowMaintenanceError() {
        if (showingMaintenanceError == false) {
          showingInternetError = false;
          showingMaintenanceError = true;
          Instance.ShowMaintenanceError();
        }
      }
    }

    public class BeginMonitoringTask : AsyncTask {
      public BeginMonitoringTask() : base(null) {
      }

      /// <summary>
      /// Completes at once either way, because monitoring keeps running on its own.
      /// </summary>
      public override void StartTask() {
        if (string.IsNullOrEmpty(GSInitAsyncTask.ServerURL)) {
          logger.Info("Offline mode is active; no online-only lockouts will be enforced.");
        } else {
          OnlineOnlyManager.Instance.BeginPersistentMonitoring();
        }

        Complete();
      }
    }

    private const string CONNECTION_FAILURE_GRACE_PERIOD_GLOBAL_KEY = "connection-failure-grace-period";
    /// <summary>
    /// Grace period before a lost connection escalates from the icon to a full error; a globals
    /// value can override it.
    /// </summary>
    private const float CONNECTION_FAILURE_GRACE_PERIOD_DEFAULT = 10.0f;

    // Shared, persistent handlers
    private StateBranchingMonitor stateBranchingMonitor;
    private Transform uiRoot;
    private ConnectionMonitor connMon = new ConnectionMonitor();

    // Opt-off/load dependent monitors
    private ErrorHandlingUI ErrorUI {
      // Created on first use from the "ErrorHandlingUI" asset and parented under uiRoot without
      // changing its local layout, so uiRoot must be set by Init before any error is shown.
      get {
        if (errorUI == null) {
          errorUI = Core.AssetManager.AssetManager.Instance.Instantiate<GameObject>("ErrorHandlingUI").GetComponent<ErrorHandlingUI>();
          errorUI.transform.SetParent(uiRoot, false);
          errorUI.Init();
        }

        return errorUI;
      }
    }

    private ErrorHandlingUI errorUI;

    private static readonly gs.log.Logger logger = LoggerFactory.GetLogger<OnlineOnlyManager>();

    /// <summary>
    /// Throws on a second call; Dispose clears Instance, after which Init can run again.
    /// </summary>
    public static void Init(Transform uiRoot) {
      if (Instance != null) {
        throw new System.InvalidOperationException("OnlineOnlyManager Instance is already initialized");
      }

      Instance = new OnlineOnlyManager();
      Instance.uiRoot = uiRoot;
    }

    public void Dispose() {
      Stop();

      if (errorUI != null) {
        Object.Destroy(errorUI.gameObject);
      }

      // Only clears the singleton if it still points at this manager.
      if (Instance == this) {
        Instance = null;
      }
    }

    /// <summary>
    /// Called on every state error, so later monitor events can't replace the error screen.
    /// </summary>
    private void Stop() {
      DisposeStateBranchingMonitor();
      DisposeConnectionMonitor();
    }

    private void DisposeStateBranchingMonitor() {
      if (stateBranchingMonitor != null) {
        stateBranchingMonitor.ExceptionOccurred -= OnStateBranchingExceptionOccurred;
        stateBranchingMonitor.StateUpdated -= OnStateUpdateOccurred;
        stateBranchingMonitor.FullStateUpdateRequested -= OnFullStateUpdateRequested;
        stateBranchingMonitor.Dispose();
        stateBranchingMonitor = null;
      }
    }

    private void DisposeConnectionMonitor() {
      if (connMon != null) {
        connMon.ConnectionStatusChanged -= OnConnectionStatusChange;
        connMon.Dispose();
      }
    }

    private void OnStateBranchingExceptionOccurred(object sender, System.EventArgs e) {
      HandleStateException(e);
      ShowStateError("error-stateexception-primary");
    }

    /// <summary>
    /// Every state change forwarded by the monitor lands here and is tracked like a branching
    /// error; args that are not StateExceptionArgs are recorded as unknown.
    /// </summary>
    private void OnStateUpdateOccurred(object sender, System.EventArgs e) {
      HandleStateException(e);
      ShowStateError("error-stateupdate-primary");
    }

    private void HandleStateException(System.EventArgs e) {
      StateExceptionArgs args = e as StateExceptionArgs;
      AnalyticsTracking error =
        args == null
        ? new AppErrorTracking("Unknown state branching exception", ErrorCode.StateBranching)
        : new AppErrorTracking($"State Branching Exception {args.ErrorCode}: {args.ErrorMessage}", ErrorCode.StateBranching);

      AnalyticsManager.TrackEvent(error);

      Stop();
    }

    /// <summary>
    /// Tracked under ErrorCode.ServerOOS, then monitoring stops and a reload prompt is shown.
    /// </summary>
    private void OnFullStateUpdateRequested(object sender, System.EventArgs e) {
      AppErrorTracking ait = new AppErrorTracking("The server has requested a full state update.", ErrorCode.ServerOOS);
      AnalyticsManager.TrackEvent(ait);

      Stop();
      ShowStateError("error-server-oos-primary");
    }

    private void BeginPersistentMonitoring() {
      connMon.ConnectionStatusChanged += OnConnectionStatusChange;
      connMon.BeginMonitoring();

      // Uses gs.GS.Api as the client; the monitor detaches from it after its first forwarded
      // event.
      stateBranchingMonitor = new StateBranchingMonitor(gs.GS.Api);
      stateBranchingMonitor.ExceptionOccurred += Instance.OnStateBranchingExceptionOccurred;
      stateBranchingMonitor.StateUpdated += OnStateUpdateOccurred;
      stateBranchingMonitor.FullStateUpdateRequested += OnFullStateUpdateRequested;
    }

    /// <summary>
    /// Large error whose click runs ReloadGame.
    /// </summary>
    private void ShowStateError(string locId) {
      ErrorUI.Reset();
      ErrorUI.Style = ErrorHandlingUI.StyleType.Large;
      ErrorUI.PrimaryText = locId;
      ErrorUI.Clicked += ReloadGame;
      ErrorUI.Show();
    }

    /// <summary>
    /// Symbol-only style, used as soon as the connection drops and throughout the grace period.
    /// </summary>
    private void ShowIconError() {
      ErrorUI.Reset();
      ErrorUI.Style = ErrorHandlingUI.StyleType.Symbol;
      ErrorUI.Show();
    }

    private void ShowInternetError() {
      ErrorUI.Reset();
      ErrorUI.Style = ErrorHandlingUI.StyleType.Small;
      ErrorUI.PrimaryText = "error-no-internet-primary";
      ErrorUI.Show();
    }

    private void ShowFailedToReachServerError(System.Action onClick) {
      ErrorUI.Reset();
      ErrorUI.Style = ErrorHandlingUI.StyleType.Large;
      ErrorUI.PrimaryText = "error-cannot-reach-server";
      ErrorUI.Clicked += onClick;
      ErrorUI.Show();
    }

    /// <summary>
    /// Without a click handler the secondary text is shown instead; every call in this file passes
    /// none.
    /// </summary>
    private void ShowMaintenanceError(System.Action onClick=null) {
      ErrorUI.Reset();
      ErrorUI.Style = ErrorHandlingUI.StyleType.Large;
      ErrorUI.PrimaryText = "error-maintenance-primary";

      if (onClick != null) {
        ErrorUI.Clicked += onClick;
      } else {
        ErrorUI.SecondaryText = "error-maintenance-secondary";
      }

      ErrorUI.Show();
    }

    private void HideError() {
      // Does nothing when the UI was never created, so hiding never instantiates it.
      if (errorUI != null) {
        errorUI.Hide();
      }
    }


    private void OnConnectionStatusChange(object sender, ConnectionMonitor.ConnectionStatusChangedEventArgs e) {
      // Each status change restarts the grace timer, so only the latest drop can escalate.
      DelayedCallController.CancelCall(OnNoConnectionTimeout);

      // Show the notification after a few seconds if we don't get back on
      bool onGameServer = (e.Status == ConnectionStatus.GameServer);
      if (onGameServer) {
        // Back on the game server: show the maintenance error if it is active, otherwise clear any
        // error.
        if (connMon.MaintenanceModeActive) {
          ShowMaintenanceError();
        } else {
          HideError();
        }

        return;
      }

      ShowIconError();
      // Example: with the default 10, a drop shows the icon, and if no status change arrives
      // within that delay, OnNoConnectionTimeout picks the full error to show.
      DelayedCallController.DelayCall(Managers.GlobalsManager.Opt<float>(CONNECTION_FAILURE_GRACE_PERIOD_GLOBAL_KEY, CONNECTION_FAILURE_GRACE_PERIOD_DEFAULT), OnNoConnectionTimeout);
    }

    private void OnNoConnectionTimeout() {
      // No connection at all gives the internet error. Any other status means the game server is
      // unreachable; that is tracked and shown either as maintenance or as a reload prompt.
      if (connMon.CurrentStatus == ConnectionStatus.None) {
        ShowInternetError();
      } else {
        ErrorCodeUtil.TrackAppError(ErrorCode.NoGameServerConnection);
        if (connMon.MaintenanceModeActive) {
          ShowMaintenanceError();
        } else {
          ShowFailedToReachServerError(ReloadGame);
        }
      }
    }

    private void ReloadGame() {
      // Commits local data to disk before the game state controller resets.
      KittyDataManager.ForceDiskCommit();
      KittyGameStateController.Instance.Reset();
    }
  }

  /// <summary>
  /// Waits until a task of type T succeeds. It creates a fresh T for each attempt and retries after
  /// retryDelay on failure until stopped.
  /// </summary>
  public class WaitForTask<T> : AsyncTask where T : IAsyncTask {
    private IAsyncTask task;
    private float retryDelay;

    public WaitForTask(float retryDelay = 10f) : base(null) {
      this.retryDelay = retryDelay;
    }

    public override void StartTask() {
      StartCheck();
    }

    public override void StopTask() {
      StopCheck();
    }

    private void StartCheck() {
      // Detaches any earlier attempt and cancels a scheduled retry, so only one attempt is live.
      StopCheck();

      // Activator needs a public parameterless constructor on T and throws without one.
      task = (IAsyncTask)System.Activator.CreateInstance(typeof(T));
      task.TaskCompleted += OnSuccess;
      task.TaskError += OnFailure;
      task.StartTask();
    }

    private void StopCheck() {
      if (task != null) {
        task.TaskCompleted -= OnSuccess;
        task.TaskError -= OnFailure;
        task.StopTask();
        task = null;
      }

      DelayedCallController.CancelCall(StartCheck);
    }

    private void OnSuccess(IAsyncTask task) {
      Complete();
    }

    private void OnFailure(IAsyncTask task) {
      // The failed task stays attached until the next StartCheck detaches and stops it.
      DelayedCallController.DelayCall(retryDelay, StartCheck);
    }
  }
}
