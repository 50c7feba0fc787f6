using gs.data;
using Kitty.AsyncTasks;

namespace Kitty.Social.Identity.Ops
{
    /// <summary>Sets the name other players see for the player.</summary>
    public class ChangeDisplayNameOp : NamedAsyncOpTask
    {
        public ChangeDisplayNameOp(string displayName) : base("identity.ChangeDisplayName", Data.Obj("name", displayName))
        {
        }
    }
}
