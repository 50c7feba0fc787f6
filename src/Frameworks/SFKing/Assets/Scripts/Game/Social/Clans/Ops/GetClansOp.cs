/*
 * Fetches clans by id, for one id or many, and builds a local Clan from each entry of the
 * response. The results are keyed by the response's keys.
 */
using System.Collections.Generic;
using System.Linq;
using Kitty.AsyncTasks;
using gs;
using gs.clan;
using gs.data;

namespace Kitty.Social.Clans.Ops
{
	public class GetClansOp : NamedAsyncOpTask
	{
		public IDictionary<string, Clan> Results { get; private set; }

		/// <summary>
		/// A single id is wrapped in a one-element array, so the server receives the same ids shape
		/// as with the list constructor.
		/// </summary>
		public GetClansOp(string clanId) : base("GetClans",
			Data.Obj(
				"ids", Data.Arr(clanId)
			))
		{ }

		public GetClansOp(IEnumerable<string> clanIds) : base("GetClans",
			Data.Obj(
				"ids", clanIds.ToArray()
			))
		{ }

		protected override void OnSuccessfulResponse(IDictionary<string, object> response)
		{
			ClanManager clanMan = GS.Api.ClanManager;
			// Values are converted with an as cast, so a non-map entry passes null to createLocal
			// instead of throwing here.
			Results = response.ToDictionary(
				entry => entry.Key,
				entry => clanMan.createLocal(entry.Value as IDictionary<string, object>));
			
			base.OnSuccessfulResponse(response);
		}
	}
}
