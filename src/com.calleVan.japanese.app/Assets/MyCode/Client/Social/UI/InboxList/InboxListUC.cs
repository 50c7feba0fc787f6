/*
 * Drives the inbox list screen. Showing it starts an InboxRenderTask that builds one row per
 * message; when that task completes, the rows are parented into the inbox view and wired to a
 * click handler. Only one render task is kept, and each Show and Hide first unhooks and disposes
 * the previous one, which also destroys its rows. Clicking a row's action removes the row, starts
 * a delete request for its message and lowers the inbox notification count by one.
 */
using System;
using Core.AsyncTasks;

namespace Kitty.Social {
    public class InboxListUC : ISocialUC {
        private const string INBOX_MESSAGES_FAILURE_LOC_KEY = "inbox-messages-failure";
        private SocialVH socialVH;
        private InboxVH inboxVH;
        private InboxRenderTask currentInboxRenderTask;

        public InboxListUC() {
        }

        public void Init(SocialVH vh) {
            socialVH = vh;
            inboxVH = vh.Inbox;
        }

        public void Dispose() {
            DisposeTask();
            socialVH = null;
            inboxVH = null;
        }

        public void Show() {
            // Disposing first destroys rows left from an earlier Show and stops its callbacks from
            // reaching this instance.
            DisposeTask();
            socialVH.SetActiveContent(inboxVH.gameObject);
            inboxVH.ResetScrollView();
            currentInboxRenderTask = new InboxRenderTask(inboxVH.InboxItem);
            currentInboxRenderTask.TaskCompleted += OnInboxRenderTaskComplete;
            currentInboxRenderTask.TaskError += OnInboxRenderTaskError;
            currentInboxRenderTask.StartTask();
        }

        public void Hide() {
            DisposeTask();
        }

        public void Update() {
        }

        public void UpdateView() {
        }

        private void DisposeTask() {
            if(currentInboxRenderTask != null) {
                currentInboxRenderTask.TaskCompleted -= OnInboxRenderTaskComplete;
                currentInboxRenderTask.TaskError -= OnInboxRenderTaskError;
                currentInboxRenderTask.Dispose();
                currentInboxRenderTask = null;
            }
        }

        private void OnInboxRenderTaskComplete(IAsyncTask task) {
            // Ignores callbacks from a task that is no longer the current one.
            if(currentInboxRenderTask == task) {
                foreach(var controller in currentInboxRenderTask.Controllers) {
                    controller.ActionClicked += OnInboxMessageActionClicked;
                    inboxVH.AddToList(controller.gameObject);
                }
                // The view state is chosen from the number of rows built, so zero rows gives the
                // empty-inbox state.
                inboxVH.UpdateView(currentInboxRenderTask.Controllers.Length);
                inboxVH.ResetScrollView();
            }
        }

        private void OnInboxRenderTaskError(IAsyncTask task) {
            if(currentInboxRenderTask == task) {
                SocialVH.logger.Error(currentInboxRenderTask.ErrorResult.Message);
                socialVH.ShowError(INBOX_MESSAGES_FAILURE_LOC_KEY);
            }
        }

        private void OnInboxMessageActionClicked(object sender, EventArgs e) {
            // The sender is the row's controller. It is hidden at once because Destroy only takes
            // effect later in the frame.
            var uc = (GameStates.World.UI.Social.Inbox.InboxMessageUIController)sender;
            uc.gameObject.SetActive(false);
            UnityEngine.Object.Destroy(uc.gameObject);
            inboxVH.UpdateView(currentInboxRenderTask.Controllers.Length);
            inboxVH.ResetScrollView();
            uc.Message.CreateDeleteRequest().StartTask();
            var notificationCount = SocialNotificationCenter.Instance.GetNotificationCount(SocialNotificationType.Inbox);
            SocialNotificationCenter.Instance.SetNotificationCount(SocialNotificationType.Inbox, notificationCount - 1);
        }
    }
}
