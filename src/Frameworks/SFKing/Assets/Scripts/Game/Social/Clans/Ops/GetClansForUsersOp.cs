/*
 * Fetches clans for a set of user ids and turns each non-null response value into a local Clan,
 * keyed by the response's own keys.
 */
using System.Collections.Generic;
using System.Linq;
using Kitty.AsyncTasks;
using gs;
using gs.clan;
using gs.data;

namespace Kitty.Social.Clans.Ops
{
	public class GetClansForUsersOp : NamedAsyncOpTask
	{
		public GetClansForUsersOp(string[] ids) : base("GetClansForUsers",
			Data.Obj("ids", ids)) { }

		public Dictionary<string, Clan> ReturnedClans { get; private set; }

		protected override void OnSuccessfulResponse(IDictionary<string, object> response)
		{
			// Null values stay null in ReturnedClans. Other values are cast directly to a map, so
			// a non-map value throws InvalidCastException.
			ReturnedClans = response.ToDictionary(entry => entry.Key, 
				entry => entry.Value == null ? null : GS.Api.ClanManager.createLocal((IDictionary<string, object>)entry.Value));
			
			base.OnSuccessfulResponse(response);
		}
	}
}
