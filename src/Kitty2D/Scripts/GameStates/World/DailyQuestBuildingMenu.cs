namespace Kitty.GameStates.World
{
    /// <summary>
    /// Represents the Daily Quest menu in the inbuilt in the world state
    /// </summary>
	public class DailyQuestBuildingMenu : Kitty.UI.BaseMenu
	{
        public const string ASSET_ID = "dailyquestbuildingmenu";
        
        /// <summary>
        /// Key of the single countdown this menu owns. UpdateView creates it, and Dispose destroys
        /// it.
        /// </summary>
        private const string DAILY_QUEST_COUNTDOWN_KEY = "dailyquest_countdown";
        private const string REWARD_LOC_ID = "dailyquest_description_reward";
        private const string TIMER_REMAINING_COOLDOWN_LOC_STRING = "dailyquest_description_timetonext";
        private const string TIMER_REMAINING_INPROGRESS_LOC_STRING = "dailyquest_description_timeremaining";
        private const string OFFER_ANIM_OUT_CLIP_NAME = "DailyQuests_AnimOutOffer";
        private const string HOW_TO_LOC_ID_BODY = "howtoplay_dailyquests";
        private const string HOW_TO_HEADER = "howtoplay_dailyquests_header";

        /// <summary>
        /// These must match the state names configured on systemStateController.
        /// HandeBuildingAnimationStateChange compares CurrentStateName against UISTATE_IN_PROGRESS.
        /// </summary>
        private const string UISTATE_IN_PROGRESS = "InProgress";
        private const string UISTATE_COMPLETE = "Complete";
        private const string UISTATE_COMPLETE_OFFER_ON_SALE = "CompleteOfferOnSale";
        
        // Inspector variables

        #region Inspector Fields
        /// <summary>
        /// List of task views in the menu
        /// </summary>
        [UnityEngine.SerializeField]
        [UnityEngine.Tooltip("List of task views in the menu")]
        private System.Collections.Generic.List<DailyQuestBuildingMenuTaskView> taskViews;

        /// <summary>
        /// menu animator
        /// </summary>
        [UnityEngine.SerializeField]
        [UnityEngine.Tooltip("menu animator")]
        private UnityEngine.Animation menuAnimator;

        /// <summary>
        /// Reward badge count label
        /// </summary>
        [UnityEngine.SerializeField]
        [UnityEngine.Tooltip("Reward badge count label")]
        private TMPro.TextMeshPro rewardBadgeCount;

        /// <summary>
        /// Reward texture
        /// </summary>
        [UnityEngine.SerializeField]
        [UnityEngine.Tooltip("Reward texture")]
        private Kitty.UI.UIAsyncTexture rewardTexture;

        /// <summary>
        /// Time remaining for in progress label
        /// </summary>
        [UnityEngine.SerializeField]
        [UnityEngine.Tooltip("Time remaining for in progress label")]
        private TMPro.TextMeshPro timeRemainingLabel_InProgress;

        /// <summary>
        /// Time remaining for cooldown
        /// </summary>
        [UnityEngine.SerializeField]
        [UnityEngine.Tooltip("Time remaining for cooldown")]
        private TMPro.TextMeshPro timeRemainingLabel_Cooldown;

        /// <summary>
        /// SystemState state controller
        /// </summary>
        [UnityEngine.SerializeField]
        [UnityEngine.Tooltip("SystemState state controller")]
        private Kitty.UI.State.UIStateController systemStateController;

        /// <summary>
        /// Icon for the offer
        /// </summary>
        [UnityEngine.SerializeField]
        [UnityEngine.Tooltip("Icon for the offer")]
        private Kitty.UI.UIAsyncTexture offerItemTexture;

        /// <summary>
        /// Count in the badge for the offer
        /// </summary>
        [UnityEngine.SerializeField]
        [UnityEngine.Tooltip("Count in the badge for the offer")]
        private TMPro.TextMeshPro offerItemCount;

        /// <summary>
        /// full price offer value
        /// </summary>
        [UnityEngine.SerializeField]
        [UnityEngine.Tooltip("full price offer value")]
        private TMPro.TextMeshPro offerItemFullPrice;

        /// <summary>
        /// discount price offer value
        /// </summary>
        [UnityEngine.SerializeField]
        [UnityEngine.Tooltip("discount price offer value")]
        private TMPro.TextMeshPro offerItemDiscountPrice;

        /// <summary>
        /// tokenized description of offer
        /// </summary>
        [UnityEngine.SerializeField]
        [UnityEngine.Tooltip("tokenized description of offer")]
        private TMPro.TextMeshPro offerItemDiscountDescription;

        /// <summary>
        /// confirm purchase tooltip anchor
        /// </summary>
        [UnityEngine.SerializeField]
        [UnityEngine.Tooltip("confirm purchase tooltip anchor")]
        private UnityEngine.Transform confirmPurchaseTooltipAnchor;

        /// <summary>
        /// this transform will be positioned based on camera zoom
        /// </summary>
        [UnityEngine.SerializeField]
        [UnityEngine.Tooltip("this transform will be positioned based on camera zoom")]
        private UnityEngine.Transform tasksTransformToPositionForCameraZoom;

        /// <summary>
        /// anchor minimum for positioning based on zoom
        /// </summary>
        [UnityEngine.SerializeField]
        [UnityEngine.Tooltip("anchor minimum for positioning based on zoom")]
        private UIWidget anchorMinimumForCameraZoom;

        /// <summary>
        /// anchor maximum for positioning based on zoom
        /// </summary>
        [UnityEngine.SerializeField]
        [UnityEngine.Tooltip("anchor maximum for positioning based on zoom")]
        private UIWidget anchorMaximumForCameraZoom;

        /// <summary>
        /// panel used for zoom anchors
        /// </summary>
        [UnityEngine.SerializeField]
        [UnityEngine.Tooltip("panel used for zoom anchors")]
        private UIPanel anchorPanel;

        /// <summary>
        /// offer icon tooltip reciever
        /// </summary>
        [UnityEngine.SerializeField]
        [UnityEngine.Tooltip("offer icon tooltip reciever")]
        private Kitty.UI.Tooltips.TooltipReceiver tooltipReceiver;
        #endregion // Inspector Fields

        // Private variables
        /// <summary>
        /// Task views to animate to complete
        /// </summary>
        /// <remarks>
        /// Our menu animations do not support state reconciliation very well. Because of this we need to work around
        /// data hiccups.
        /// 
        /// On a timer rollover, we animate the menu out and then reset state. If the player opens the menu quickly enough,
        /// the events that cause the tasks to animate in complete occur before the menu reset animation clip occurs. This would 
        /// cause the state to be wrong when the animation did occur to reset it.
        /// 
        /// To get around this, we store the tasks in this list when they should be animated in on a complete and we animate them in
        /// in the OnMenuShowComplete (right after animating everything in) if the menu is already open.
        /// </remarks>
		private System.Collections.Generic.List<DailyQuestBuildingMenuTaskView> taskViewsToAnimateToComplete = new System.Collections.Generic.List<DailyQuestBuildingMenuTaskView>();

        /// <summary>
        /// current timer we should updating the time remaining for
        /// </summary>
        private TMPro.TextMeshPro timerToUpdate;

        /// <summary>
        /// timer string to use, to token replace time remaining
        /// </summary>
        private string timerStringToUse;

        #region Public View API
        /// <summary>
        /// Show the menu and update the view data
        /// </summary>
        public override void Show()
        {
            // Every subscription made here is removed in Dispose. Showing twice without a Dispose
            // in between would add each handler twice to the static manager events.
            base.Show();
            
            MenuShownEvent += HandleMenuShowCompleteFromTransitionIn;
			Kitty.Managers.DailyQuestManager.DailyQuestBuildingRollOverEvent += HandleTimerRollOver;
            Kitty.Managers.DailyQuestManager.DailyQuestBuildingAnimationStateChangeEvent += HandeBuildingAnimationStateChange;
            
            tooltipReceiver.ShowTooltipEvent += OnShowTooltip;
            
            // UpdateView fills taskViewsToAnimateToComplete, which is consumed by
            // HandleMenuShowCompleteFromTransitionIn when MenuShownEvent fires.
            UpdateView();
        }

        /// <summary>
        /// Dispose of the menu and any operations/events tied to it maintained with the lifetime of the menu
        /// </summary>
        public override void Dispose()
        {
            MenuShownEvent -= HandleMenuShowCompleteFromTransitionIn;
            Kitty.Managers.DailyQuestManager.DailyQuestBuildingRollOverEvent -= HandleTimerRollOver;
            Kitty.Managers.DailyQuestManager.DailyQuestBuildingAnimationStateChangeEvent -= HandeBuildingAnimationStateChange;

            tooltipReceiver.ShowTooltipEvent -= OnShowTooltip;

            // Tear down the countdown to prevent old views getting updating anywhere and kill UI resources
            Core.CountdownController.DestroyCountdown(DAILY_QUEST_COUNTDOWN_KEY);

            // Always dispose on base
            base.Dispose();
        }
        #endregion // Public View API

        #region UI Handlers
        /// <summary>
        /// called when the player presses the button to purchase the daily quest offer
        /// </summary>
        public void OnOfferPurchaseButton()
        {
            // The offer is fetched again at press time rather than taken from what UpdateView
            // displayed. A null offer or too little premium currency makes the press do nothing.
            Kitty.Managers.DailyQuestOfferManager.Offer offer = Kitty.Managers.DailyQuestManager.GetDailyQuestOffer();

            if (offer != null && Kitty.Utils.UIUtil.PremiumCurrencyAvailable(offer.DiscountPrice) == true)
            {
                // With ConfirmGemSpend set, the purchase happens only through the tooltip's
                // confirm callback.
                if (Kitty.DataModel.PlayerModel.Instance.ConfirmGemSpend == true)
                {
                    Kitty.Managers.TooltipManager.ShowGemSpendConfirmTooltip(confirmPurchaseTooltipAnchor,
                                                                             Kitty.Managers.TooltipManager.TooltipShowSide.TOP,
                                                                             ConfirmOfferPurchase);
                }
                else
                {
                    ConfirmOfferPurchase();
                }
            }
        }

        /// <summary>
        /// called when the player presses the how to play buton
        /// </summary>
        public void OnHowToButton()
        {
            // Queues a one-button generic popup. The property container takes alternating name and
            // value arguments.
            Kitty.Managers.PopupManager.Queue.Push("generic", null, null, 
                                                   new Core.PropertyContainer("numButtons", 1,
                                                       "titleText", Kitty.Utils.LocalizationUtils.Get(HOW_TO_HEADER), 
                                                       "bodyText", Kitty.Utils.LocalizationUtils.Get(HOW_TO_LOC_ID_BODY),
                                                       "button1Text", Kitty.Utils.LocalizationUtils.Get("ok"),
                                                       "button1Style", Kitty.UI.Popup.GenericPopup.ButtonStyle.Neutral));
            
        }
        #endregion // UI Handlers

		#region Private Methods
        /// <summary>
        /// Update the view
        /// </summary>
        private void UpdateView()
        {
            // Picks one of three UI states from the system state. It then points the countdown at
            // the label and string for that state. Runs on Show and again after each reset.
            Kitty.Managers.DailyQuestManager.DailyQuestSystemOverallState systemState = Kitty.Managers.DailyQuestManager.GetSystemState();

            if (systemState.RewardCollected == true)
            {
                Kitty.Managers.DailyQuestOfferManager.Offer offer = Kitty.Managers.DailyQuestManager.GetDailyQuestOffer();
            
                if (offer == null)
                {
                    // Handle weird state where user completed the daily quests on a different device and
                    // the offers expired. Consider this unreachable except in weird debug situations.
                    systemStateController.ChangeState(UISTATE_COMPLETE);
                }
                else
                {
                    systemStateController.ChangeState(UISTATE_COMPLETE_OFFER_ON_SALE);

                    offerItemTexture.TextureAssetId = offer.ItemVO.ItemDef.IconAssetId;
                    offerItemCount.text = offer.ItemVO.Quantity.ToString();
                    offerItemFullPrice.text = offer.FullPrice.ToString();
                    offerItemDiscountPrice.text = offer.DiscountPrice.ToString();
                    // {PERCENT} is replaced with offer.Discount converted to a string with no
                    // other formatting.
                    offerItemDiscountDescription.text = Kitty.Utils.LocalizationUtils.Get(Kitty.Managers.DailyQuestManager.GetDailyQuestOfferDescription(),
                                                                                              new System.Collections.Generic.Dictionary<string, string>
				                                                                              {
					                                                                              {"{PERCENT}", offer.Discount.ToString()}
				                                                                              });
                }

                // After the reward is collected, the countdown uses the cooldown label and string.
                timerToUpdate = timeRemainingLabel_Cooldown;
                timerStringToUse = TIMER_REMAINING_COOLDOWN_LOC_STRING;
            }
            else
            {
                systemStateController.ChangeState(UISTATE_IN_PROGRESS);
                
                // Rebuilt on every in-progress refresh. Only tasks that are completed but not yet
                // collected are queued for the complete animation.
                taskViewsToAnimateToComplete = new System.Collections.Generic.List<DailyQuestBuildingMenuTaskView>();

                foreach (var taskView in taskViews)
                {
                    var taskState = Kitty.Managers.DailyQuestManager.GetTasksState(taskView.TaskType());
                    taskView.InitView(taskState);

                    if (taskState.Completed() == true && taskState.Collected == false)
                    {
                        taskViewsToAnimateToComplete.Add(taskView);
                    }
                }

                Kitty.Managers.ItemManager.ItemVO rewardVO = Kitty.Managers.DailyQuestManager.GetDailyQuestSystemReward();
                // The reward icon and count are only refreshed in the in-progress state.
                rewardBadgeCount.text = rewardVO.Quantity.ToString();
                rewardTexture.TextureAssetId = rewardVO.ItemDef.IconAssetId;
                
                timerToUpdate = timeRemainingLabel_InProgress;
                timerStringToUse = TIMER_REMAINING_INPROGRESS_LOC_STRING;
                
                // Reset the anchor positions so they can properly adjust for camera zoom
                anchorMinimumForCameraZoom.ResetAndUpdateAnchors();
                // Places the tasks between the two anchors by the normalized zoom. For example, a
                // zoom of 0.25 puts them a quarter of the way from the minimum anchor to the
                // maximum anchor.
                tasksTransformToPositionForCameraZoom.position = UnityEngine.Vector3.Lerp(anchorMinimumForCameraZoom.transform.position,
                                                                                           anchorMaximumForCameraZoom.transform.position,
                                                                                           WorldCamera.ActiveInstance.GetNormalizedZoomLevel());
            }

            // The end time is the server's now plus the rollover time left. For example, a
            // TimeRemaining of 90000 ms ends the countdown 90 s after now.
            Core.CountdownController.CreateCountdown(DAILY_QUEST_COUNTDOWN_KEY, Kitty.Managers.ServerTimestampManager.GetNow().Add(System.TimeSpan.FromMilliseconds(Kitty.Managers.DailyQuestManager.GetRolloverTimer().TimeRemaining)),
                                                     UpdateTimeRemaining);
            // Called directly once so the label is filled at once instead of waiting for the first
            // countdown tick. The key is passed as null and is not read.
            UpdateTimeRemaining(null, System.TimeSpan.FromMilliseconds(Kitty.Managers.DailyQuestManager.GetRolloverTimer().TimeRemaining));
        }

        /// <summary>
        /// Triggered when the menu does a transition in and the show animation is complete
        /// </summary>
        private void HandleMenuShowCompleteFromTransitionIn()
        {
            // Tasks queued by UpdateView play their complete animation only here, after the show
            // transition, so they are not overwritten by the menu's own reset animation.
            foreach (var taskView in taskViewsToAnimateToComplete)
            {
                taskView.AnimateToComplete();
            }
        }

        /// <summary>
        /// Countdown controller update time delegate for time remaining strings
        /// </summary>
        private void UpdateTimeRemaining(object key, System.TimeSpan timeRemaining)
        {
            // Uses timerToUpdate and timerStringToUse as last set by UpdateView. The time string
            // is built using the label's own colour.
            string timeString = Kitty.Utils.RichTextUtils.TimerString(timeRemaining, timerToUpdate.color);

            // The localized string is expected to hold the {TIME} token that receives the
            // formatted time.
            timerToUpdate.text = Kitty.Utils.LocalizationUtils.Get(timerStringToUse,
                                                                    new System.Collections.Generic.Dictionary<string, string>
                                                                    {
                                                                        {"{TIME}", timeString}
                                                                    });
        }

        /// <summary>
        /// Handle timer rollover
        /// </summary>
        private void HandleTimerRollOver()
        {
            // We use a transition out animation to evaluate tooltip closing
            MenuTransition.TransitionOut(HandleStateChangeAnimationOutComplete);

            // Player might not have the menu open at this moment so our transition in may not animate things with this list
            // Clear the list and we'll set it up from Update View later
            taskViewsToAnimateToComplete = new System.Collections.Generic.List<DailyQuestBuildingMenuTaskView>();
        }

        /// <summary>
        /// Called back by the transition out animation on a reset
        /// </summary>
        private void HandleStateChangeAnimationOutComplete()
        {
            // Reset our task views
            foreach (var taskView in taskViews)
            {
                // Every view is reset, including tasks already collected, before UpdateView
                // reinitialises them from the new data.
                taskView.ResetToIncomplete();
            }

            // system data will have been updated by now, so update our view and trigger our transition back in with any needed updates
            UpdateView();
            // Transition back in only after UpdateView, so the menu appears with the new state.
            // Tasks queued again by UpdateView wait for MenuShownEvent.
            MenuTransition.TransitionIn(null);
        }

        /// <summary>
        /// Handle a forced state change animation occuring because the player has rolled to the next day
        /// or some other outside thing is forcing everything to reset
        /// </summary>
        private void HandeBuildingAnimationStateChange(Kitty.Managers.DailyQuestManager.DailyQuestSystemOverallState systemState, bool immediate)
        {
            // All three tasks and the reward collected while the menu still shows InProgress means
            // the menu missed the change. It runs the same out, reset and in sequence as a
            // rollover.
            if (systemState.Task1Complete == true &&
                systemState.Task2Complete == true &&
                systemState.Task3Complete == true &&
                systemState.RewardCollected == true &&
                systemStateController.CurrentStateName == UISTATE_IN_PROGRESS)
            {
                // Handle a very rare weird state where the player happens to open the ui after all the tasks have been completed
                // (via a device change) and the menu never caught the changed system state.
                // 
                // This code handles that by reseting the menu to follow the reset by the building animator.
                MenuTransition.TransitionOut(HandleStateChangeAnimationOutComplete);
                // Drop any queued task animations. UpdateView rebuilds the list during the reset.
                taskViewsToAnimateToComplete = new System.Collections.Generic.List<DailyQuestBuildingMenuTaskView>();
            }
        }

        /// <summary>
        /// Actually confirm the offer purchase
        /// </summary>
        private void ConfirmOfferPurchase()
        {
            bool purchaseComplete =
                Kitty.Managers.DailyQuestManager.AttemptPurchaseOffer(offerItemTexture.transform.position);
            
            if (purchaseComplete == true)
            {
                // The offer out-clip plays only when the purchase reports success. Otherwise the
                // offer stays on screen.
                menuAnimator.Play(OFFER_ANIM_OUT_CLIP_NAME);
            }
        }
        
        /// <summary>
        /// Triggered when the player requests a tooltip for a task receiver
        /// </summary>
        private void OnShowTooltip(UnityEngine.GameObject obj)
        {
            // Uses the current offer, not the one displayed. No tooltip is shown when there is no
            // offer or no loot tooltip data for its item.
            Kitty.Managers.DailyQuestOfferManager.Offer dailyQuestOffer = Kitty.Managers.DailyQuestManager.GetDailyQuestOffer();

            if (dailyQuestOffer != null)
            {
                Core.PropertyContainer tooltipProps = Kitty.Managers.LootManager.GetTooltipDataForLoot(dailyQuestOffer.ItemVO.ItemDef.Id);

                if (tooltipProps == null)
                {
                    return;
                }

                // let the user know what this item will drop when they tap on it
                Kitty.Managers.TooltipManager.ShowTooltip(Kitty.Managers.TooltipManager.TooltipType.HEADER_BODY,
                                                          Kitty.Managers.TooltipManager.TooltipShowSide.BOTTOM,
                                                          offerItemTexture.transform,
                                                          tooltipProps);
            }
        }
		#endregion // Private Methods
	}
}
