/*
 * Starts a competition task on the server. It sends the task as a map and keeps the server's
 * returned task as Result.
 */
using System;
using System.Collections.Generic;
using gs;
using gs.data;

namespace Kitty.Social.Competitions.Ops
{
	public class StartTaskOp : CompetitionOp
	{
		private const string RESPONSE_TASK_PATH = "task";
		
		/// <summary>
		/// The given task is only serialized with ToMap. Result is a new Task built from the
		/// response, not the object that was passed in.
		/// </summary>
		public StartTaskOp(Task task) : base("competitions.StartTask",
			Data.Obj("task", task.ToMap())) { }
		
		public Task Result { get; private set; }

		protected override void OnSuccessfulResponse(IDictionary<string, object> response)
		{
			try
			{
				Result = new Task(Data.Get<object>(response, RESPONSE_TASK_PATH));
			}
			catch (Exception exception)
			{
				OnFailedResponse(new APIError(exception.Message));
				return;
			}
			
			base.OnSuccessfulResponse(response);
		}
	}
}
