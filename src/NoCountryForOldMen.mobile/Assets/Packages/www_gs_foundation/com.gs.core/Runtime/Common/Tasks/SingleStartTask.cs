/*
 * Wraps another task so that task is started at most once, and mirrors its result as this task's
 * own. Listeners are attached in the constructor and removed on the first result or on StopTask;
 * later StartTask calls replay the stored result when redispatchResult is set.
 */
using System;
using Core.AsyncTasks;

namespace Core.AsyncTasks
{
  /// <summary>
  /// Wrap another task, and restrict to only one start.
  /// </summary>
  public class SingleStartTask : AsyncTask
  {
    #region State

    private enum State { Init, Started, Completed, Errored }

    #endregion

    #region Properties

    private IAsyncTask wrapped;
    private bool redispatchResult;

    private State state = State.Init;

    private AsyncTaskError overrideError;

    public override AsyncTaskError AsyncTaskError
    {
      get
      {
        // An error set on this task wins; otherwise the wrapped task's error is reported.
        return overrideError ?? wrapped.AsyncTaskError;
      }

      protected set
      {
        this.overrideError = value;
      }
    }

    #endregion

    #region Contructors

    public SingleStartTask(IAsyncTask wrapped, bool redispatchResult = true)
      : base()
    {
      if (wrapped == null) { throw new ArgumentNullException("wrapped"); }

      this.wrapped = wrapped;
      this.redispatchResult = redispatchResult;
      // Attached here, so a result from the wrapped task counts even if it was started elsewhere
      // first.
      this.RegisterListeners();
    }

    #endregion

    #region AsyncTask

    public override void StartTask()
    {
      if (this.state == State.Init)
      {
        this.state = State.Started;
        this.wrapped.StartTask();
      }
      else if (this.redispatchResult)
      {
        if (this.state == State.Completed)
        {
          this.Complete();
        }
        else if (this.state == State.Errored)
        {
          this.Error();
        }
      }
    }

    /// <summary>
    /// StopTask leaves the state unchanged, so a stopped task that was Started ignores later
    /// starts.
    /// </summary>
    public override void StopTask()
    {
      this.wrapped.StopTask();
      this.UnregisterListeners();
    }

    #endregion

    #region Internal

    private void RegisterListeners()
    {
      this.wrapped.TaskCompleted += this.OnWrappedCompleted;
      this.wrapped.TaskError += this.OnWrappedError;
    }

    private void UnregisterListeners()
    {
      this.wrapped.TaskCompleted -= this.OnWrappedCompleted;
      this.wrapped.TaskError -= this.OnWrappedError;
    }

    private void OnWrappedCompleted(IAsyncTask task)
    {
      this.UnregisterListeners();
      this.state = State.Completed;
      this.Complete();
    }

    private void OnWrappedError(IAsyncTask task)
    {
      this.UnregisterListeners();
      this.state = State.Errored;
      this.Error();
    }

    #endregion
  }
}
