using System.Collections.Generic;
using Kitty.Managers;
using gs;

namespace Kitty.Social
{
    /// <summary>
    /// Handles interactions with the Help list view.
    /// </summary>
    public class HelpListUC : ISocialUC
    {
        /// <summary>
        /// The locKey for error display.
        /// </summary>
        private const string HELP_FETCH_FAILURE_LOC_KEY = "help-fetch-failure";

        /// <summary>
        /// The social view handler.
        /// </summary>
        private SocialVH socialVH;

        /// <summary>
        /// The help list view.
        /// </summary>
        private HelpListVH helpListVH;

        /// <summary>
        /// Holds onto the current task so it can be destroyed when we change tabs.
        /// </summary>
        private HelpRenderTask currentHelpRenderTask;

// =========== Life Cycle Methods ====================================================================================
        
        /// <summary>
        /// Init with the specified vh.
        /// </summary>
        /// <param name="vh">Vh.</param>
        public void Init(SocialVH vh)
        {
            this.socialVH = vh;
            this.helpListVH = vh.HelpList;
        }
        
        /// <summary>
        /// Dispose this instance.
        /// </summary>
        public void Dispose()
        {
            // The SocialHelpManager events are static and hold a delegate to this instance. They
            // are removed here; otherwise they keep the instance reachable and can fire into it
            // after disposal.
            RemoveHelpRequestListeners();
            DisposeTask();
            socialVH = null;
            helpListVH = null;
        }

// =========== ISocialUC Implementation ==============================================================================
        
        /// <summary>
        /// Show this instance.
        /// </summary>
        public void Show()
        {
            // Destroys entries from any earlier task first, so a repeated Show does not stack old
            // and new entries.
            DisposeTask();
            socialVH.SetActiveContent(helpListVH.gameObject);
            // -1 puts the list in its loading state until retrieval succeeds or fails.
            helpListVH.UpdateView(-1);
            // Listeners are attached before retrieval is requested, so a result raised during that
            // call is still received.
            AddHelpRequestListeners();

            SocialHelpManager.RetrieveAllActiveRequests();
        }
        
        /// <summary>
        /// Hide this instance.
        /// </summary>
        public void Hide()
        {
            // Stops listening before disposing, so a retrieval that finishes after Hide cannot
            // start a new render task.
            RemoveHelpRequestListeners();
            DisposeTask();
        }
        
        /// <summary>
        /// Update this instance.
        /// </summary>
        public void Update(){}
        
        /// <summary>
        /// Update the view.
        /// </summary>
        public void UpdateView(){}

// =========== Private Methods ========================================================================================
        
        /// <summary>
        /// Destroys the reference to currentHelpRenderTask and its event handlers, if set.
        /// </summary>
        private void DisposeTask()
        {
            if (currentHelpRenderTask != null)
            {
                // Listener removal must come before Dispose, because Dispose sets both controller
                // lists to null.
                RemoveVisitClickListeners(currentHelpRenderTask.FriendClanControllers);
                RemoveVisitClickListeners(currentHelpRenderTask.RandomPlayerControllers);
                currentHelpRenderTask.TaskCompleted -= OnHelpRenderTaskComplete;
                currentHelpRenderTask.TaskError -= OnHelpRenderTaskComplete;
                currentHelpRenderTask.Dispose();
                currentHelpRenderTask = null;
            }
        }

        /// <summary>
        /// Called when the tasking is about to complete.
        /// </summary>
        /// <param name="task">Task.</param>
        private void OnHelpRenderTaskComplete(Core.AsyncTasks.IAsyncTask task)
        {
            // Ignores events from a task that has since been replaced or disposed.
            if (currentHelpRenderTask == task)
            {
                // Update the view count.
                helpListVH.UpdateView(currentHelpRenderTask.RandomPlayerControllers.Count + currentHelpRenderTask.FriendClanControllers.Count);

                // Add visit click listeners
                AddVisitClickListeners(currentHelpRenderTask.RandomPlayerControllers);
                // The sum of both lists drives the view state, so a single entry in either list
                // shows the has-requests state.
                AddVisitClickListeners(currentHelpRenderTask.FriendClanControllers);

                // Finish off the creation of those controllers.
                helpListVH.AddControllersToList(currentHelpRenderTask.RandomPlayerControllers, /*friends*/ false);
                // Each list is placed directly below its own divider;
                // HelpListVH.AddControllersToList decides the final order.
                helpListVH.AddControllersToList(currentHelpRenderTask.FriendClanControllers, /*friends*/ true);

                // Update the scrollview and reposition the list
                helpListVH.ResetScrollView();
            }
        }

        /// <summary>
        /// Called when task errors out.
        /// </summary>
        /// <param name="task">Task.</param>
        private void OnHelpRenderTaskError(Core.AsyncTasks.IAsyncTask task)
        {
            if (currentHelpRenderTask == task)
            {
                // ErrorResult is filled only when the contact info request fails; a friend list
                // failure never reaches this handler.
                SocialVH.logger.Error (currentHelpRenderTask.ErrorResult.Message);
                socialVH.ShowError (HELP_FETCH_FAILURE_LOC_KEY);
            }
        }

        /// <summary>
        /// Adds the visit click listeners.
        /// </summary>
        /// <param name="controllers">Controllers.</param>
        private void AddVisitClickListeners(List<GameStates.World.UI.Social.Helping.HelpEntryUIController> controllers)
        {
            foreach (var controller in controllers)
            {
                controller.VisitClicked += OnHelpEntryVisitClicked;
            }
        }

        /// <summary>
        /// Removes the visit click listeners.
        /// </summary>
        /// <param name="controllers">Controllers.</param>
        private void RemoveVisitClickListeners(List<GameStates.World.UI.Social.Helping.HelpEntryUIController> controllers)
        {
            foreach (var controller in controllers)
            {
                controller.VisitClicked -= OnHelpEntryVisitClicked;
            }
        }

        /// <summary>
        /// Called when a help entry's visit button is clicked.
        /// </summary>
        private void OnHelpEntryVisitClicked(object sender, GameStates.World.UI.Social.Helping.HelpEntryUIController.VisitClickedEventArgs e)
        {
            this.socialVH.OnVisitPlayerClicked(e.Contact.UserId, e.ExtraData);
        }

        /// <summary>
        /// Called when we have fetched help requests.
        /// </summary>
        /// <param name="requests">Requests.</param>
        private void OnHelpRequestRetrievalSucceeded(Dictionary<string, List<SocialHelpManager.SocialHelpRequestEntry>> requests)
        {
            // Listeners are removed first so a later retrieval event cannot start a second render
            // task over this one.
            RemoveHelpRequestListeners();

            currentHelpRenderTask = new HelpRenderTask(helpListVH.HelpEntryTemplate,
                SocialHelpManager.AllActiveRequestEntries);
            currentHelpRenderTask.TaskCompleted += this.OnHelpRenderTaskComplete;
            currentHelpRenderTask.TaskError += this.OnHelpRenderTaskError;
            currentHelpRenderTask.StartTask();
        }

        /// <summary>
        /// Called when we were unable to fetch help requests.
        /// </summary>
        private void OnHelpRequestRetrievalFailed()
        {
            // As on success, listeners are removed; the empty state replaces loading and no task
            // is created.
            RemoveHelpRequestListeners();

            // Hve no results
            helpListVH.UpdateView(0);
        }

        /// <summary>
        /// Adds the help request listeners.
        /// </summary>
        private void AddHelpRequestListeners()
        {
            // Each call adds another subscription, so calls must be balanced by
            // RemoveHelpRequestListeners or the handlers run more than once.
            SocialHelpManager.AllActiveRequestsRetrievedEvent += OnHelpRequestRetrievalSucceeded;
            SocialHelpManager.AllActiveRequestRetrievalFailedEvent += OnHelpRequestRetrievalFailed;
        }

        /// <summary>
        /// Removes the help request listeners.
        /// </summary>
        private void RemoveHelpRequestListeners()
        {
            SocialHelpManager.AllActiveRequestsRetrievedEvent -= OnHelpRequestRetrievalSucceeded;
            SocialHelpManager.AllActiveRequestRetrievalFailedEvent -= OnHelpRequestRetrievalFailed;

        }
    }
}
