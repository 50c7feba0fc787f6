using System;

namespace Core.AsyncTasks
{
	/// <summary>
	/// AsyncTaskChain sends a null description with 0 after each reporting subtask finishes, as the
	/// end-of-progress signal.
	/// </summary>
	public class ProgressReportEventArgs : EventArgs
	{
		public ProgressReportEventArgs (string description, float completionAmount)
		{
			Description = description;
			CompletionAmount = completionAmount;
		}

		/// <summary>
		/// Description of current task
		/// </summary>
		public string Description {
			get;
			private set;
		}

		/// <summary>
		/// Amount complete but not yet complete, ie 0.45
		/// </summary>
		public float CompletionAmount {
			get;
			private set;
		}
	}
}
