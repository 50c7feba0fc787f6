/*
 * Completes a help request as the given user, sending the "CompleteHelpRequest" op with that user
 * and request id. For an NPC contact, this override completes the request locally through the
 * generator.
 */
using Kitty.Social.Contacts;
using gs.data;
using Kitty.Tracking;

namespace Kitty.Social.Help.Ops
{
    /// <summary>
    /// Sends all necessary requests to complete a help request
    /// </summary>
    public class CompleteHelpRequestOp : BaseHelpRequestOp
    {
        public CompleteHelpRequestOp(string userId, string requestId)
            : base(userId, "CompleteHelpRequest", Data.Obj("userId", userId, "requestId", requestId))
        {
        }


        /// <summary>
        /// Records one "npchelped" action and reports success with no response payload.
        /// </summary>
        protected override void StartTaskForNPC(Contact npcContact, NPCHelpGenerator generator)
        {
            generator.CompleteRequest();
            ActionTracker.Track("npchelped", 1, true);
            OnSuccessfulResponse(null);
        }
    }
}
