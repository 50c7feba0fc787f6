using System.Collections.Generic;
using gs;
using Kitty.AsyncTasks;

namespace Kitty.Social.Clans.Ops
{
    /// <summary>Finds clans (ClanManager.search): filters over the clan documents, their ordering, and a page.</summary>
    public partial class SearchClanOp : GsApiTask<IList<object>, IList<object>, int, int>
    {
        public SearchClanOp(IList<object> filters, IList<object> ordering, int limit, int offset)
            : base(GS.Api.ClanManager.search, filters, ordering, limit, offset)
        {
        }
    }
}
