namespace Core.AsyncTasks
{
	/// <summary>
	/// Error codes of the task framework itself.
	/// </summary>
	public static class eAsyncTaskErrorType
	{
		public const int ASYNC_TASK_ERROR_UNKNOWN = -1;
	}
}
