using gs.clan;
using Kitty.AsyncTasks;

namespace Kitty.Social.Clans.Ops
{
    /// <summary>Removes a member from the clan.</summary>
    public class KickClanOp : GsApiTask<string>
    {
        public KickClanOp(Clan clan, string playerId)
            : base(clan.kick, playerId)
        {
        }
    }
}
