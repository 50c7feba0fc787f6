/*
 * Runs a set of async tasks at once and reports a single completion or error after every one of
 * them has finished. StartTask copies Tasks into a remaining list, hooks each subtask's
 * completion, error and progress events, and starts them all; each subtask outcome moves it from
 * the remaining list into CompletedTasks or FailedTasks. When the remaining list empties, the
 * group stops itself and SubtaskFailureBehavior picks which event fires. Tasks can be added only
 * while the group is not running.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using gs;
using gs.log;

namespace Core.AsyncTasks
{
  /// <summary>
  /// Tracks a set of async tasks, and requires them to all succeed or fail to
  /// pass them on to the parent.
  /// </summary>
  public class AsyncTaskGroup
    : IAsyncTask
    , IProgressReportable
  {

    #region Constants

    /// <summary>
    /// OnAny fails the group if any subtask failed, OnAll only if none completed, and Never always
    /// reports completion.
    /// </summary>
    public enum FailureBehavior
    {
      OnAny,
      OnAll,
      Never
    }

    #endregion

    #region Static

    private static Logger logger = LoggerFactory.GetLogger<AsyncTaskGroup>();

    #endregion

    #region Properties

    /// <summary>
    /// Events start with empty delegates so they can be raised without null checks.
    /// </summary>
    public event Action<IAsyncTask> TaskCompleted = delegate { };
    public event Action<IAsyncTask> TaskError = delegate { };
    public event EventHandler<ProgressReportEventArgs> ProgressReport = delegate { };

    public FailureBehavior SubtaskFailureBehavior { get; set; }

    public List<IAsyncTask> Tasks { get; private set; }
    public List<IAsyncTask> FailedTasks { get; private set; }
    public List<IAsyncTask> CompletedTasks { get; private set; }

    public bool IsRunning { get; private set; }
    /// <summary>
    /// Error of the first subtask to fail; later failures don't replace it.
    /// </summary>
    public AsyncTaskError AsyncTaskError { get; private set; }

    #endregion

    #region Members

    /// <summary>
    /// Subtasks not yet finished; null before the first start and after a stop, which failure
    /// handling checks for.
    /// </summary>
    private List<IAsyncTask> remainingTasks;

    #endregion

    #region Contructors

    public AsyncTaskGroup()
    {
      this.Tasks = new List<IAsyncTask>();
    }

    public AsyncTaskGroup(IEnumerable<IAsyncTask> tasks)
    {
      this.Tasks = tasks.ToList();
    }

    public AsyncTaskGroup(params IAsyncTask[] tasks)
    {
      this.Tasks = tasks.ToList();
    }

    #endregion

    #region Public

    public void AddTask(IAsyncTask task)
    {
      if (task == null) { throw new ArgumentNullException("task"); }

      if (this.IsRunning) { throw new System.InvalidOperationException("Cannot add a task to a started AsyncTaskGroup"); }

      // Duplicates are refused because each subtask is tracked by reference in the remaining,
      // completed and failed lists.
      if (this.Tasks.Contains(task)) { throw new System.ArgumentException("Cannot add a task to an AsyncTaskGroup more than once", "task"); }

      this.Tasks.Add(task);
    }

    public void AddTasks(IEnumerable<IAsyncTask> tasks)
    {
      if (tasks == null) { throw new ArgumentNullException("tasks"); }

      foreach (IAsyncTask task in tasks)
      {
        this.AddTask(task);
      }
    }

    public void AddTasks(params IAsyncTask[] tasks)
    {
      this.AddTasks((IEnumerable<IAsyncTask>)tasks);
    }

    public virtual void StartTask()
    {
      if (!this.IsRunning)
      {
        if (this.Tasks.Any())
        {
          this.IsRunning = true;
          this.CompletedTasks = new List<IAsyncTask>();
          this.FailedTasks = new List<IAsyncTask>();
          // A copy, so finished tasks can be removed without changing Tasks.
          this.remainingTasks = new List<IAsyncTask>(this.Tasks);
          foreach (IAsyncTask task in this.Tasks)
          {
            // Listeners go on before starting so a task that finishes inside its own StartTask is
            // still seen.
            this.AddTaskEventListeners(task);
            task.StartTask();
          }
        }
        else
        {
          // if there are no tasks to run, report success
          // without marking as running
          this.TaskCompleted(this);
        }
      }
      else
      {
        logger.Warn("StartTask called on a started AsyncTaskChain");
      }
    }

    public virtual void StopTask()
    {
      if (this.IsRunning)
      {
        // stop any unfinished tasks
        foreach (IAsyncTask task in this.remainingTasks)
        {
          this.RemoveTaskEventListeners(task);
          task.StopTask();
        }
        this.remainingTasks = null;
        this.IsRunning = false;
      }
      else
      {
        logger.Warn("StopTask called on a stopped AsyncTaskChain");
      }
    }

    #endregion

    #region Private

    private void AddTaskEventListeners(IAsyncTask task)
    {
      task.TaskCompleted += OnSubtaskSuccess;
      task.TaskError += OnSubtaskFailure;
      if (task as IProgressReportable != null)
      { ((IProgressReportable)task).ProgressReport += OnSubtaskProgressReported; }
    }

    private void RemoveTaskEventListeners(IAsyncTask task)
    {
      task.TaskCompleted -= OnSubtaskSuccess;
      task.TaskError -= OnSubtaskFailure;
      if (task as IProgressReportable != null)
      {
        ((IProgressReportable)task).ProgressReport -= OnSubtaskProgressReported;
        // Raises a zero progress report on the group each time a progress-reporting subtask is
        // detached.
        this.ProgressReport(this, new ProgressReportEventArgs(null, 0f));
      }
    }

    private void OnSubtaskSuccess(IAsyncTask task)
    {
      logger.Info("Grouped task {0} succeeded", task);
      this.RemoveTaskEventListeners(task);
      this.CompletedTasks.Add(task);
      this.remainingTasks.Remove(task);
      if (!this.remainingTasks.Any())
      {
        this.OnAllSubtasksComplete();
      }
    }

    private void OnSubtaskFailure(IAsyncTask task)
    {
      logger.Error("IAsyncTask {0} failed", task);
      this.RemoveTaskEventListeners(task);
      if (this.AsyncTaskError == null) { this.AsyncTaskError = task.AsyncTaskError; }
      // Ignores failures reported after the group stopped or from a task already counted.
      if (this.remainingTasks != null && this.remainingTasks.Contains(task))
      {
        // might still succeed, but need to hold off until all tasks finish.
        this.remainingTasks.Remove(task);
        this.FailedTasks.Add(task);
        if (!this.remainingTasks.Any())
        {
          this.OnAllSubtasksComplete();
        }
      }
    }

    protected virtual void OnSubtaskProgressReported(object sender, ProgressReportEventArgs e)
    {
      this.ProgressReport(this, e);
    }

    private void OnAllSubtasksComplete()
    {
      // Stopping first clears IsRunning, so handlers of the final event can start the group again.
      this.StopTask();

      // With three subtasks, two completed and one failed: OnAny raises TaskError, while OnAll and
      // Never raise TaskCompleted; with all three failed, OnAll raises TaskError too.
      if ((this.SubtaskFailureBehavior == FailureBehavior.OnAny && this.FailedTasks.Any()) ||
          (this.SubtaskFailureBehavior == FailureBehavior.OnAll && !this.CompletedTasks.Any()))
      {
        logger.Error("Group failure behavior {0} triggered", this.SubtaskFailureBehavior);
        this.TaskError(this);
      }
      else
      {
        this.TaskCompleted(this);
      }
    }

    #endregion
  }
}
