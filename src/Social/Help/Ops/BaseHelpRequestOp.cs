/*
 * Base for help-request operations that send a named async op for a user, but route contacts
 * backed by config data to a local path instead of the server. StartTask decides which path: no
 * user id or a non-config contact goes to the normal op, while a config contact gets an
 * NPCHelpGenerator and StartTaskForNPC. Subclasses override StartTaskForNPC to act on the NPC.
 */
using System.Collections.Generic;

using gs;
using gs.log;
using gs.data;

using Kitty.Social.Contacts;

namespace Kitty.Social.Help.Ops
{
    public class BaseHelpRequestOp : Kitty.AsyncTasks.NamedAsyncOpTask
    {
        public const string REQUEST_DATA_USER_ID        = "userId";
        public const string REQUEST_DATA_USER_IDS       = "userIds";
        public const string REQUEST_DATA_REQUEST_ID     = "requestId";
        public const string REQUEST_DATA_NUM_RANDOM_REQUESTS = "numRandom";

        protected static Logger logger = LoggerFactory.GetLogger<BaseHelpRequestOp>();
        protected string userId;

        public BaseHelpRequestOp(string userId, string opId, IDictionary<string, object> requestData = null) : base(opId, requestData)
        {
            this.userId = userId;
        }

        /// <summary>
        /// A failure is only logged; the task is still completed, so whatever waits on completion
        /// moves on.
        /// </summary>
        protected override void Error()
        {
            logger.Error("Op failed {0} : {1}", opId, ErrorResponse.Message);

            Complete();
        }

        public override void StartTask()
        {
            // Without a user id there is no contact to look up, so the op runs as a normal
            // request.
            if (string.IsNullOrEmpty(userId))
            {
                base.StartTask();
                return;
            }

            var contact = ContactsManager.GetContactById(userId);

            if (contact.BackingNetwork == BackingNetwork.Config)
            {
                var generator = new NPCHelpGenerator(userId);
                StartTaskForNPC(contact, generator);
            }
            else
            {
                base.StartTask();
            }
        }

        /// <summary>
        /// This default ignores the contact and generator; overrides supply the NPC behaviour.
        /// </summary>
        protected virtual void StartTaskForNPC(Contacts.Contact npcContact, NPCHelpGenerator generator)
        {
            // We have to call back the success handler with a null result so the command chain steps forward.
            OnSuccessfulResponse(null);
        }
    }
}
