/*
 * Fetches one competition instance by id and parses the response's instance entry into a
 * CompetitionInstance. Parse errors become an APIError failure.
 */
using System;
using System.Collections.Generic;
using gs;
using gs.data;

namespace Kitty.Social.Competitions.Ops
{
	public class GetCompetitionInstanceOp : CompetitionOp
	{
		private const string RESPONSE_COMPETITION_INSTANCE_PATH = "instance";

		public GetCompetitionInstanceOp(string id) : base("competitions.GetCompetitionInstance",
			Data.Obj("id", id))
		{ }
		
		public CompetitionInstance Result { get; private set; }

		protected override void OnSuccessfulResponse(IDictionary<string, object> response)
		{
			try
			{
				Result = new CompetitionInstance(Data.Get<object>(response, RESPONSE_COMPETITION_INSTANCE_PATH));
			}
			catch (Exception exception)
			{
				OnFailedResponse(new APIError(exception.Message));
				// This return stops base.OnSuccessfulResponse from running. Without it, the op
				// would report both failure and success, with Result left unset.
				return;
			}
			
			base.OnSuccessfulResponse(response);
		}
	}
}
