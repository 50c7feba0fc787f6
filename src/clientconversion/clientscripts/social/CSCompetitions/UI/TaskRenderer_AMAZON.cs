/*
 * Fills one task card (description, action name, icon, points, time limit) from a task or its
 * definition. For the active task it runs a once-a-second countdown that sends
 * "CLAN_COMP_CURRENT_TASK_EXPIRED" when the time runs out. Pressing the card's tooltip receiver
 * sends a TaskTooltipVO holding the definition id and a show side based on the card's index. Every
 * optional label is skipped when unassigned, except the timer label used by the countdown.
 */
namespace Kitty.Social {
    using Core;
    using Kitty.Managers;
    using Kitty.Social.Competitions;
    using Kitty.UI;
    using Kitty.UI.Tooltips;
    using Kitty.Utils;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using TMPro;
    using UnityEngine;
    using UnityEngine.UI;

    public class TaskRenderer : MonoBehaviour {
        [SerializeField]
        private TextMeshPro taskDesc;
        [SerializeField]
        private TextMeshPro taskAction;
        [SerializeField]
        private UIAsyncTexture taskIcon;
        [SerializeField]
        private TextMeshPro timeLabel;
        [SerializeField]
        private TextMeshPro pointsLabel;
        [SerializeField]
        private Transform pointsIconTransform;
        [SerializeField]
        private TooltipReceiver tooltipReceiver;
        /// <summary>
        /// taskDefId gates the tooltip, index chooses the tooltip's side, and lastFrameTimerFired
        /// stops this card from sending the expiry event twice in one frame.
        /// </summary>
        private string taskDefId;
        private int index;
        private int lastFrameTimerFired;

        /// <summary>
        /// Falls back to the card's own transform when no points icon is assigned.
        /// </summary>
        public Transform PointDooberStart {
            get {
                return (this.pointsIconTransform != null) ? this.pointsIconTransform : base.transform;
            }
        }

        /// <summary>
        /// Subscribed in Start and removed in OnDestroy, so the receiver doesn't keep calling a
        /// destroyed card.
        /// </summary>
        private void Start() {
            if (this.tooltipReceiver != null) {
                this.tooltipReceiver.ShowTooltipEvent += new Action<GameObject>(this.OnTooltipPressed);
            }
        }

        private void OnDestroy() {
            if (this.tooltipReceiver != null) {
                this.tooltipReceiver.ShowTooltipEvent -= new Action<GameObject>(this.OnTooltipPressed);
            }
        }

        private void UpdateFromDef(TaskDef taskDef, TimeSpan compTimeLeft) {
            if (taskDef == null) {
                base.gameObject.SetActive(false);
                this.taskDefId = null;
            }
            else {
                this.taskDefId = taskDef.Id;
                if (this.taskAction != null) {
                    this.taskAction.text = ClanDataManager.GetTaskTypeName(taskDef.Id);
                }
                if (this.taskIcon != null) {
                    this.taskIcon.SetTextureAssetId(ClanDataManager.GetTaskIcon(taskDef.Id));
                }
                if (this.timeLabel != null) {
                    // A duration of zero, or one longer than the competition has left, shows the
                    // no-time-limit text. For example, a 2-hour task with 1 hour of competition
                    // left shows no limit, while a 30-minute task shows its duration.
                    if ((taskDef.Duration.Ticks == 0L) || (taskDef.Duration.Ticks > compTimeLeft.Ticks)) {
                        this.timeLabel.text = LocalizationUtils.Get("GuildCompetitionComplete_No_Time_Limit", (Dictionary<string, string>)null);
                    }
                    else {
                        this.timeLabel.text = LocalizationUtils.Get("(countdown_timer_dynamic_2fig_trim)", taskDef.Duration, (Dictionary<string, string>)null);
                    }
                }
                if (!base.gameObject.activeSelf) {
                    base.gameObject.SetActive(true);
                }
            }
        }

        public void UpdateFromTask(Task task, bool activeTask, int index, TimeSpan compTimeLeft) {
            // Stopping coroutines first keeps an earlier task's countdown from writing over the
            // new one, and a null task also leaves no countdown running.
            base.StopAllCoroutines();
            this.index = index;
            if (task == null) {
                base.gameObject.SetActive(false);
            }
            else {
                this.UpdateFromDef(task.Def, compTimeLeft);
                if (this.pointsLabel != null) {
                    this.pointsLabel.text = task.Points.ToString();
                }
                if (this.taskDesc != null) {
                    this.taskDesc.text = LocalizationUtils.Get(ClanDataManager.GetTaskDescription(task), (Dictionary<string, string>)null);
                }
                if (activeTask) {
                    // The live countdown runs only for the active task when it has a duration and
                    // ends before the competition does. For example, a 3-hour task started at
                    // 10:00 ends at 13:00; at 12:00 with 5 hours of competition left, 1 hour is
                    // less than 5, so it counts down.
                    if (task.Def.Duration.Ticks > 0L) {
                        DateTime endTime = task.StartedTs.Add(task.Def.Duration);
                        if ((endTime - ServerTimestampManager.Now) < compTimeLeft) {
                            base.StartCoroutine("CountdownTimer", endTime);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Refreshes the label every real-time second, so it keeps running when the game's time
        /// scale is paused. It exits once the end time has passed and then sends the expiry event
        /// at most once per frame for this card.
        /// </summary>
        private IEnumerator CountdownTimer(DateTime endTime) {
            while (true) {
                this.UpdateTimerLabel(endTime);
                if (endTime <= ServerTimestampManager.Now) {
                    break;
                }
                yield return new WaitForSecondsRealtime(1f);
            }
            if (this.lastFrameTimerFired != Time.frameCount) {
                this.lastFrameTimerFired = Time.frameCount;
                GlobalEventDispatcher.DispatchEvent("CLAN_COMP_CURRENT_TASK_EXPIRED", null);
            }
        }

        private void UpdateTimerLabel(DateTime endTime) {
            TimeSpan remaining = endTime - ServerTimestampManager.Now;
            // Negative time left is shown as zero, so the last update reads zero rather than a
            // negative time.
            if (remaining.Ticks < 0L) {
                remaining = new TimeSpan(0L);
            }
            this.timeLabel.text = LocalizationUtils.Get("(countdown_timer_dynamic_2fig)", remaining, (Dictionary<string, string>)null);
        }

        public void OnTooltipPressed(GameObject go) {
            if (!string.IsNullOrEmpty(this.taskDefId)) {
                // Cards at index 2 and above open their tooltip to the left, and lower indexes
                // open to the right. Nothing is sent while no definition id is set.
                TooltipManager.TooltipShowSide showSide = (this.index >= 2) ? TooltipManager.TooltipShowSide.LEFT : TooltipManager.TooltipShowSide.RIGHT;
                GlobalEventDispatcher.DispatchEvent("CLAN_COMP_SHOW_ITEM_TOOL_TIP", new TaskTooltipVO(this.taskDefId, this.tooltipReceiver, showSide));
            }
        }
        }
}
