using System.Collections.Generic;
using gs;
using Kitty.AsyncTasks;

namespace Kitty.Social.Clans.Ops
{
    /// <summary>Creates a clan with a name and its first data; the player must not be in a clan, and leads the new one.</summary>
    public partial class CreateClanOp : GsApiTask<string, IDictionary<string, object>>
    {
        public CreateClanOp(string name, IDictionary<string, object> data)
            : base(GS.Api.ClanManager.create, name, data)
        {
        }
    }
}
