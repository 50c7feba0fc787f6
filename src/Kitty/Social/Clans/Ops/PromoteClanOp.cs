using gs.clan;
using Kitty.AsyncTasks;

namespace Kitty.Social.Clans.Ops
{
    /// <summary>Raises a member to a higher rank.</summary>
    public class PromoteClanOp : GsApiTask<string, Rank>
    {
        public PromoteClanOp(Clan clan, string playerId, Rank rank)
            : base(clan.promote, playerId, rank)
        {
        }
    }
}
