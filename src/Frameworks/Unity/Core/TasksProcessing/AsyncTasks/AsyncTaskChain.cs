using System;
using System.Collections.Generic;
using System.Linq;

using gs;
using gs.log;

namespace Core.AsyncTasks
{
	/// <summary>
	/// Provides for sequenced execution of <see cref="IAsyncTask"/>s. Chains may be started and sub tasks may be added
	/// although sub tasks should not be added directly once started.
	/// </summary>
	public class AsyncTaskChain : IAsyncTask, IProgressReportable
	{
		/// <summary>
		/// Note: This should always use the latest and most correct logger so that any log output is contained within that logger
		/// </summary>
		private static Logger logger = LoggerFactory.GetLogger<AsyncTaskChain>();

		/// <summary>
		/// The head of the queue is the subtask currently running; it is dequeued only on success.
		/// Null after StopTask.
		/// </summary>
		protected Queue<IAsyncTask> remainingTasks;

		/// <summary>
		/// Event that is broadcast when the chain is complete.
		/// </summary>
		public event Action<IAsyncTask> TaskCompleted = delegate { };

		/// <summary>
		/// Event that is broadcast when the chain errors out.
		/// </summary>
		public event Action<IAsyncTask> TaskError = delegate { };

		/// <summary>
		/// Broadcast when any subtask has progress to report.
		/// </summary>
		public event EventHandler<ProgressReportEventArgs> ProgressReport = delegate { };

		/// <summary>
		/// Creates an empty chain. Tasks can be added via AddTask.
		/// </summary>
		public AsyncTaskChain ()
		{
			Tasks = new List<IAsyncTask>();
		}

		/// <summary>
		/// Initializes chain with the specified tasks.
		/// </summary>
		public AsyncTaskChain (IEnumerable<IAsyncTask> tasks)
		{
			// Unlike AddTask, this does not check for null or duplicate tasks.
			Tasks = new List<IAsyncTask>(tasks);
		}

		/// <summary>
		/// Initializes with specified sequence of tasks.
		/// </summary>
		public AsyncTaskChain (params IAsyncTask[] tasks)
		{
			Tasks = new List<IAsyncTask> (tasks);
		}

		/// <summary>
		/// The sequence of tasks that make up this chain.
		/// </summary>
		public List<IAsyncTask> Tasks {
			get;
			private set;
		}

		/// <summary>
		/// The first failed subtask. The failure may be due to Error or an exception.
		/// Will be null if no tasks have failed yet.
		/// </summary>
		public IAsyncTask FirstFailedTask {
			get;
			protected set;
		}

		/// <summary>
		/// Returns whether the chain is running or not.
		/// </summary>
		public bool IsRunning {
			get;
			private set;
		}

		/// <summary>
		/// Adds a subtask to the chain.
		/// This method is to be used only before the chain has been started.
		/// Attempting to add tasks after the chain has been started will throw an exception.
		/// </summary>
		public void AddTask (IAsyncTask task)
		{
			if (task == null) {
				throw new ArgumentNullException("task");
			}
			if (IsRunning) {
				throw new InvalidOperationException ("Cannot add a task to a started AsyncTaskChain");
			}
			// Contains uses the task's Equals.
			if (Tasks.Contains(task)) {
				throw new ArgumentException ("Cannot add a task to an AsyncTaskChain more than once", "task");
			}
			Tasks.Add (task);
		}

		/// <summary>
		/// Adds a sequence of subtasks to the chain.
		/// This method is to be used only before the chain has been started.
		/// Attempting to add tasks after the chain has been started will throw an exception.
		/// The tasks are added in the order in which they are enumerated.
		/// </summary>
		public void AddTasks (IEnumerable<IAsyncTask> tasks)
		{
			if (tasks == null) {
				throw new ArgumentNullException ("tasks");
			}
			foreach (var task in tasks)
			{
				this.AddTask (task);
			}
		}

		/// <summary>
		/// Adds a sequence of subtasks to the chain.
		/// This method is to be used only before the chain has been started.
		/// Attempting to add tasks after the chain has been started will throw an exception.
		/// The tasks are added in the order in which they are specified.
		/// </summary>
		public void AddTasks (params IAsyncTask[] tasks)
		{
			this.AddTasks (tasks as IEnumerable<IAsyncTask>);
		}


		/// <summary>
		/// Starts the async task chain by iterating through each task sequentially and
		/// dispatching when all tasks are complete or an error was encountered.
		/// Attempting to call StartTask on an already running chain will do nothing.
		/// </summary>
		public virtual void StartTask ()
		{
			if (IsRunning) {
				logger.Warn("StartTask called on a started AsyncTaskChain");
				return;
			}

			IsRunning = true;
			// Snapshots Tasks, so later changes to the public list do not affect this run. A
			// restart begins again from the first task.
			remainingTasks = new Queue<IAsyncTask> (Tasks);
			// An empty chain completes synchronously, inside StartTask.
			StartNext ();
		}

		/// <summary>
		/// Stops the async task chain and any remaining subtasks so that they will not dispatch further events.
		/// </summary>
		public virtual void StopTask ()
		{
			if (IsRunning) {
				if (remainingTasks != null && remainingTasks.Count > 0) {
					// stop current subtask and remove its listeners
					var currentSubTask = remainingTasks.Peek ();
					currentSubTask.TaskCompleted -= OnSubtaskSuccess;
					currentSubTask.TaskError -= OnSubtaskFailure;
					var currentSubTaskProg = currentSubTask as IProgressReportable;
					if (currentSubTaskProg != null) {
						currentSubTaskProg.ProgressReport -= OnSubtaskProgressReported;
					}
					currentSubTask.StopTask ();
					remainingTasks = null;
				}
				IsRunning = false;
				return;
			}
			logger.Warn("StopTask called on a stopped AsyncTaskChain");
		}

		/// <summary>
		/// Dispatches the TaskCompleted event.
		/// </summary>
		protected void DispatchComplete ()
		{
			// No null check is needed because the event is initialised with an empty delegate.
			this.TaskCompleted (this);
		}
	
		/// <summary>
		/// Dispatches the TaskError event.
		/// </summary>
		protected void DispatchError ()
		{
			this.TaskError (this);
		}

		/// <summary>
		/// Starts the next subtask. If there are no more subtasks, the chain is considered complete.
		/// </summary>
		protected virtual void StartNext ()
		{
			// A subtask that completes inside its own StartTask re-enters StartNext through
			// OnSubtaskSuccess, so each synchronous task adds stack depth.
			if (remainingTasks.Any ()) {
				var task = remainingTasks.Peek ();
				AddTaskEventListeners (task);
				task.StartTask ();
			} else {
				// Cleared before dispatching so completion handlers may start the chain again.
				IsRunning = false;
				DispatchComplete ();
			}
		}

		/// <summary>
		/// Adds event listeners for this chain.
		/// </summary>
		/// <param name="task">Task.</param>
		protected virtual void AddTaskEventListeners (IAsyncTask task)
		{
			task.TaskCompleted += OnSubtaskSuccess;
			task.TaskError += OnSubtaskFailure;
			var progTask = task as IProgressReportable;
			if (progTask != null) {
				progTask.ProgressReport += OnSubtaskProgressReported;
			}
		}

		/// <summary>
		/// Removes event listeners for this chain.
		/// </summary>
		/// <param name="task">Task.</param>
		protected virtual void RemoveTaskEventListeners (IAsyncTask task)
		{
			task.TaskCompleted -= OnSubtaskSuccess;
			task.TaskError -= OnSubtaskFailure;
			var progTask = task as IProgressReportable;
			if (progTask != null) {
				progTask.ProgressReport -= OnSubtaskProgressReported;

				// send one last progress event of null, so we don't forget to remove the loading bar
				ProgressReport(this, new ProgressReportEventArgs(null, 0f));
			}
		}

		/// <summary>
		/// Called when any subtask succeeds.
		/// </summary>
		/// <param name="task">Task.</param>
		protected virtual void OnSubtaskSuccess (IAsyncTask task)
		{			
			logger.Info("Chained task {0} succeeded", task);
			// Listeners are detached before the dequeue so the finished task's later events are
			// not routed to the chain, and the new head gets its own listeners in StartNext.
			RemoveTaskEventListeners(task);
			remainingTasks.Dequeue ();
			StartNext ();
		}

		/// <summary>
		/// Called when any subtask fails.
		/// </summary>
		/// <param name="task">Task.</param>
		protected virtual void OnSubtaskFailure (IAsyncTask task)
		{
			logger.Error("IAsyncTask {0} errored out. Cancelling remaining tasks in chain.", task);
			RemoveTaskEventListeners(task);
			// Set before DispatchError so handlers reading AsyncTaskError see the failure. The
			// failed task stays at the head of the queue.
			FirstFailedTask = task;
			IsRunning = false;
			DispatchError ();
		}

		/// <summary>
		/// Called when any subtask reports progress.
		/// </summary>
		protected virtual void OnSubtaskProgressReported(object sender, ProgressReportEventArgs e)
		{
			this.ProgressReport(this, e);
		}

		/// <summary>
		/// Gets or sets the async task error. If the <see cref="FirstFailedTask"/> is a type of <see cref="AsyncTaskChain"/>,
		/// then the async task error will be circularly referenced.
		/// </summary>
		/// <value>The async task error.</value>
		public AsyncTaskError AsyncTaskError{
			get{
				// When the failed subtask is itself a chain, this recurses down to the innermost
				// failure.
				if (FirstFailedTask != null)
					return FirstFailedTask.AsyncTaskError;
				
				return null;
			}
			// Assignments are ignored; the value always comes from FirstFailedTask.
			set{}
		}
	}
}
