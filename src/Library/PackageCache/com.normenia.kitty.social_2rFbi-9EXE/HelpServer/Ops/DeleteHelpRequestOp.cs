/*
 * Cancels a help request by id under the client's own identity, using the "DeleteHelpRequest" op.
 */
using gs.data;
using Kitty.Managers;

namespace Kitty.Social.Help.Ops
{
    /// <summary>
    /// Cancels a help request
    /// </summary>
    public class DeleteHelpRequestOp : BaseHelpRequestOp
    {
        public DeleteHelpRequestOp(string requestId)
            : base(ServerIdentityManager.ClientIdentity, "DeleteHelpRequest", Data.Obj("requestId", requestId))
        {
        }
    }
}
