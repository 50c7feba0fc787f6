/*
 * Creates a help request under the client's own identity, sending the caller's request data as the
 * "CreateHelpRequest" payload.
 */
using System.Collections.Generic;
using Kitty.Managers;

namespace Kitty.Social.Help.Ops
{
    /// <summary>
    /// Creates a help request
    /// </summary>
    public class CreateHelpRequestOp : BaseHelpRequestOp
    {
        public CreateHelpRequestOp(IDictionary<string, object> requestData)
            : base(ServerIdentityManager.ClientIdentity, "CreateHelpRequest", requestData)
        {
        }
    }
}
