/*
 * Drives the task tab of a club competition screen by picking a named view state from competition
 * data and filling the task content for it. Init stores the view holder, Show registers panels,
 * subscribes to dispatcher events and draws the view, and Hide undoes those steps; Show needs Init
 * first. UpdateView is the central refresh: it plays a fail animation for an expired task, turns
 * in a completed task, or chooses a state for the content's state controller. Dispatcher events
 * reach HandleEvent, which opens popups or starts, fills and aborts tasks, and most of those paths
 * end by calling UpdateView again from a completion callback. One named countdown serves both the
 * task cooldown and the wait for the next competition, and readyToTurnIn with
 * taskProgressAnimsRunning holds turn-in back until crate fill animations have finished.
 */
using System;
using System.Collections.Generic;
using Kitty.Analytics;
using Kitty.GameStates.World;
using Kitty.GameStates.World.Doobers;
using Kitty.Managers;
using Kitty.Social.Competitions;
using Kitty.UI.Popup;
using Kitty.Utils;
using Core;
using UnityEngine;

namespace Kitty.Social
{
    public class CompetitionTaskUC : ICompetitionUC, IEventHandler
    {
        /// <summary>
        /// Key of the only countdown this class owns; CreateTimer and Hide destroy it by this key
        /// before it is replaced or abandoned, so at most one runs at a time.
        /// </summary>
        private const string TASK_UC_TIMER = "TASK_UC_TIMER";
        /// <summary>
        /// Shared by the popup-shown and popup-clicked analytics events in ShowGetNewTaskPopup so
        /// the two records carry the same identifier.
        /// </summary>
        private const string CLUB_COMP_REFRESH_TASK_POPUP_CD = "Guild event new tasks";

        private CompetitionVH competitionVH;
        private TaskContentVH taskContent;

        /// <summary>
        /// Number of crate fill animations still playing; HandleCrateFillVisuals raises it before
        /// an animation and lowers it when the animation ends, and both the turn-in in UpdateView
        /// and the abort popup wait for it to reach zero.
        /// </summary>
        private int taskProgressAnimsRunning;

        // A bucket has been filled and we're waiting for the VH to tell us we're turn in ready
        //
        private bool readyToTurnIn;

        public CompetitionTaskUC()
        { }

        /// <summary>
        /// Must run before Show, which reads the task content from the stored view holder.
        /// </summary>
        public void Init(CompetitionVH competitionVH)
        {
            this.competitionVH = competitionVH;
        }
        
        /// <summary>
        /// Only unregisters panels if Show has assigned the content; event subscriptions and the
        /// countdown are released by Hide, not here.
        /// </summary>
        public void Dispose()
        {
            if (taskContent != null)
            {
                taskContent.UnregisterPanels();
            }

            competitionVH = null;
        }

        public void Show()
        {
            // The content must be assigned before any subscription below, because every event
            // handler and UpdateView work through it.
            taskContent = competitionVH.TaskContent;
            taskContent.RegisterPanels();

            // Both turn-in guards start clear on each showing, so a counter or flag left from an
            // earlier showing cannot block or trigger turn-in.
            taskProgressAnimsRunning = 0;
            readyToTurnIn = false;

            GlobalEventDispatcher.Subscribe("CLAN_COMP_ON_TASK_SELECT_PRESSED", this, true);
            GlobalEventDispatcher.Subscribe("CLAN_COMP_GET_NEW_TASK", this, true);
            GlobalEventDispatcher.Subscribe("CLAN_COMP_BUCKET_PRESSED", this, true);
            GlobalEventDispatcher.Subscribe("CLAN_COMP_TASK_TURN_IN_READY", this, true);
            GlobalEventDispatcher.Subscribe("CLAN_COMP_TRASH_PRESSED", this, true);
            GlobalEventDispatcher.Subscribe("CLAN_COMP_GET_TASK_NOW_PRESSED", this, true);
            GlobalEventDispatcher.Subscribe("CLAN_COMP_CURRENT_TASK_EXPIRED", this, true);
            GlobalEventDispatcher.Subscribe("CLAN_COMP_PREVIEW_NEXT_TASK_PRESSED", this, true);
            GlobalEventDispatcher.Subscribe("CLAN_COMP_GO_TO_SETTINGS_PRESSED", this, true);
            GlobalEventDispatcher.Subscribe("CLAN_COMP_OPT_OUT_STATE_CHANGE", this, true);
            GlobalEventDispatcher.Subscribe("CLAN_COMP_SHOW_ITEM_TOOL_TIP", this, true);
            
            taskContent.TaskPreviewTooltipReceiver.ShowTooltipEvent += OnShowTaskPreviewTooltip;

            competitionVH.SetActiveContent(taskContent.gameObject);

            // Resetting the controller before UpdateView means the state comparison in UpdateView
            // is made against the reset state, not a state left from a previous showing.
            taskContent.stateController.Reset();

            UpdateView();
        }

        public void Hide()
        {
            // Hide is a no-op if Show never ran, since there is then nothing registered to
            // release.
            if (taskContent == null)
            {
                return;
            }

            taskContent.UnregisterPanels();

            // The countdown's completion callback calls UpdateView, and UpdateView only bails out
            // when the content is null, which Hide does not clear; destroying the timer keeps a
            // hidden tab from refreshing itself.
            if (CountdownController.IsCountdownActive(TASK_UC_TIMER))
            {
                CountdownController.DestroyCountdown(TASK_UC_TIMER);
            }

            taskContent.TaskPreviewTooltipReceiver.ShowTooltipEvent -= OnShowTaskPreviewTooltip;
            
            // Unsubscribes the same events Show subscribed, in reverse order.
            GlobalEventDispatcher.Unsubscribe("CLAN_COMP_SHOW_ITEM_TOOL_TIP", this);
            GlobalEventDispatcher.Unsubscribe("CLAN_COMP_OPT_OUT_STATE_CHANGE", this);
            GlobalEventDispatcher.Unsubscribe("CLAN_COMP_GO_TO_SETTINGS_PRESSED", this);
            GlobalEventDispatcher.Unsubscribe("CLAN_COMP_PREVIEW_NEXT_TASK_PRESSED", this);
            GlobalEventDispatcher.Unsubscribe("CLAN_COMP_CURRENT_TASK_EXPIRED", this);
            GlobalEventDispatcher.Unsubscribe("CLAN_COMP_GET_TASK_NOW_PRESSED", this);
            GlobalEventDispatcher.Unsubscribe("CLAN_COMP_TRASH_PRESSED", this);
            GlobalEventDispatcher.Unsubscribe("CLAN_COMP_TASK_TURN_IN_READY", this);
            GlobalEventDispatcher.Unsubscribe("CLAN_COMP_BUCKET_PRESSED", this);
            GlobalEventDispatcher.Unsubscribe("CLAN_COMP_GET_NEW_TASK", this);
            GlobalEventDispatcher.Unsubscribe("CLAN_COMP_ON_TASK_SELECT_PRESSED", this);

            competitionVH.SetActiveContent(null);
            // Popups opened from this tab are closed with it.
            PopupManager.Queue.CloseAllPopups();
        }

        public void Update()
        { }

        public void UpdateView()
        {
            if (taskContent == null)
            {
                return;
            }

            // Every refresh starts with no queued popups; the bonus popup pushed later in this
            // same call is added after this close and therefore survives it.
            PopupManager.Queue.CloseAllPopups();

            var data = CompetitionDataManager.Instance;
            // Drops the one-shot OnLoaded subscription that CreateTimer adds while data is
            // loading; removing a handler that is not attached has no effect, so this is harmless
            // on ordinary calls.
            data.OnLoaded -= this.UpdateView;

            // Set only when a started task is shown, telling UpdateTaskView to draw task progress.
            bool taskProgress = false;
            
            // Show notification updates

            WorldUI.Instance.SocialRegion.CompNotifUI.UpdateView();
            
            // The fail sequence only plays while the controller holds a named state, meaning some
            // content is already on screen; the tasks are aborted only after the fail animation
            // ends, and the abort's callback refreshes the view again.
            if (data.StartedTaskIsExpired && 
                !string.IsNullOrEmpty(taskContent.stateController.CurrentStateName))
            {
                competitionVH.Tooltip.Hide();

                taskContent.TaskFailAC.Play("UI_GuildComp_TaskFinish_Fail", () =>
                {
                    taskContent.TaskFailAC.Play("UI_GuildComp_TaskFinish_Fail_TransOut", null);
                    data.AbortTasks(this.UpdateView);
                });
            }
            else if (data.StartedTaskIsComplete && this.readyToTurnIn)
            {
                // If help still awaits acknowledgement or fill animations are running, this call
                // does nothing; the animation completion in HandleCrateFillVisuals calls
                // UpdateView again and retries once the counter reaches zero.
                if (!data.TaskAwaitingHelpAcknowledgement() &&
                    this.taskProgressAnimsRunning == 0)
                {
                    // With no active task renderer the trophy doober starts from the world origin.
                    var source = Vector3.zero;

                    if (taskContent.ActiveTaskRenderer != null)
                    {
                        source = taskContent.ActiveTaskRenderer.PointDooberStart.position;
                    }

                    DooberManager.Instance.AddTweeningDoober(new DooberParams
                    {
                        Icon = "Icon_GuildComp_Trophy",
                        StartPosUIWorldSpace = source,
                        Receiver = competitionVH.DooberReceiver
                    });

                    // Completion is sent without a callback; the refresh waits for the win
                    // animation instead.
                    data.CompleteTask(null);

                    taskContent.TaskWinAC.Play("UI_GuildComp_TaskFinish_Win", () =>
                    {
                        taskContent.TaskWinAC.Play("UI_GuildComp_TaskFinish_Win_TransOut", null);
                        // The flag is cleared before the refresh so the next UpdateView does not
                        // enter the turn-in branch again for the same task.
                        this.readyToTurnIn = false;
                        this.UpdateView();
                    });
                }
            }
            else
            {
                // Picks a state name for the controller; for example, on competition day with a
                // started non-bonus turn-in task and ClientTasksRemaining of 0, the state is
                // TurnInTaskFinal, while with no task, no cooldown and 1 remaining it is
                // SelectTaskFinal.
                var task = data.StartedTask;

                int tasksRemaining = data.ClientTasksRemaining;
                bool showFtue = false;
                string state;
                if (data.CompetitionStarted)
                {
                    // Comp day
                    if (data.CompetitionEnded)
                    {
                        state = "CompetitionEnded";
                    }
                    else if (!data.IsClientParticipating)
                    {
                        // A client who is not participating sees OptedOut if they opted out,
                        // otherwise MissedStart.
                        state = data.IsClientOptedOut
                            ? "OptedOut"
                            : "MissedStart";
                    }
                    else if (task != null)
                    {
                        taskProgress = true;

                        var taskDef = ClanDataManager.GetTaskDef(task.DefId);
                        bool isBonusTask = taskDef.Difficulty == TaskDifficulty.Bonus;
                        // A task counts as final when ClientTasksRemaining is exactly 0; a bonus
                        // task uses the Bonus states whatever the remaining count.
                        bool isFinalTask = tasksRemaining == 0;

                        if (taskDef.Type == TaskType.TurnIn)
                        {
                            state = isBonusTask
                                ? "BonusTurnInTask"
                                : (!isFinalTask
                                    ? "TurnInTask"
                                    : "TurnInTaskFinal");
                        }
                        else
                        {
                            state = isBonusTask
                                ? "BonusNonTurnInTask"
                                : (!isFinalTask
                                    ? "NonTurnInTask"
                                    : "NonTurnInTaskFinal");
                        }
                    }
                    else if (data.PlayerOnTaskCooldown)
                    {
                        state = "Cooldown";
                    }
                    else if (tasksRemaining <= 0)
                    {
                        // With no tasks left, the player moves from unlocking the bonus, to
                        // playing it, to fully complete.
                        if (!data.BonusTaskUnlocked)
                        {
                            state = "TasksCompleteUnlockBonus";
                        }
                        else if (!data.BonusTaskComplete)
                        {
                            // The bonus popup starts the bonus task however it is dismissed; the
                            // state is set to None so the content shows nothing until the refresh
                            // after StartBonusTask.
                            ShowBonusPopup(() => data.StartBonusTask(this.UpdateView));
                            state = "None";
                        }
                        else
                        {
                            state = "TasksComplete";
                        }
                    }
                    else if (tasksRemaining == 1)
                    {
                        state = "SelectTaskFinal";
                    }
                    else // fallback
                    {
                        state = "SelectTask";
                        // Show more tasks ftue on comp day
                        showFtue = data.TotalTasksTaken == 0;
                    }
                }
                else if (data.CompetitionReady)
                {
                    // Start timer and wait for comp day
                    if (data.IsClientOptedOut)
                    {
                        state = "OptedOut";
                    }
                    else if (data.PlayerOnTaskCooldown)
                    {
                        state = "Cooldown";
                    }
                    else
                    {
                        // Before competition day, a client who has not opted out and is not on
                        // cooldown can already pick tasks, and the prompt is always shown.
                        state = "SelectTask";
                        // Show more tasks ftue before comp day
                        showFtue = true;
                    }
                }
                else
                {
                    // Show countdown while there is a time inbetween competitions
                    state = "CompetitionEnded";
                }

                string currentState = taskContent.stateController.CurrentStateName;
                // A changed state transitions the old view out and draws the new one animated in;
                // an unchanged state is redrawn in place without the entry animation.
                if (currentState != state)
                {
                    TransitionOutTaskView(currentState, () =>
                    {
                        UpdateTaskView(state, task, taskProgress, true, data.TimeUntilCompetitionEnd);
                    });
                }
                else
                {
                    UpdateTaskView(state, task, taskProgress, false, data.TimeUntilCompetitionEnd);
                }

                if (showFtue)
                {
                    // Runs after the view update has been started, even when the transition out is
                    // still playing.
                    competitionVH.RaceStart.Show("RaceStart");
                }
            }
        }

        /// <summary>
        /// Switches the controller to the state, then fills the content for it; states not listed
        /// here, such as OptedOut, MissedStart, TasksComplete or None, only switch the controller.
        /// </summary>
        private void UpdateTaskView(string state, Task startedTask, bool taskProgress, bool animateIn, TimeSpan compTimeLeft)
        {
            var data = CompetitionDataManager.Instance;
            taskContent.stateController.ChangeState(state);

            if (taskProgress)
            {
                // The league definition is looked up by the client's league id, and the help
                // acknowledgement flag is passed so the content can reflect whether help was
                // acknowledged.
                taskContent.UpdateTaskProgress(
                    startedTask,
                    data.TaskProgress,
                    data.ClientTasksRemaining,
                    ClanDataManager.LeagueDefs[data.ClientLeagueId],
                    animateIn,
                    compTimeLeft,
                    data.State.TaskHelpAcknowledged);
            }
            else if (state == "SelectTask" || state == "SelectTaskFinal")
            {
                // The new-choices animation is started before the choices are filled in, with an
                // empty completion.
                taskContent.selectableAnimator.Play("UI_GuildComp_Task_AllNew", () => { });
                
                // select task
                taskContent.UpdateAvailableTasks(
                    data.GetTaskChoices(),
                    data.ClientTasksRemaining,
                    ClanDataManager.LeagueDefs[data.ClientLeagueId],
                    data.CompetitionStarted,
                    compTimeLeft);
            }
            else if (state == "Cooldown")
            {
                taskContent.UpdateForCooldown(
                    data.SkipCooldownCost,
                    data.ClientTasksRemaining,
                    ClanDataManager.LeagueDefs[data.ClientLeagueId],
                    data.CompetitionStarted);
                // Each tick calls UpdateCooldownTimer; when the cooldown end is reached the
                // countdown calls UpdateView, which then chooses a state other than Cooldown if
                // the cooldown is over.
                CreateTimer(data.State.TaskCooldown, taskContent.UpdateCooldownTimer);
            }
            else if (state == "CompetitionEnded")
            {
                // Counts down to the next competition start; reaching it triggers UpdateView,
                // which chooses the next state.
                CreateTimer(data.NextCompetitionStartTime, taskContent.UpdateCompetitionEnded);
            }
        }

        private void TransitionOutTaskView(string previousState, Action onComplete)
        {
            // Only task progress states have an exit animation; for any other state the
            // continuation runs at once, inside this call.
            if (TaskContentStates.IsTaskProgress(previousState))
            {
                taskContent.TransitionOut(onComplete);
            }
            else
            {
                onComplete();
            }
        }

        /// <summary>
        /// Redirects any tab click to tab 0, whatever tabIndex is, and returns true when the click
        /// is rejected with a message; false lets the caller proceed.
        /// </summary>
        public bool HandlesTabClick(int tabIndex, ref int targetTab)
        {
            int currentTab = competitionVH.TabContainer.CurrentTab;
            targetTab = 0;
            
            // Return if already on desired tab
            if (currentTab == targetTab)
            {
                // Already on tab 0, so there is nothing to redirect or reject.
                return false;
            }

            // Show rejection message when comp day has ended or when tasks aren't ready.
            var data = CompetitionDataManager.Instance;
            // Rejects when the content shows CompetitionEnded, or when the competition is ready
            // but has not started yet.
            if (taskContent.stateController.CurrentStateName == "CompetitionEnded" ||
                (!data.CompetitionStarted && data.CompetitionReady))
            {
                // Stays empty when the competition is ready and the client is opted out according
                // to ClanDataManager, so the rejection is shown with no text.
                string rejectMessage = string.Empty;
            
                if (data.CompetitionReady)
                {
                    // Tasks not ready, either opted out, can't take a task, or comp day hasn't started
                    if (!ClanDataManager.IsClientOptedOut)
                    {
                        rejectMessage = LocalizationUtils.Get("clan-comp-select-task-cta");
                    }
                }
                else
                {
                    // Task are not available, wait for comp day
                    rejectMessage = LocalizationUtils.Get("clan-comp-wait-for-comp");
                }
                
                competitionVH.ShowTabClickRejectedMessage(rejectMessage, currentTab);
                return true;
            }
            
            return false;
        }

        // This timer will either lead to the cooldown being complete when comp day is active
        // or it will lead to the comp day countdown for the next competition
        private void CreateTimer(DateTime endTime, CountdownController.UpdateTimeDelegate onUpdate)
        {
            // Replacing any running countdown keeps only one active, so switching from cooldown to
            // the competition countdown cannot leave both ticking.
            if (CountdownController.IsCountdownActive(TASK_UC_TIMER))
            {
                CountdownController.DestroyCountdown(TASK_UC_TIMER);
            }
            
            if (endTime >= ServerTimestampManager.Now)
            {
                CountdownController.CreateCountdown(
                    TASK_UC_TIMER,
                    endTime,
                    onUpdate,
                    (object obj) =>
                    {
                        UpdateView();
                    }
                );
            }
            else
            {
                var data = CompetitionDataManager.Instance;

                if (data.IsLoading)
                {
                    data.OnLoaded += UpdateView;
                }
            }
        }

        private void ShowBonusPopup(Action onClose)
        {
            // Both callback arguments run onClose, so the bonus task starts through either path
            // the popup takes.
            PopupManager.Queue.Push("clancompbonusstart", (x) => { onClose(); }, (x) => { onClose(); }, null, string.Empty);
        }

        private void ShowAbortTaskPopup()
        {
            var data = CompetitionDataManager.Instance;
            // There is nothing to abort without a started task.
            if (data == null || data.StartedTask == null)
            {
                return;
            }
            // No abort prompt while crate animations play, since their completion callbacks still
            // read the started task.
            if (taskProgressAnimsRunning > 0)
            {
                return;
            }
            PopupManager.Queue.Push("generic", null,
                (x) =>
                {
                    // Aborting is asynchronous; the view refreshes in the abort's completion
                    // callback.
                    CompetitionDataManager.Instance.AbortTasks(this.UpdateView);
                }, 
                new PropertyContainer(new object[] {
                    "numButtons",  2,
                    "titleText",   LocalizationUtils.Get("clan-comp-trash-task-header2"),
                    "bodyText",    LocalizationUtils.Get("clan-comp-trash-task-body2"),
                    "button1Text", LocalizationUtils.Get("no"),
                    "button1Style", GenericPopup.ButtonStyle.Neutral,
                    "button2Text", LocalizationUtils.Get("yes"),
                    "button2Style", GenericPopup.ButtonStyle.Positive
                }), string.Empty);
        }

        private void ShowGetNewTaskPopup()
        {
            // The shown event is tracked before the popup is queued, whether or not the player
            // confirms.
            AnalyticsManager.TrackEvent(new AppPopupShowedTracking(CLUB_COMP_REFRESH_TASK_POPUP_CD, string.Empty));
            
            PopupManager.Queue.Push("generic", null,
                (x) =>
                {
                    // TrashTasks takes no callback, so the view is refreshed right after it,
                    // within the same confirm callback.
                    CompetitionDataManager.Instance.TrashTasks();
                    UpdateView();
                    AnalyticsManager.TrackEvent(new AppPopupClickedTracking(CLUB_COMP_REFRESH_TASK_POPUP_CD, "yes"));
                }, 
                new PropertyContainer(new object[] {
                    "numButtons",  2,
                    "titleText",   LocalizationUtils.Get("clan-comp-new-task-header"),
                    "bodyText",    LocalizationUtils.Get("clan-comp-new-task-body"),
                    "button1Text", LocalizationUtils.Get("no"),
                    "button1Style", GenericPopup.ButtonStyle.Neutral,
                    "button2Text", LocalizationUtils.Get("yes"),
                    "button2Style", GenericPopup.ButtonStyle.Positive
                }), string.Empty);
        }

        private void ShowTaskCooldownBuyThrough()
        {
            long cost = CompetitionDataManager.Instance.SkipCooldownCost;
            // If the player cannot afford the skip, nothing happens here.
            if (UIUtil.PremiumCurrencyAvailable(cost))
            {
                BuyThroughTaskCooldown();
            }
        }

        private void BuyThroughTaskCooldown()
        {
            // The same skip cost, cast to int, is used for both the tracking record and the
            // currency consumed.
            var tracking = new ItemBuyTracking(
                "Rush new task",
                1,
                Kitty.DataModel.CurrencyType.AnalyticsConsts["premium"],
                (int)CompetitionDataManager.Instance.SkipCooldownCost,
                "Guild event");
            
            Kitty.DataModel.PlayerModel.Instance
                .CurrencyConsume("premium", (int) CompetitionDataManager.Instance.SkipCooldownCost, tracking)
                .Apply();
            
            // Setting the cooldown end to the current server time makes the cooldown count as
            // over, so the refresh below moves the view out of the Cooldown state.
            CompetitionDataManager.Instance.State.TaskCooldown = ServerTimestampManager.Now;
            
            this.UpdateView();
        }

        public void HandleEvent(string eventType, object eventData)
        {
            switch (eventType)
            {
                // Presses a task to select it
                case "CLAN_COMP_ON_TASK_SELECT_PRESSED":
                    // Only a task that is one of the stored choices is started; its index picks
                    // the matching select animation, and the task starts once that animation ends,
                    // with UpdateView as the start's completion.
                    var selectedTask = (Task) eventData;
                    if (selectedTask != null)
                    {
                        int selectedIndex = ObjectUtils.IndexOf(CompetitionDataManager.Instance.State.TaskChoices, selectedTask);
                        if (selectedIndex != -1)
                        {
                            var taskChoiceAnim = taskContent.selectableAnimator.GetTaskSelectAnim(selectedIndex);
                            taskContent.selectableAnimator.Play(taskChoiceAnim, () =>
                            {
                                CompetitionDataManager.Instance.StartTask(selectedTask, this.UpdateView);
                            });
                        }
                    }
                    break;

                // Wants a new task
                case "CLAN_COMP_GET_NEW_TASK":
                    ShowGetNewTaskPopup();
                    break;

                // Trashes current task
                case "CLAN_COMP_TRASH_PRESSED":
                    ShowAbortTaskPopup();
                    break;

                // Cooldown bypass
                case "CLAN_COMP_GET_TASK_NOW_PRESSED":
                    ShowTaskCooldownBuyThrough();
                    break;

                // Task/competition expired, need to refresh UI and data
                case "CLAN_COMP_CURRENT_TASK_EXPIRED":
                    UpdateView();
                    break;

                // Crate has been pressed
                case "CLAN_COMP_BUCKET_PRESSED":
                    // The event data is expected to be the pressed crate's view holder.
                    var crateVH = (TaskCrateVH) eventData;
                    OnBucketPressed(crateVH);
                    break;

                // All crates are filled and we're ready to animate task turn in
                case "CLAN_COMP_TASK_TURN_IN_READY":
                    this.HandleTaskTurnInReady();
                    break;

                // Not yet implemented
                case "CLAN_COMP_PREVIEW_NEXT_TASK_PRESSED":
                    // Only shows a coming-soon message; no task data changes.
                    competitionVH.ShowComingSoon();
                    break;

                case "CLAN_COMP_GO_TO_SETTINGS_PRESSED":
                    WorldUI.Instance.ShowAdditionalSettingsMenu();
                    break;

                case "CLAN_COMP_OPT_OUT_STATE_CHANGE":
                    UpdateView();
                    break;

                case "CLAN_COMP_SHOW_ITEM_TOOL_TIP":
                    // Any missing piece ends the handler without showing a tooltip: wrong event
                    // data, an unknown task definition, or no tooltip data for the bucket item.
                    var tooltipVO = eventData as TaskTooltipVO;
                    if (tooltipVO == null)
                    {
                        return;
                    }

                    var taskDef = ClanDataManager.GetTaskDef(tooltipVO.TaskDefId);
                    if (taskDef == null)
                    {
                        return;
                    }

                    // The bucket's argument serves as the loot id for the item the crates collect.
                    var toolTipData = LootManager.GetTooltipDataForLoot(taskDef.Bucket.Argument);
                    if (toolTipData == null)
                    {
                        return;
                    }

                    TooltipManager.ShowTooltip(
                        TooltipManager.TooltipType.HEADER_BODY, 
                        tooltipVO.ShowSide,
                        tooltipVO.TooltipReceiver.transform, 
                        toolTipData
                    );
                    break;
            }
        }

        // A crate has been pressed, either requesting help, accepting help or filling it
        private void OnBucketPressed(TaskCrateVH crateVH)
        {
            // The help bucket, once filled by someone else and not yet acknowledged, gets an
            // acknowledgement press; any other press opens the fill tooltip. itemId and amount are
            // captured for the analytics records in either path.
            var data = CompetitionDataManager.Instance;
            var task = data.StartedTask;
            var crateData = task.BucketStates[crateVH.Index];
            string itemId = task.Def.Bucket.Argument;
            int amount = task.BucketStates[crateVH.Index].Size;

            if ((task.HelpBucket == crateVH.Index) &&
                !string.IsNullOrEmpty(crateData.FilledBy) &&
                crateData.FilledBy != ServerIdentityManager.ClientIdentity &&
                !data.State.TaskHelpAcknowledged)
            {
                // Current client was helped, so we play a bit of cheeky animation and confirm they have been helped
                data.State.TaskHelpAcknowledged = true;
                this.HandleCrateFillVisuals(crateVH, true);
                
                AnalyticsManager.TrackEvent(new SocialReceiveGiftTracking("Guild event", itemId, amount, task.Id, crateData.FilledBy, "AM"));
                AnalyticsManager.TrackEvent(new TaskUpdateHook(task, data.TaskProgress, "Complete", true));
            }
            else
            {
                // The tooltip shows owned items over crate size; for example, owning 3 of the
                // bucket item with a crate of size 5 shows 3/5.
                int loyaltyAmount = (int) InventoryManager.InventoryItemCount(task.Def.Bucket.Argument);
                int maxLoyaltyAmount = crateData.Size;

                competitionVH.Tooltip.UpdateForBucketFill(
                    iconId: ClanDataManager.GetTaskIcon(task.DefId),
                    numerator: loyaltyAmount,
                    denominator: maxLoyaltyAmount,
                    crateVH.transform.position,
                    SocialGate.CompetitionHelpingUnlocked && task.CanRequestHelp,
                    () =>
                    {
                        this.competitionVH.Tooltip.Hide();
                        // The crate's animation plays only after the fill call completes, and that
                        // animation's end is what refreshes the view.
                        CompetitionDataManager.Instance.FillBucket(crateVH.Index, () =>
                        {
                            this.HandleCrateFillVisuals(crateVH);
                        });
                    },
                    () =>
                    {
                        // Hide current tooltip so that it can't be clicked twice!
                        this.competitionVH.Tooltip.Hide();
                        // The refresh waits for the help request to complete, and the ask is
                        // tracked only then.
                        data.RequestHelp(crateVH.Index, () =>
                        {
                            AnalyticsManager.TrackEvent(new SocialAskGiftTracking("Guild event", itemId, amount, task.Id, "AM"));
                            this.UpdateView();
                        });
                    }
                );
            }
        }

        // Plays animation to indicate we've been helped
        private void HandleCrateFillVisuals(TaskCrateVH crateVH, bool isAcknowledgement = false)
        {
            var data = CompetitionDataManager.Instance;
            var task = data.StartedTask;

            // Completion is checked before the animation starts, so the turn-in flag is already
            // set when the final fill animation ends and calls UpdateView.
            if (data.StartedTaskIsComplete)
            {
                this.readyToTurnIn = true;
            }

            this.taskProgressAnimsRunning++;
            crateVH.PlayFillAnimation(!isAcknowledgement ? crateVH.FillCrateAnim : crateVH.AcknowledgeHelpAnim, () =>
            {
                this.taskProgressAnimsRunning--;
                // The crate redraws from the current bucket state of the task captured when the
                // animation began, using the current help acknowledgement flag.
                crateVH.UpdateView(
                    crateVH.Index,
                    task.BucketStates[crateVH.Index],
                    task.Def.Bucket.Argument,
                    false,
                    crateVH.Index == task.HelpBucket,
                    ServerIdentityManager.ClientIdentity,
                    data.State.TaskHelpAcknowledged
                );
                
                this.UpdateView();
            });
        }

        private void HandleTaskTurnInReady()
        {
            var data = CompetitionDataManager.Instance;
            // The ready signal is ignored unless the started task is complete.
            if (data.StartedTaskIsComplete)
            {
                this.readyToTurnIn = true;
                this.UpdateView();
            }
        }

        private void OnShowTaskPreviewTooltip(GameObject tooltipTarget)
        {
            var data = CompetitionDataManager.Instance;
            var previewTasks = data.GetTaskChoices();
            // The preview tooltip is shown only when there is at least one task choice.
            if (previewTasks.Length > 0)
            {
                var tooltipProps = new PropertyContainer();
                tooltipProps.Add("task-choices", previewTasks);

                TooltipManager.ShowTooltip(
                    TooltipManager.TooltipType.CLAN_COMP_TASK_PREVIEW,
                    TooltipManager.TooltipShowSide.TOP,
                    tooltipTarget.transform,
                    tooltipProps
                );
            }
        }
    }
}
