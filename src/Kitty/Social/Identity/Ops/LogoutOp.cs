using Kitty.AsyncTasks;

namespace Kitty.Social.Identity.Ops
{
    /// <summary>Logs the player out of their LANVANIA account.</summary>
    public class LogoutOp : NamedAsyncOpTask
    {
        public LogoutOp() : base("identity.Logout")
        {
        }
    }
}
