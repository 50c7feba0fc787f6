using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Core;
using Core.AsyncTasks;
using Core.Extensions;
using UnityEngine;
using Kitty.AsyncTasks;
using Kitty.DataModel;
using Kitty.GameStates.World.Buildings;
using Kitty.Managers;
using Kitty.Misc;
using Kitty.Social.Competitions;
using Kitty.Social.Contacts;
using Kitty.Tracking;
using Kitty.UI.Toaster;
using Kitty.Utils;
using Lang = Kitty.Utils.LocalizationUtils;

namespace Kitty.GameStates.World.Actions
{
    /// <summary>
    /// Default state we enter when entering the world
    /// </summary>
    public class IdleAction : BaseAction
    {
        // Flag for whether this is the first time loading into the game.
        public static bool IsFirstTimeEnteringTheWorld = true;
        /// <summary>
        /// Set elsewhere; TryTriggerCRM reads it and clears it once map messages have been queued.
        /// </summary>
        public static bool HasEnteredTheWorld = false;

        private bool runQueuedActions = false;           // Flag for whether to run queued actions or not.
        private float previousZoomLevel = 0.0f;          // Camera zoom level
        private bool crmRun = false;

        #region Public Methods

        public override void OnEnter()
        {
            handlesWorldDrag = true;
            handlesWorldZoom = true;
            handlesPlaceableSelection = true;
            handlesBuildingSelection = true;
            handlesWorldInteractables = true;
            handlesCellSelection = true;
            handlesKittenSelection = true;
            handlesCharacterSelection = true;

            base.OnEnter();

            // Show idle game buttons
            Owner.Container.ShowButtons();
            Owner.Container.ShowQuestLog();

            // Initiate queued actions
            runQueuedActions = true;
            // At most one of these runs per entry, in this order: queued actions first, then CRM
            // messages, then an idle customer message.
            TryProcessEnterStateActions();

            // Subscribed here and in Resume, unsubscribed in Suspend and OnExit, so each active
            // period holds one subscription.
            SocialHelpManager.UsersCompletedRequestsRetrievedEvent += OnReceivedCompletedHelpRequests;
            SocialHelpManager.RetrieveUsersCompletedRequests();

            // listen for new kitten added events
            GlobalEventDispatcher.Subscribe("NEW_KITTEN_ADDED", this);

            TryShowCompHelpRequestToaster();
        }

        public override void HandleEvent(string eventType, object eventData)
        {
            base.HandleEvent(eventType, eventData);

            switch (eventType)
            {
                case "NEW_KITTEN_ADDED":
                    string kittenId = eventData as string;
                    // make sure there is a kitten waiting for us
                    if (!string.IsNullOrEmpty(kittenId))
                    {
                        var kitten = KittenManager.GetKitten(kittenId);

                        // only continue if the kitten was found
                        if (kitten != null)
                        {
                            StateMachine.PushState(new ManageKittenDescriptionAction(kitten), null);
                        }
                    }
                    break;
            }
        }

        public override void Resume()
        {
            base.Resume();

            Owner.Container.ShowButtons();
            Owner.Container.ShowQuestLog();

            // If we're resuming from killing another state don't zoom the camera out.
            if (Owner.ActionStateMachine.LastStateType != typeof(DragCameraAction) &&
                Owner.ActionStateMachine.LastStateType != typeof(IntroAction) &&
                Owner.ActionStateMachine.LastStateType != typeof(CommandChainExecutionAction))
            {
                // previousZoomLevel is saved in Suspend.
                WorldCamera.ActiveInstance.SetCameraDistance(previousZoomLevel, WorldCamera.ActiveInstance.MaxFocusTweenDuration);
            }

            // Continue running actions
            runQueuedActions = true;
            TryProcessEnterStateActions();

            SocialHelpManager.UsersCompletedRequestsRetrievedEvent += OnReceivedCompletedHelpRequests;

            // listen for new kitten added events
            GlobalEventDispatcher.Subscribe("NEW_KITTEN_ADDED", this);

            TryShowCompHelpRequestToaster();
        }

        public override void Suspend()
        {
            base.Suspend();

            // Save zoom level
            previousZoomLevel = WorldCamera.ActiveInstance.Distance;

            // Stop any actions from running
            runQueuedActions = false;
            MonoBehaviourProxy.Instance.StopCoroutine(RunQueuedActions());

            // These unsubscriptions mirror the subscriptions made in Resume.
            SocialHelpManager.UsersCompletedRequestsRetrievedEvent -= OnReceivedCompletedHelpRequests;
            GlobalEventDispatcher.Unsubscribe("NEW_KITTEN_ADDED", this);
        }

        public override void OnExit()
        {
            base.OnExit();

            // Stop running queued actions
            runQueuedActions = false;
            MonoBehaviourProxy.Instance.StopCoroutine(RunQueuedActions());

            SocialHelpManager.UsersCompletedRequestsRetrievedEvent -= OnReceivedCompletedHelpRequests;

            GlobalEventDispatcher.Unsubscribe("NEW_KITTEN_ADDED", this);
        }

        /// <summary>
        /// Try to run available actions that were queued from other states like the Shop State.
        /// </summary>
        /// <returns>True if actions successfully run, False otherwise.</returns>
        public bool TryRunQueuedActions()
        {
            // Run actions if we have any
            if (HasQueuedActions())
            {
                MonoBehaviourProxy.Instance.StartCoroutine(RunQueuedActions());
                return true;
            }

            return false;
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Do we have queued actions ready to run?
        /// </summary>
        /// <returns>True if we have actions waiting in the queue, False otherwise.</returns>
        private bool HasQueuedActions()
        {
            // Once runQueuedActions is false, a non-empty queue is also reported as having nothing
            // to run.
            return Owner.QueuedActions.Count > 0 &&
                   runQueuedActions;
        }

        /// <summary>
        /// Run all the actions in the queue
        /// </summary>
        private IEnumerator RunQueuedActions()
        {
            // Prevent queued actions from running if this state has been destroyed
            var idleState = (WorldState)KittyGameStateController.Instance.CurrentState;
            if (idleState != null)
            {
                // Wait before showing any queued popups since some of our states also use queued popups and we don't want to interrupt.
                yield return new WaitForEndOfFrame();

                // Run actions while we can
                while (Owner.QueuedActions.Count > 0 && runQueuedActions)
                {
                    // Dequeue the next action
                    var queueItem = Owner.QueuedActions.First.Value;
                    // The item is removed before it is pushed, so it never runs twice.
                    Owner.QueuedActions.RemoveFirst();

                    // Run the action
                    Owner.ActionStateMachine.PushState(queueItem.Action, queueItem.PropertyContainer);
                }

                // If we've exited from the while loop for another reason than the action queue is empty we need to give that
                // state a chance to finish before trying to process our actions queue again.
                if (runQueuedActions)
                {
                    // Start checking for queued actions again
                    MonoBehaviourProxy.Instance.StartCoroutine(RunQueuedActions());
                }
            }
        }

        private bool TryTriggerCRM()
        {
            // CRM runs at most once per IdleAction instance.
            if (crmRun)
                return false;

            crmRun = true;
            AsyncTaskChain crmTasks = new AsyncTaskChain();

            // Make CRM call for game launch
            if (IsFirstTimeEnteringTheWorld)
            {
                crmTasks.AddTask(new HandleCRMTask("game_launch"));
                // This flag is static, so the game_launch message is sent once per process and not
                // once per entry into the world.
                IsFirstTimeEnteringTheWorld = false;
            }

            // Check if we have new map unlock messages
            if (HasEnteredTheWorld)
            {
                crmTasks.AddTask(new HandleCRMTask("map_sale"));
                crmTasks.AddTask(new HandleCRMTask("map_ready"));
                HasEnteredTheWorld = false;
            }

            // Start it if it's got stuff
            if (crmTasks.Tasks.Count > 0)
            {
                crmTasks.StartTask();
                return true;
            }

            return false;
        }

        private void TryTriggerCM()
        {
            // Do this delayed to give any queued actions like modal dialogs a chance to run first
            MonoBehaviourProxy.Instance.StartCoroutine(DelayedTriggerCM());
        }

        private IEnumerator DelayedTriggerCM()
        {
            // Wait a frame before showing
            yield return new WaitForEndOfFrame();

            CustomerMessageModel messageToPlay = CustomerMessagingManager.GetActiveMessageModel("game-idle");
            if (messageToPlay == null)
                yield break;
            
            PropertyContainer stateData = new PropertyContainer();
            stateData.Add("asset-id", messageToPlay.Def.ViewId);
            stateData.AddRange(messageToPlay.Def.ViewParams);

            var menuAction = new ShowMenuAction();
            // The message counts as viewed only when the menu completes successfully.
            menuAction.OnCompleteSuccess += () => CustomerMessagingManager.MarkMessageAsViewed(messageToPlay);
            Owner.ActionStateMachine.PushState(menuAction, stateData);
        }

        private void TryProcessEnterStateActions()
        {
            // Try processing queued world actions.
            if (TryRunQueuedActions())
                return;

            // Try doing a CRM run
            if (TryTriggerCRM())
                return;

            // Try showing an idle game rolled message
            TryTriggerCM();
        }
        #endregion

        public override bool TryHandleTouch(InputManager.InputEventInfo inputEventInfo)
        {
            Ray ray = WorldCamera.ActiveInstance.Camera.ScreenPointToRay(inputEventInfo.Position);

            RaycastHit raycastHit;
            if (Physics.Raycast(ray, out raycastHit))
            {
                // Walks up the parents, so a collider on a child object still finds a popup placed
                // on an ancestor.
                for (Transform currentTransform = raycastHit.transform; currentTransform != null; currentTransform = currentTransform.parent)
                {
                    var singleClickPopup = currentTransform.GetComponent<SingleClickPopup>();
                    if (singleClickPopup != null)
                    {
                        PropertyContainer popupContainer = new PropertyContainer(new object[] {
                            "numButtons", 1,
                            "titleText", singleClickPopup.TitleText,
                            "bodyText", singleClickPopup.BodyText,
                            "button1Text", LocalizationUtils.Get("ok"),
                        });
                        PopupManager.Queue.Push("generic", null, null, popupContainer, string.Empty);
                        return true;
                    }
                }
            }

            return false;
        }

        void OnReceivedCompletedHelpRequests(List<SocialHelpManager.SocialHelpRequestEntry> entries)
        {
            if (entries == null)
                return;

            foreach (var entry in entries)
            {
                var actionTrackPath = ActionTracker.ConstructPath(entry.RequestId, "social-help-completed-request-seen");
                // A non-zero track count per request id serves as the "already seen" flag.
                bool hasSeen = ActionTracker.GetTrackCount(actionTrackPath) != 0;
                if (!hasSeen)
                {
                    var helperContact = new Contact(entry.HelperUserId, BackingNetwork.Unknown);

                    // Get the contact info from the server
                    var infoRequest = ContactsManager.CreateGetContactInfoRequest(new[] { helperContact }, false);
                    infoRequest.TaskCompleted += obj =>
                    {
                        if (infoRequest.Results != null)
                        {
                            // Enforce 1 contact of any kind
                            var helpers = infoRequest.Results.Keys.ToList();
                            if (helpers.Count > 0)
                            {
                                // Only the first returned contact is used.
                                helperContact = helpers[0];
                                if (helperContact.Info != null)
                                {
                                    // Show notification
                                    var toasterData = new PropertyContainer();
                                    toasterData.Add("help-entry", entry);
                                    toasterData.Add("helper_contact", helperContact);
                                    toasterData.Add("on_tap_callback", (Action<string>)OnSocialHelpCompleteToasterClicked);
                                    ToasterManager.Instance.ShowToaster(ToasterTypes.SOCIAL_HELP_COMPLETED, toasterData);

                                    // Mark as notified
                                    ActionTracker.Track(actionTrackPath);
                                }
                            }
                        }
                    };
                        
                    infoRequest.StartTask();
                }
            }
        }

        private void TryShowCompHelpRequestToaster()
        {
            #region Show Comps

            var compDataManager = CompetitionDataManager.Instance;
            if (compDataManager == null || compDataManager.IsLoaded == false)
                return;

            if (compDataManager.TaskAwaitingHelpAcknowledgement())
            {
                var startedTask = compDataManager.StartedTask;

                // The toaster is marked as shown before the contact request runs, so it is offered
                // once per task even if the request fails.
                if (SocialHelpCompleteToaster.HasShownToasterForEntry(startedTask.Id))
                    return;

                SocialHelpCompleteToaster.MarkToasterAsShown(startedTask.Id);

                string helperId = startedTask.BucketStates[startedTask.HelpBucket].FilledBy;

                // Get the contact
                var contact = ContactsManager.GetContactById(helperId);
                var contactInfoTask = ContactsManager.CreateGetContactInfoRequest(new[] { contact }, false);
                contactInfoTask.TaskCompleted += x =>
                    {
                        // Show toaster
                        PropertyContainer toasterData = new PropertyContainer();
                        toasterData.Add("help-entry", compDataManager.CreateHelpEntryFromTask(ServerIdentityManager.ClientIdentity, startedTask));
                        // Read again after the request, so the toaster gets the contact as updated
                        // by it.
                        toasterData.Add("helper_contact", ContactsManager.GetContactById(helperId));
                        toasterData.Add("on_tap_callback", (Action<string>)OnSocialHelpCompleteToasterClicked);
                        ToasterManager.Instance.ShowToaster(ToasterTypes.SOCIAL_HELP_COMPLETED, toasterData);
                    };
                contactInfoTask.StartTask();
            }
            #endregion
        }

        private void OnSocialHelpCompleteToasterClicked(string helpType)
        {
            var helpBuilding = SocialHelpManager.GetHelpBuilding(helpType);
            if (helpBuilding != null)
            {
                Vector3 focusPosition = helpBuilding.gameObject.transform.position;
                WorldCamera.ActiveInstance.FocusOnTarget(focusPosition, WorldCamera.ActiveInstance.IntroEndDist);
            }
        }
    }
}
