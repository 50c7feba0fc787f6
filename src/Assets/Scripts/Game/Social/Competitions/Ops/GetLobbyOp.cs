/*
 * Fetches the competition lobby, which needs no parameters, and parses the lobby entry into
 * LobbyClanData.
 */
using System;
using System.Collections.Generic;
using gs;
using gs.data;

namespace Kitty.Social.Competitions.Ops
{
	public class GetLobbyOp : CompetitionOp
	{
		private const string RESPONSE_LOBBY_DATA_PATH = "lobby";

		public GetLobbyOp() : base("competitions.GetLobby", null)
		{ }
		
		public LobbyClanData Result { get; private set; }

		protected override void OnSuccessfulResponse(IDictionary<string, object> response)
		{
			try
			{
				Result = new LobbyClanData(Data.Get<object>(response, RESPONSE_LOBBY_DATA_PATH));
				// The base success call is inside the try, so an exception raised while handling
				// success also goes through OnFailedResponse.
				base.OnSuccessfulResponse(response);
			}
			catch (Exception exception)
			{
				OnFailedResponse(new APIError(exception.Message));
			}
		}
	}
}
