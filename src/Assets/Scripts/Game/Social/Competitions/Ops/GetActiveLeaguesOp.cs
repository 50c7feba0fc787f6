/*
 * Fetches the list of active league ids. The string list under activeLeagues is stored in Result,
 * and any parse failure becomes an APIError failure.
 */
using System;
using System.Collections.Generic;
using Core;
using gs;
using Kitty.AsyncTasks;

namespace Kitty.Social.Competitions.Ops
{
	public class GetActiveLeaguesOp : NamedAsyncOpTask
	{
		private const string RESPONSE_ACTIVE_LEAGUES = "activeLeagues";
		
		public GetActiveLeaguesOp() : base("competitions.GetActiveLeaguesOp", null)
		{ }

		public List<string> Result { get; private set; }

		protected override void OnSuccessfulResponse(IDictionary<string, object> response)
		{
			// Unlike the CompetitionOp-based ops, the base success call is inside the try. An
			// exception thrown by success handling is therefore also turned into a failure.
			try
			{
				Result = GSUtils.GetTypedList<string>(response, RESPONSE_ACTIVE_LEAGUES);
				base.OnSuccessfulResponse(response);
			}
			catch (Exception exception)
			{
				OnFailedResponse(new APIError(exception.Message));
			}
		}
	}
}
