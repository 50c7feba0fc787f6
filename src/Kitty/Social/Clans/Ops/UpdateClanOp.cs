using System.Collections.Generic;
using gs.clan;
using Kitty.AsyncTasks;

namespace Kitty.Social.Clans.Ops
{
    /// <summary>Sets fields of a member's entry in the clan's players (e.g. "optedOut").</summary>
    public class UpdateClanOp : GsApiTask<string, IDictionary<string, object>>
    {
        public UpdateClanOp(Clan clan, string playerId, IDictionary<string, object> data)
            : base(clan.update, playerId, data)
        {
        }
    }
}
