using gs.data;
using Kitty.AsyncTasks;

namespace Kitty.Social.Identity.Ops
{
    /// <summary>Asks the server to send a password reset to the account's email.</summary>
    public class ResetPasswordOp : NamedAsyncOpTask
    {
        public ResetPasswordOp(string email) : base("identity.ResetPassword", Data.Obj("email", email))
        {
        }
    }
}
