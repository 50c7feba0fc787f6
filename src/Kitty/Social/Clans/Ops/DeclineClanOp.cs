using gs.clan;
using Kitty.AsyncTasks;

namespace Kitty.Social.Clans.Ops
{
    /// <summary>Declines a player's request to join the clan.</summary>
    public class DeclineClanOp : GsApiTask<string>
    {
        /// <summary>
        /// clan.decline is bound to clan here, when the op is built, so a null clan throws now
        /// rather than when the task runs.
        /// </summary>
        public DeclineClanOp(Clan clan, string playerId)
            : base(clan.decline, playerId)
        {
        }
    }
}
