/*
 * Base for asynchronous operations that end either in a response dictionary or in an APIError.
 * Subclasses report through Succeed or Fail, which store the outcome, raise the matching event and
 * then complete or error the task. Succeeded only means that no error is stored, so it is also
 * true before the task ends.
 */
using Core.AsyncTasks;
using System;
using gs;
using System.Collections.Generic;

namespace Kitty
{
	namespace AsyncTasks
	{
		public abstract class AsyncOpTask : AsyncTask
		{
			public new event Action<IDictionary<string,object>> OperationSucceeded = delegate {};
			public new event Action<APIError> OperationFailed = delegate {};
			
			public int RetryCount {
				get;
				set;
			}
			
			public bool Succeeded {
				get { return ErrorResponse == null; }
			}
			
			public IDictionary<string, object> SuccessResponse {
				get;
				private set;
			}

			public APIError ErrorResponse {
				get;
				private set;
			}

			protected AsyncOpTask() 
				: base(null)
			{
			}

			public override void StopTask()
			{
				throw new InvalidOperationException("Cannot stop an async operation");
			}
			
			protected virtual void Succeed(IDictionary<string, object> successData)
			{
				SuccessResponse = successData;
				OperationSucceeded(successData);
				Complete();
			}
			
			protected void Fail(APIError error)
			{
				// The count is checked and then decremented: with RetryCount 2, the first two
				// failures restart the task and the third reports the error, leaving the count at
				// -1.
				if( RetryCount-- > 0 )
				{
					StartTask();
				}
				else
				{
					ErrorResponse = error;
					OperationFailed(error);
					Error();
				}
			}
		}
	}
}
