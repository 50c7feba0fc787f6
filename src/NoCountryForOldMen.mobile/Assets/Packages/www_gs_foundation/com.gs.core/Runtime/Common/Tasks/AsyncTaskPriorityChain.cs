/*
 * Tries its tasks one after another and finishes on the first success, failing only when every
 * task has failed. A failed task is dequeued and recorded before the next one is started; a
 * success records CompletedTask and drops the untried tasks.
 */
using System.Collections.Generic;
using System.Linq;
using gs;
using gs.log;

namespace Core.AsyncTasks
{
  /// <summary>
  /// Tracks a chain of async tasks and passed only the first success to the parent.
  /// If all tasks fail, the chain fails.
  /// </summary>
  public class AsyncTaskPriorityChain
    : AsyncTaskChain
  {

    #region Static

    private static Logger logger = LoggerFactory.GetLogger<AsyncTaskPriorityChain>();

    #endregion

    #region Properties

    public IAsyncTask CompletedTask { get; private set; }
    public IList<IAsyncTask> FailedTasks { get; private set; }

    #endregion

    #region Constructors

    public AsyncTaskPriorityChain() : base() { }
    public AsyncTaskPriorityChain(IEnumerable<IAsyncTask> tasks) : base(tasks) { }
    public AsyncTaskPriorityChain(params IAsyncTask[] tasks) : base(tasks) { }

    #endregion

    #region Overrides

    protected override void StartNext()
    {
      if (this.FailedTasks == null)
      {
        this.FailedTasks = new List<IAsyncTask>();
      }

      // An empty queue here means every task has failed, so the chain stops and dispatches an
      // error.
      if (!this.remainingTasks.Any())
      {
        string error = "All tasks failed in priority chain";
        logger.Error(error);
        this.AsyncTaskError = new AsyncTaskError(error, eAsyncTaskErrorType.ASYNC_TASK_ERROR_UNKNOWN);
        this.StopTask();
        this.DispatchError();
      }
      else
      {
        base.StartNext();
      }

    }

    protected override void OnSubtaskSuccess(IAsyncTask task)
    {
      logger.Info("Priority chain task {0} succeeded", task);
      this.CompletedTask = task;
      // Clearing the queue first drops the untried tasks, so nothing after the winner starts.
      this.remainingTasks = null;
      this.StopTask();
      this.DispatchComplete();
    }

    protected override void OnSubtaskFailure(IAsyncTask task)
    {
      logger.Info("Priority chain task {0} failed", task);

      // the below are primarily to ease debugging
      if (this.FirstFailedTask == null)
      {
        this.FirstFailedTask = task;
      }
      this.FailedTasks.Add(task);

      // For tasks A, B and C: if A fails and B succeeds, FailedTasks holds A, CompletedTask is B,
      // and C is never started.
      this.remainingTasks.Dequeue();
      this.StartNext();
    }

    #endregion
  }
}
