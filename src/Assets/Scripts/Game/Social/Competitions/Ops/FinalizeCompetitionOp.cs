/*
 * Asks the server to finalize a competition by id with a minimum point threshold. It then parses
 * the response's result entry into a FinalizationResult.
 */
using System;
using System.Collections.Generic;
using gs;
using gs.data;

namespace Kitty.Social.Competitions.Ops
{
	public class FinalizeCompetitionOp : CompetitionOp
	{
		private const string PARAMS_ID_PATH = "id";
		private const string PARAMS_MINIMUM_POINT_THRESHOLD = "minpointthreshold";

		private const string RESPONSE_RESULT_PATH = "result";

		public FinalizeCompetitionOp(string id, int minPointThreshold) : base("competitions.FinalizeCompetition",
			Data.Obj(
				PARAMS_ID_PATH, id,
				PARAMS_MINIMUM_POINT_THRESHOLD, minPointThreshold
			))
		{ }
		
		public FinalizationResult Result { get; private set; }

		protected override void OnSuccessfulResponse(IDictionary<string, object> response)
		{
			// If parsing throws, the op goes down the failure path and returns before
			// base.OnSuccessfulResponse. Because of this, success is never reported while Result
			// is still null.
			try
			{
				Result = new FinalizationResult(Data.Get<object>(response, RESPONSE_RESULT_PATH));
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
