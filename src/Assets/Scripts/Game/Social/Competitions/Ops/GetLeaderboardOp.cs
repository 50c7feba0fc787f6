/*
 * Fetches a competition leaderboard by id and parses the response's leaderboard entry into a
 * Leaderboard. Parse errors become an APIError failure.
 */
using System;
using System.Collections.Generic;
using gs;
using gs.data;

namespace Kitty.Social.Competitions.Ops
{
	public class GetLeaderboardOp : CompetitionOp
	{
		private const string RESPONSE_LEADERBOARD_PATH = "leaderboard";

		public GetLeaderboardOp(string id) : base("competitions.GetLeaderboard",
			Data.Obj("id", id))
		{ }
		
		public Leaderboard Result { get; private set; }

		protected override void OnSuccessfulResponse(IDictionary<string, object> response)
		{
			try
			{
				// When parsing throws, Result keeps its previous value and success handling is
				// skipped because of the return below.
				Result = new Leaderboard(Data.Get<object>(response, RESPONSE_LEADERBOARD_PATH));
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
