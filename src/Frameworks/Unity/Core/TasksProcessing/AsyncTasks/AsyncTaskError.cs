using System;

namespace Core.AsyncTasks
{
	/// <summary>
	/// Describes an error for an async task.
	/// </summary>
	public class AsyncTaskError : Exception
	{
		/// <summary>
		/// The message becomes Exception.Message. A null userFacingMessageLocId means no
		/// user-facing text is provided.
		/// </summary>
		public AsyncTaskError(string message, int errorCode = eAsyncTaskErrorType.ASYNC_TASK_ERROR_UNKNOWN, string userFacingMessageLocId = null) : base(message)
		{
			ErrorCode = errorCode;
			UserFacingErrorMessageId = userFacingMessageLocId;
		}

		/// <summary>
		/// A localization key that is the text of an error that would be helpful to show to the user instead of the technical message.
		/// </summary>
		/// <value>The user facing error message identifier.</value>
		public string UserFacingErrorMessageId {get; private set;}

		/// <summary>
		/// A numeric error code that can be matched on and shown in an error dialog.
		/// </summary>
		/// <value>The error code.</value>
		public int ErrorCode {get; private set;}
	}
}
