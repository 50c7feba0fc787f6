using System.Collections.Generic;
using gs.clan;
using Kitty.AsyncTasks;

namespace Kitty.Social.Clans.Ops
{
    /// <summary>Accepts a player's request to join the clan; data becomes their member entry.</summary>
    public class AcceptClanOp : GsApiTask<string, IDictionary<string, object>>
    {
        public AcceptClanOp(Clan clan, string playerId, IDictionary<string, object> data)
            : base(clan.accept, playerId, data)
        {
        }
    }
}
