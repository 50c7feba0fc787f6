using System;

using Core.Profiling;
using gs;
using gs.log;

namespace Core.AsyncTasks
{
	/// <summary>
	/// Base functionality for all tasks that do work asynchronously.
	/// </summary>
	public abstract class AsyncTask : IAsyncTask
	{
		/// <summary>
		/// Note: This should always use the latest and most correct logger so that any log output is contained within that logger
		/// </summary>
		private static Logger logger = LoggerFactory.GetLogger<AsyncTask>();

		/// <summary>
		/// Optional container for storing data during the task, or cleaning up after the task finishes
		/// </summary>
		protected PropertyContainer data;

		/// <summary>
		/// Event that is broadcast once a task is complete.
		/// </summary>
		public event Action<IAsyncTask> TaskCompleted;

		/// <summary>
		/// Event that is broadcast once a task has failed.
		/// </summary>
		public event Action<IAsyncTask> TaskError;

		/// <summary>
		/// Records the creation of the task and stores the optional data container.
		/// </summary>
		/// <param name="data">Optional data container.</param>
		protected AsyncTask(PropertyContainer data = null)
		{
			// GetType() records the concrete derived type's name, not AsyncTask.
			SessionProfiler.RecordSample(string.Format("Created async task {0}", GetType().Name));
			this.data = data;
		}

		/// <summary>
		/// The <see cref="AsyncTaskError"/> that is populated if the task failed.
		/// NOTE: This will be null until the task completes, and failures must be dispatched as error events.
		/// </summary>
		/// <value>The async task error.</value>
		public virtual AsyncTaskError AsyncTaskError
		{
			get;
			protected set;
		}

		public abstract void StartTask();

		protected static Logger Logger
		{
			get
			{
				return logger;
			}
		}

		/// <summary>
		/// Stops the async task.  Will prevent event callbacks from being dispatched, but will not prevent
		/// asynchronous operations that were already in flight.
		/// </summary>
		public virtual void StopTask()
		{
			logger.Info("Stopping AsyncTask {0}", this.ToString());
		}

		/// <summary>
		/// Called by derived types to indicate completion and broadcast <see cref="TaskCompleted"/> event.
		/// </summary>
		protected virtual void Complete()
		{
			SessionProfiler.RecordSample(string.Format("Async task {0} completed", GetType().Name));
			// Events start with no subscribers and are nulled by ClearCallbacks, so the check is
			// needed.
			if (TaskCompleted != null)
			{
				TaskCompleted(this);
			}
		}


		/// <summary>
		/// Called by derived types to indicate failure and broadcast <see cref="TaskError"/> event.
		/// </summary>
		protected virtual void Error()
		{
			// Derived types set AsyncTaskError before calling this, so handlers (including
			// AsyncTaskChain.AsyncTaskError) can read it.
			if (TaskError != null)
			{
				TaskError(this);
			}
		}

		/// <summary>
		/// Removes all callbacks
		/// </summary>
		public void ClearCallbacks(){
			// This also removes any chain's listeners, so a chain holding this task will not
			// advance.
			TaskCompleted = null;
			TaskError = null;
		}
	}
}
