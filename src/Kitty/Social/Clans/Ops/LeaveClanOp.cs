/*
 * Wraps clan.leave, which takes no arguments, as a GsApiTask.
 */
using gs.clan;
using Kitty.AsyncTasks;

namespace Kitty.Social.Clans.Ops
{
    /// <summary>Leaves the player's clan.</summary>
    public class LeaveClanOp : GsApiTask
    {
        public LeaveClanOp(Clan clan)
            : base(clan.leave)
        {
        }
    }
}
