using System;

namespace Core.AsyncTasks
{
	/// <summary>
	/// A unit of work that completes or fails later and says so through its events.
	/// </summary>
	public interface IAsyncTask
	{
		event Action<IAsyncTask> TaskCompleted;

		event Action<IAsyncTask> TaskError;

		/// <summary>
		/// The error, set when the task has failed.
		/// </summary>
		AsyncTaskError AsyncTaskError { get; }

		void StartTask();

		void StopTask();
	}
}
