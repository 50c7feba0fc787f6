/*
 * Shows the player's current competition task. It covers the crates of a turn-in task, or a
 * progress bar of a non-turn-in task, along with the tasks-remaining count and the intro and outro
 * transitions. UpdateView picks the matching TaskRenderer and remembers the task definition, which
 * PlayOutro uses to choose its clip. Progress shown for a non-turn-in task is kept in static
 * fields, so a rebuilt view tweens from what was last shown rather than jumping. Buttons and every
 * turn-in refresh report to listeners through global events.
 */
namespace Kitty.Social {
    using System;
    using Core;
    using Kitty.Managers;
    using Kitty.Social.Competitions;
    using Kitty.UI;
    using Kitty.UI.State;
    using Kitty.Utils;
    using TMPro;
    using UnityEngine;
    using UnityEngine.UI;

    public class TaskProgressVH : BaseSocialVH {
        [Header("Task Info"), SerializeField]
        private TaskRenderer turnInTaskRenderer;
        [SerializeField]
        private TaskRenderer nonTurnInTaskRenderer;
        [SerializeField]
        private TextMeshPro tasksRemainingLabel;
        [Header("Turn In"), SerializeField]
        private UILayout crateLayout;
        [SerializeField]
        private TaskCrateVH[] taskCrates;
        [Header("Non Turn In"), SerializeField]
        private TextMeshPro actionLabel;
        [SerializeField]
        private TextMeshPro quantityLabel;
        [SerializeField]
        private UIProgressBar nonTurnInProgress;
        [SerializeField]
        private TextMeshPro nonTurnInExtraLabel;
        [Header("Animations"), SerializeField]
        private Animation transitionAnimation;
        [SerializeField]
        private AnimatorProxy transitionProxy;
        [SerializeField]
        private AnimationClip turnInAnimIn;
        [SerializeField]
        private AnimationClip turnInAnimOut;
        [SerializeField]
        private AnimationClip nonTurnInAnimIn;
        [SerializeField]
        private AnimationClip nonTurnInAnimOut;
        [Header("Misc"), SerializeField]
        private UIStateController nonTurnSC;
        private const string FINISHED = "Finished";
        private const string IN_PROGRESS = "InProgress";
        private const float PROGRESS_TWEEN_TIME = 1.5f;
        private TaskDef taskDef;
        private TaskRenderer activeTaskRenderer;
        /// <summary>
        /// Both statics are shared by all instances and outlive any one view. A lastSeenProgress of
        /// -1 means no progress has been shown yet.
        /// </summary>
        private static string currentTaskId;
        private static float lastSeenProgress = -1f;

        public void OnFillbarButtonPressed() {
            this.TryCompleteTask();
        }

        public void OnNextTaskButtonPressed() {
            GlobalEventDispatcher.DispatchEvent("CLAN_COMP_PREVIEW_NEXT_TASK_PRESSED", null);
        }

        public void OnTrashPressed() {
            GlobalEventDispatcher.DispatchEvent("CLAN_COMP_TRASH_PRESSED", null);
        }

        /// <summary>
        /// Clears earlier handlers and plays the in-clip for the task type without a callback.
        /// </summary>
        public void PlayIntro(TaskType taskType) {
            this.transitionProxy.ClearAllEvents();
            this.transitionAnimation.Play((taskType != TaskType.TurnIn) ? this.nonTurnInAnimIn.name : this.turnInAnimIn.name);
        }

        /// <summary>
        /// With no task shown yet, onComplete runs at once and no clip plays. Otherwise the handler
        /// clears itself on the matching clip, so onComplete runs once.
        /// </summary>
        public void PlayOutro(Action onComplete) {
            this.transitionProxy.ClearAllEvents();
            if (this.taskDef == null) {
                onComplete();
            }
            else {
                string name = (this.taskDef.Type != TaskType.TurnIn) ? this.nonTurnInAnimOut.name : this.turnInAnimOut.name;
                this.transitionAnimation.Play(name);
                this.transitionProxy.AnimationComplete += delegate (string clipName) {
                    if (name == clipName) {
                        this.transitionProxy.ClearAllEvents();
                        onComplete();
                    }
                };
            }
        }

        private void TryCompleteTask() {
            GlobalEventDispatcher.DispatchEvent("CLAN_COMP_TASK_TURN_IN_READY", null);
        }

        /// <summary>
        /// A null task leaves the whole view and the static progress untouched.
        /// </summary>
        public void UpdateView(Task currentTask, float taskProgress, int tasksRemaining, LeagueDef currentLeague, TimeSpan compTimeLeft, bool helpAcknowledged) {
            if (currentTask != null) {
                this.taskDef = currentTask.Def;
                if (this.taskDef.Type == TaskType.TurnIn) {
                    this.activeTaskRenderer = this.turnInTaskRenderer;
                    this.turnInTaskRenderer.UpdateFromTask(currentTask, true, 0, compTimeLeft);
                    // Crates past the task's bucket count get a null bucket and hide. The crate
                    // whose index equals HelpBucket is marked as help-requested.
                    for (int i = 0; i < this.taskCrates.Length; i++) {
                        if (i < currentTask.BucketStates.Length) {
                            this.taskCrates[i].UpdateView(i, currentTask.BucketStates[i], this.taskDef.Bucket.Argument, currentTask.CanBucketBeFilled(i), i == currentTask.HelpBucket, ServerIdentityManager.ClientIdentity, helpAcknowledged);
                        }
                        else {
                            this.taskCrates[i].UpdateView(i, null, null, false, false, ServerIdentityManager.ClientIdentity, helpAcknowledged);
                        }
                    }
                    this.crateLayout.Reposition();
                    // Every turn-in refresh sends the turn-in-ready event, not just a button
                    // press.
                    this.TryCompleteTask();
                }
                else {
                    this.activeTaskRenderer = this.nonTurnInTaskRenderer;
                    this.nonTurnInTaskRenderer.UpdateFromTask(currentTask, true, 0, compTimeLeft);
                    float totalSize = currentTask.TotalSize;
                    // Progress is clamped to the task total before the fraction is taken. For
                    // example, 12 of 10 shows "10 of 10" and a full bar.
                    float num = Mathf.Min(taskProgress, totalSize);
                    float num2 = num / totalSize;
                    // A different task from the last one shown restarts the bar's memory at 0, so
                    // the new task's bar tweens up from empty.
                    if ((lastSeenProgress != -1f) && (currentTaskId != currentTask.Id)) {
                        lastSeenProgress = 0f;
                    }
                    this.nonTurnSC.ChangeState("InProgress");
                    // Cancels any tween still running on this object so two tweens don't fight
                    // over the bar.
                    LeanTween.cancel(base.gameObject);
                    // On first display, or when progress went down, the bar jumps straight to the
                    // value. Otherwise it tweens over 1.5 seconds, so going from 0.25 to 0.75
                    // animates and saves each step in lastSeenProgress. "Finished" is set only
                    // when the value reaches exactly 1.
                    if ((lastSeenProgress == -1f) || (num2 < lastSeenProgress)) {
                        this.nonTurnInProgress.value = num2;
                        lastSeenProgress = num2;
                        if (lastSeenProgress == 1f) {
                            this.nonTurnSC.ChangeState("Finished");
                        }
                    }
                    else {
                        LTDescr descr = LeanTween.value(base.gameObject, lastSeenProgress, num2, 1.5f).setOnUpdate(delegate (float x) {
                            this.nonTurnInProgress.value = x;
                            lastSeenProgress = x;
                            if (x == 1f) {
                                this.nonTurnSC.ChangeState("Finished");
                            }
                        });
                        descr.setEase(LeanTweenType.easeInOutSine);
                    }
                    this.quantityLabel.text = LocalizationUtils.Get("n-of-m", num.ToString(), totalSize.ToString());
                    this.nonTurnInExtraLabel.text = ClanDataManager.GetTaskDescription(currentTask);
                }
                // Bonus tasks leave the tasks-remaining label as it was.
                if (this.taskDef.Difficulty != TaskDifficulty.Bonus) {
                    this.tasksRemainingLabel.text = LocalizationUtils.Get("clan-comp-tasks-remaining-n-of-m", tasksRemaining.ToString(), currentLeague.TaskCount.ToString());
                }
                // Saved for the task-change check above. A turn-in task updates this too, so a
                // non-turn-in task after it starts its bar from 0.
                currentTaskId = currentTask.Id;
            }


            }

        public TaskRenderer ActiveTaskRenderer {
            get {
                return this.activeTaskRenderer;
            }
        }
        }
}
