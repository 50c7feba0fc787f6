/*
 * Drives the clan competition task panel: the task choice cards, the cooldown before a new task,
 * progress on the active task, and the countdown after a competition ends. Button handlers only
 * dispatch global events, and the results come back through the public Update methods.
 * UpdateTaskProgress picks the bonus or basic progress view from the task's difficulty and stores
 * it in currentTaskProgress. ActiveTaskRenderer reads that stored view, and TransitionOut plays
 * its outro and clears it. The state controller and the animation coordinators are exposed to
 * callers but are not driven here.
 */
using TMPro;
using UnityEngine;
using System;
using Kitty.Social;
using Kitty.Social.Competitions;
using Kitty.Managers;
using Kitty.Utils;
using Kitty.UI;

namespace Kitty.Social 
{
    public class TaskContentVH : BaseSocialVH 
    {
        public const string ASSET_ID = "SocialCompetition_TasksPanel";
        public const string TASK_WIN_ANIM = "UI_GuildComp_TaskFinish_Win";
        public const string TASK_WIN_OUT_ANIM = "UI_GuildComp_TaskFinish_Win_TransOut";
        public const string TASK_FAIL_ANIM = "UI_GuildComp_TaskFinish_Fail";
        public const string TASK_FAIL_OUT_ANIM = "UI_GuildComp_TaskFinish_Fail_TransOut";


        [Header("State")]
        [SerializeField]
        public MenuTransition menuTransition;

        [SerializeField]
        public Kitty.UI.State.UIStateController stateController;

        [SerializeField, Header("Task Selection")]
        private TextMeshPro tasksRemainingLabel;

        [SerializeField]
        private SelectableTaskVH[] selectableTasks;

        [SerializeField]
        private UILayout selectableTaskLayout;

        [SerializeField]
        public SelectableTaskAnimator selectableAnimator;

        [SerializeField, Header("Cooldown")]
        private TextMeshPro newTaskTimerLabel;

        [SerializeField]
        private TextMeshPro getTaskNowLabel;

        [SerializeField, Header("Task Progress")]
        private TaskProgressVH basicTaskProgress;

        [SerializeField]
        private TaskProgressVH bonusTaskProgress;

        [SerializeField]
        private Kitty.UI.Tooltips.TooltipReceiver taskPreviewTooltipReceiver;

        [SerializeField, Header("Competition End")]
        private TextMeshPro nextCompetitionTimer;

        [SerializeField]
        private AnimationCoordinator taskWinAC;

        [SerializeField]
        private AnimationCoordinator taskFailAC;

        /// <summary>
        /// Set by UpdateTaskProgress and cleared by TransitionOut; while null, ActiveTaskRenderer
        /// returns null and TransitionOut completes at once.
        /// </summary>
        TaskProgressVH currentTaskProgress;

        public TaskRenderer ActiveTaskRenderer
        {
            get
            {
                if (currentTaskProgress == null)
                    return null;
                return currentTaskProgress.ActiveTaskRenderer;
            }
        }

        public void OnGetNewTaskPressed()
        {
            Core.GlobalEventDispatcher.DispatchEvent("CLAN_COMP_GET_NEW_TASK", null);
        }
        
        public void OnGetTaskNowPressed()
        {
            Core.GlobalEventDispatcher.DispatchEvent("CLAN_COMP_GET_TASK_NOW_PRESSED", null);
        }
        
        public void OnGoToSettingsPressed()
        {
            Core.GlobalEventDispatcher.DispatchEvent("CLAN_COMP_GO_TO_SETTINGS_PRESSED", null);
        }

        public void UpdateTaskProgress(Task currentTask, float taskProgress, int tasksRemaining, LeagueDef currentLeague, bool playIntro, TimeSpan compTimeLeft, bool helpAcknowledged)
        {
            // The definition both selects the progress view and supplies the task type for the
            // intro.
            TaskDef taskDef = ClanDataManager.GetTaskDef(currentTask.DefId);

            // Only Bonus difficulty uses the bonus view; every other difficulty shares the basic
            // view.
            if (taskDef.Difficulty == TaskDifficulty.Bonus)
            {
                currentTaskProgress = bonusTaskProgress;
            }
            else
            {
                currentTaskProgress = basicTaskProgress;
            }

            currentTaskProgress.UpdateView(currentTask, taskProgress, tasksRemaining, currentLeague, compTimeLeft, helpAcknowledged);
            
            // Plays after UpdateView, so the intro animates content that is already filled in.
            if (playIntro)
            {
                currentTaskProgress.PlayIntro(taskDef.Type);
            }


        }

        public void TransitionOut(Action onComplete)            
        { 
            // With no active view, the callback runs synchronously instead of waiting for an
            // outro.
            if (currentTaskProgress != null)
            {
                currentTaskProgress.PlayOutro(onComplete);
            }
            else
            {
                onComplete();
            }

            // Cleared immediately, not when the outro finishes, so ActiveTaskRenderer already
            // returns null while the outro plays.
            currentTaskProgress = null;

           
        }

        public void UpdateAvailableTasks(Task[] taskChoices, int tasksRemaining, LeagueDef currentLeague, bool competitionStarted, TimeSpan compTimeLeft)
        {
            // Every card slot is updated; slots past the choices, or all slots when taskChoices is
            // null, get null. Two choices across three slots leave slot 2 empty.
            for (int i=0; i<selectableTasks.Length; i++)
            {
                if (taskChoices != null && i < taskChoices.Length)
                {
                    selectableTasks[i].UpdateView(taskChoices[i], i, compTimeLeft);

                }
                else
                {
                    selectableTasks[i].UpdateView(null, i, compTimeLeft);
                }
            }


            // Repositioned after all cards are updated so the layout reflects their final
            // contents.
            selectableTaskLayout.Reposition();

            UpdateTaskRemamingLabel(tasksRemaining, currentLeague, competitionStarted);
           
        }

        public void UpdateForCooldown(long premiumCurrencyCost, int tasksRemaining, LeagueDef currentLeague, bool competitionStarted)
        {
            UpdateCooldownCostLabel(premiumCurrencyCost);
            UpdateTaskRemamingLabel(tasksRemaining, currentLeague, competitionStarted);
        }

        /// <summary>
        /// Matches a timer callback taking a key. The cost is re-read from CompetitionDataManager
        /// on each call, so the label follows the current skip cost while the countdown runs.
        /// </summary>
        public void UpdateCooldownTimer(object key, TimeSpan timeLeft)
        {
            UpdateCooldownCostLabel(CompetitionDataManager.Instance.SkipCooldownCost);
            
            newTaskTimerLabel.text = LocalizationUtils.Get("(countdown_timer_dynamic_2fig)", timeLeft, null);
        }

        private void UpdateCooldownCostLabel(long premiumCurrencyCost)
        {
            // A cost of zero or less shows the localized free text instead of a currency icon.
            if (premiumCurrencyCost > 0)
            {
                getTaskNowLabel.text = RichTextUtils.GetItNowValueIcon("premium", premiumCurrencyCost);
            }
            else
            { 
                getTaskNowLabel.text = LocalizationUtils.Get("cost-free", null);
            }
        }

        public void UpdateCompetitionEnded(object key, TimeSpan timeLeft)
        {
            nextCompetitionTimer.text = LocalizationUtils.Get("(countdown_timer_dynamic_2fig)", timeLeft, null);
        }
       
        private void UpdateTaskRemamingLabel(int tasksRemaining, LeagueDef currentLeague, bool competitionStarted)
        {
            // Formats remaining tasks against the league's TaskCount; 3 remaining in an 8-task
            // league passes "3" and "8".
            tasksRemainingLabel.text = LocalizationUtils.Get("clan-comp-tasks-remaining-n-of-m", tasksRemaining.ToString(), currentLeague.TaskCount.ToString());
        }

        /// <summary>
        /// Read-only access to the inspector-assigned win coordinator, for code outside this panel.
        /// </summary>
        public AnimationCoordinator TaskWinAC 
        { 
            get 
            { 
                return taskWinAC; 
            } 
        }

        /// <summary>
        /// Read-only access to the inspector-assigned fail coordinator.
        /// </summary>
        public AnimationCoordinator TaskFailAC 
        { 
            get 
            { 
                return taskFailAC; 
            } 
        }

        public Kitty.UI.Tooltips.TooltipReceiver TaskPreviewTooltipReceiver
        {
            get
            {
                return taskPreviewTooltipReceiver;
            }
        }
    }
}
