using gs.clan;
using Kitty.AsyncTasks;

namespace Kitty.Social.Clans.Ops
{
    /// <summary>Lowers a member to a lower rank.</summary>
    public class DemoteClanOp : GsApiTask<string, Rank>
    {
        public DemoteClanOp(Clan clan, string playerId, Rank rank)
            : base(clan.demote, playerId, rank)
        {
        }
    }
}
