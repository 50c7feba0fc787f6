using System.Collections.Generic;
using gs.clan;
using Kitty.AsyncTasks;

namespace Kitty.Social.Clans.Ops
{
    /// <summary>Asks to join a clan (data: "joinMessage"); the response's "status" is "joined" or "requested".</summary>
    public class JoinClanOp : GsApiTask<IDictionary<string, object>>
    {
        public JoinClanOp(Clan clan, IDictionary<string, object> data)
            : base(clan.join, data)
        {
        }
    }
}
