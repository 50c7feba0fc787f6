/*
 * Builds request payloads for two clan operations: creation sends the chosen name, and the
 * UpdateClanData operation sends a list of delta entries.
 */
using System.Collections.Generic;
using Kitty.AsyncTasks;

namespace Kitty.Social.Clans.Ops
{
    public partial class CreateClanOp : GsApiTask<string, IDictionary<string, object>>
    {
        public CreateClanOp(string name) : this(name, (Dictionary<string, object>)gs.data.Data.Obj("name", name))
        {
        }
    }

    public class ApplyDeltaOp : NamedAsyncOpTask
    {
        public ApplyDeltaOp(List<object> delta) : base("UpdateClanData", (Dictionary<string, object>)gs.data.Data.Obj("delta", delta))
        {
        }
    }
}
