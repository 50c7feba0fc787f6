/*
 * Lets a caller start a task with its own success and error callbacks: a throwaway wrapper
 * subscribes to the task's events, starts it, and detaches on the first outcome.
 */
using System;

namespace Core.AsyncTasks
{
  public static class IAsyncTaskExtensions
  {
    public static void StartTask(this IAsyncTask task, Action<IAsyncTask> onComplete, Action<IAsyncTask> onError = null)
    {
      new InlineWrapper(task, onComplete, onError).Start();
    }

    #region Wrapper

    /// <summary>
    /// To generate an "on success" and "on error callback for
    /// one single task. Handy for "calling back" on specific sub tasks
    /// in a sub group
    /// </summary>
    private class InlineWrapper
    {
      private readonly IAsyncTask task;
      private readonly Action<IAsyncTask> onComplete;
      private readonly Action<IAsyncTask> onError;

      public InlineWrapper(IAsyncTask task, Action<IAsyncTask> onComplete, Action<IAsyncTask> onError = null)
      {
        this.task = task;
        this.onComplete = onComplete;
        this.onError = onError;
      }

      public void Start()
      {
        // Subscribing before StartTask catches tasks that finish synchronously; the task's event
        // subscriptions keep the wrapper alive.
        this.task.TaskCompleted += this.OnComplete;
        this.task.TaskError += this.OnError;
        this.task.StartTask();
      }

      private void OnComplete(IAsyncTask t)
      {
        // Both handlers detach on either outcome, so at most one callback runs, and only once; the
        // callback receives the wrapped task itself.
        this.task.TaskCompleted -= this.OnComplete;
        this.task.TaskError -= this.OnError;
        if (onComplete != null) { this.onComplete(this.task); }
      }

      private void OnError(IAsyncTask t)
      {
        this.task.TaskCompleted -= this.OnComplete;
        this.task.TaskError -= this.OnError;
        if (onError != null) { this.onError(this.task); }
      }
    }
    #endregion
  }
}
