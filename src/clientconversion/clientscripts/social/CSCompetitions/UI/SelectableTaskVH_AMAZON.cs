/*
 * Shows one task offered for selection through a TaskRenderer, and remembers that task so the
 * choose button can dispatch it with "CLAN_COMP_ON_TASK_SELECT_PRESSED".
 */
namespace Kitty.Social {
    using Core;
    using Kitty.Managers;
    using Kitty.Social.Competitions;
    using System;
    using UnityEngine;

    public class SelectableTaskVH : BaseSocialVH {
        [SerializeField]
        private TaskRenderer taskRenderer;
        private Task task;

        public void OnChoosePressed() {
            GlobalEventDispatcher.DispatchEvent("CLAN_COMP_ON_TASK_SELECT_PRESSED", this.task);
        }

        /// <summary>
        /// Passes false as the active-task flag, so the renderer runs no countdown for a task that
        /// is only on offer.
        /// </summary>
        public void UpdateView(Task task, int index, TimeSpan compTimeLeft) {
            this.task = task;
            this.taskRenderer.UpdateFromTask(task, false, index, compTimeLeft);
        }
        }
}
