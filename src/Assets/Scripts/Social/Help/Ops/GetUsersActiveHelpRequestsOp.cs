using System.Collections.Generic;
using gs;
using gs.data;
using Kitty.AsyncTasks;
using Kitty.DataModel;
using Kitty.Social.Contacts;

namespace Kitty.Social.Help.Ops {
    /// <summary>
    /// This fetches a user's active Help Requests from the server, or NPCHelpGenerator.
    /// </summary>
    public class GetUsersActiveHelpRequestsOp : BaseHelpRequestOp {
        /// <summary>
        /// Initializes a new instance of the <see cref="Kitty.Social.Help.Ops.GetUsersActiveHelpRequestsOp"/>.
        /// </summary>
        /// <param name="userId">
        /// The user for which the help requests are to be retrieved.
        /// </param>
        public GetUsersActiveHelpRequestsOp(string userId)
            : base(
                   userId,
                   "GetUsersActiveHelpRequests",
                   (Dictionary<string, object>)Data.Obj(
                       "userId", userId
                           )) {
        }

        /// <summary>
        /// NPC contacts are answered locally from the generator. Requests count as active only
        /// while the generator is not completed. Otherwise the response payload is null.
        /// </summary>
        protected override void StartTaskForNPC(Contact npcContact, NPCHelpGenerator generator) {
            Dictionary<string, object> helpRequests = null;
            if (!generator.IsCompleted) {
                helpRequests = new Dictionary<string, object> {
                    { "requests", generator.RequestData }
                };
            }
            
            OnSuccessfulResponse(helpRequests);
        }
    }
}
