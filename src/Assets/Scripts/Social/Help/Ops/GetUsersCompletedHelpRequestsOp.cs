using System.Collections.Generic;
using gs;
using gs.data;
using Kitty.AsyncTasks;
using Kitty.DataModel;
using Kitty.Social.Contacts;

namespace Kitty.Social.Help.Ops {
    /// <summary>
    /// This fetches a user's completed Help Requests from PDA
    /// </summary>
    public class GetUsersCompletedHelpRequestsOp : BaseHelpRequestOp {
        /// <summary>
        /// Initializes a new instance of the <see cref="Kitty.Social.Help.Ops.GetUsersCompletedHelpRequestsOp"/>.
        /// </summary>
        /// <param name="userId">
        /// The user for which the help requests are to be retrieved.
        /// </param>
        public GetUsersCompletedHelpRequestsOp(string userId)
            : base(
                userId,
                "GetUsersCompletedHelpRequests",
                (Dictionary<string, object>)Data.Obj(
                    "userId", userId
                )) {
        }

        /// <summary>
        /// This is the inverse of the active-requests op. Requests are returned only once the
        /// generator is completed. Otherwise the payload is null.
        /// </summary>
        protected override void StartTaskForNPC(Contact npcContact, NPCHelpGenerator generator) {
            Dictionary<string, object> helpRequests = null;
            if (generator.IsCompleted) {
                helpRequests = new Dictionary<string, object> {
                    { "requests", generator.RequestData }
                };
            }

            OnSuccessfulResponse(helpRequests);
        }
    }
}
