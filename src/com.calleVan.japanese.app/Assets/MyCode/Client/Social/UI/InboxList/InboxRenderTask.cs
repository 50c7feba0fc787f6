/*
 * Asynchronously assembles the inbox rows: it fetches messages with a fresh request, clones a
 * hidden template once per message, then fills each clone with sender details. Player and clan
 * senders need extra lookups, which run as children of one task group. Admin senders are filled at
 * once from a fixed contact. The task completes or errors when the group does, and the clones are
 * exposed through Controllers. Dispose unhooks the pending requests and destroys the clones, so an
 * owner that discards the task must call it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.AsyncTasks;
using gs;
using Kitty.GameStates.World.UI.Social.Inbox;
using Kitty.Social.Inbox;
using Kitty.Social.Inbox.Ops;
using Kitty.Social.Contacts;
using Kitty.Social.Clans;

namespace Kitty.Social {
    public class InboxRenderTask : AsyncTask, IDisposable {
        private IGetInboxMessagesRequest inboxMessagesRequest;
        private AsyncTaskGroup loadGroup;
        private InboxMessage[] playerMessages;
        private ContactInfoRequest playerMessagesInfoRequest;
        private InboxMessage[] clanMessages;
        private GenericAsyncTask clanMessagesInfoRequest;
        private string[] clanIds;
        private InboxMessage[] adminMessages;
        /// <summary>
        /// Errors collected from the player and clan lookups, used only to build the message when
        /// the group fails.
        /// </summary>
        private List<APIError> loadErrors;
        //Internal members
        private IDictionary<InboxMessage, InboxMessageUIController> messageToControllerMap;
        private InboxMessageUIController template;

        public InboxRenderTask(InboxMessageUIController template) : base() {
            this.template = template;
            // The template itself is hidden, so only its clones appear in the list.
            this.template.gameObject.SetActive(false);
        }

        public APIError ErrorResult {
            get; private set;
        }

        public InboxMessageUIController[] Controllers {
            get; private set;
        }

        public void Dispose() {
            if (inboxMessagesRequest != null) {
                inboxMessagesRequest.TaskCompleted -= OnInboxMessagesRequestComplete;
                inboxMessagesRequest.TaskError -= OnInboxMessagesRequestError;
                inboxMessagesRequest = null;
            }
            if (loadGroup != null) {
                loadGroup.TaskCompleted -= OnLoadGroupComplete;
                loadGroup.TaskError -= OnLoadGroupError;
                loadGroup = null;
            }
            if (playerMessagesInfoRequest != null) {
                playerMessagesInfoRequest.TaskCompleted -= OnPlayerMessagesInfoRequestComplete;
                playerMessagesInfoRequest.TaskError -= OnPlayerMessagesInfoRequestError;
                playerMessagesInfoRequest = null;
            }
            if (clanMessagesInfoRequest != null) {
                clanMessagesInfoRequest.TaskCompleted -= OnClanMessagesInfoRequestComplete;
                clanMessagesInfoRequest.TaskError -= OnClanMessagesInfoRequestError;
                clanMessagesInfoRequest = null;
            }
            // Clones are destroyed here, so rows the owner added to its list disappear with the
            // task. Null entries are skipped.
            if (Controllers != null) {
                foreach (InboxMessageUIController controller in Controllers.Where(x => x != null)) {
                    controller.gameObject.SetActive(false);
                    UnityEngine.Object.Destroy(controller.gameObject);
                }
                Controllers = null;
            }
        }

        public override void StartTask() {
            // A fresh request is forced each time, so reopening the inbox never reuses a cached
            // list.
            inboxMessagesRequest = InboxManager.GetInboxMessages(bypassCache: true);
            inboxMessagesRequest.TaskCompleted += OnInboxMessagesRequestComplete;
            inboxMessagesRequest.TaskError += OnInboxMessagesRequestError;
            inboxMessagesRequest.StartTask();
        }

        private void OnInboxMessagesRequestComplete(IAsyncTask task) {
            // The handlers are removed first because the request lives on in the manager's static
            // cache.
            inboxMessagesRequest.TaskCompleted -= OnInboxMessagesRequestComplete;
            inboxMessagesRequest.TaskError -= OnInboxMessagesRequestError;
            loadErrors = new List<APIError>();
            //Instantiate one controller per inbox message
            messageToControllerMap = inboxMessagesRequest.Messages.ToDictionary(m => m, m => InstantiateInboxMessageController());
            Controllers = messageToControllerMap.Values.ToArray();
            //Add tasks to load group for retrieving info for player and clan senders
            loadGroup = new AsyncTaskGroup();
            loadGroup.TaskCompleted += OnLoadGroupComplete;
            loadGroup.TaskError += OnLoadGroupError;
            //Player messages
            playerMessages = inboxMessagesRequest.Messages.Where(m => m.Sender.Type == SenderType.Player).ToArray();
            if (playerMessages.Any()) {
                // Distinct drops repeated contacts before the info request is built.
                var playerIds = playerMessages.Select(m => ContactsManager.GetContactById(m.Sender.Id)).Distinct();
                playerMessagesInfoRequest = ContactsManager.CreateGetContactInfoRequest(playerIds);
                playerMessagesInfoRequest.TaskCompleted += OnPlayerMessagesInfoRequestComplete;
                playerMessagesInfoRequest.TaskError += OnPlayerMessagesInfoRequestError;
                loadGroup.AddTask(playerMessagesInfoRequest);
            }
            //Clan messages
            clanMessages = inboxMessagesRequest.Messages.Where(m => m.Sender.Type == SenderType.Clan).ToArray();
            if (clanMessages.Any()) {
                clanIds = clanMessages.Select(m => m.Sender.Id).ToArray();
                // The clan callback API is wrapped in a GenericAsyncTask so it can join the group,
                // and its failure path is turned into an AsyncTaskError.
                clanMessagesInfoRequest = new GenericAsyncTask((onComplete, onError) => {
                    ClientClanManager.UpdateClanProxy(clanIds, onComplete, () => onError(new AsyncTaskError("Failed to retrieve clans")));
                });
                clanMessagesInfoRequest.TaskCompleted += OnClanMessagesInfoRequestComplete;
                clanMessagesInfoRequest.TaskError += OnClanMessagesInfoRequestError;
                loadGroup.AddTask(clanMessagesInfoRequest);
            }
            //Admin messages (synchronous)
            adminMessages = inboxMessagesRequest.Messages.Where(m => m.Sender.Type == SenderType.Admin).ToArray();
            // Admin rows need no lookup, so they are filled before the group starts.
            if (adminMessages.Any()) {
                var adminContact = ContactsManager.AdminContact;
                foreach(var m in adminMessages) {
                    messageToControllerMap[m].InitializeWithContact(m, adminContact);
                }
            }
            // The handlers on each child fill the rows, while the group's own handlers end this
            // task.
            loadGroup.StartTask();
        }

        private InboxMessageUIController InstantiateInboxMessageController() {
            var controller = UnityEngine.Object.Instantiate(template.gameObject).GetComponent<InboxMessageUIController>();
            controller.gameObject.SetActive(false);
            return controller;
        }

        private void OnInboxMessagesRequestError(IAsyncTask task) {
            inboxMessagesRequest.TaskCompleted -= OnInboxMessagesRequestComplete;
            inboxMessagesRequest.TaskError -= OnInboxMessagesRequestError;
            // The fetch error is passed through unchanged as this task's ErrorResult.
            ErrorResult = inboxMessagesRequest.ErrorResult;
            Error();
        }

        private void OnPlayerMessagesInfoRequestComplete(IAsyncTask task) {
            // Each player row is filled with the contact looked up again by sender id once the
            // info request has completed.
            foreach(var m in playerMessages) {
                messageToControllerMap[m].InitializeWithContact(m, ContactsManager.GetContactById(m.Sender.Id));
            }
        }

        private void OnPlayerMessagesInfoRequestError(IAsyncTask task) {
            // The error is only recorded here. It is reported in OnLoadGroupError.
            loadErrors.Add(playerMessagesInfoRequest.ErrorResult);
        }

        private void OnClanMessagesInfoRequestComplete(IAsyncTask task) {
            foreach(var m in clanMessages) {
                // Each clan row gets the sender id as its clan id.
                messageToControllerMap[m].InitializeWithClan(m, m.Sender.Id);
            }
        }

        private void OnClanMessagesInfoRequestError(IAsyncTask task) {
            loadErrors.Add(new APIError(task.AsyncTaskError.Message));
        }

        private void OnLoadGroupComplete(IAsyncTask task) {
            Complete();
        }

        private void OnLoadGroupError(IAsyncTask task) {
            // With two recorded errors A and B, the message reads the fixed prefix, a line break,
            // then A and B on separate lines. With none recorded, it is only the prefix.
            ErrorResult = new APIError("Inbox load group failure; errors:\n" + string.Join("\n", loadErrors.Select(e => e.Message).ToArray()));
            Error();
        }
    }
}
