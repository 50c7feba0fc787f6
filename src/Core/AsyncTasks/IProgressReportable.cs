using System;

namespace Core.AsyncTasks
{
	/// <summary>
	/// A task that reports how far it has come.
	/// </summary>
	public interface IProgressReportable
	{
		event EventHandler<ProgressReportEventArgs> ProgressReport;
	}
}
