namespace Kitty.Social {
    using Core;
    using Kitty.Managers;
    using Kitty.Social.Competitions;
    using Kitty.UI;
    using Kitty.UI.Tooltips;
    using Kitty.Utils;
    using System;
    using TMPro;
    using UnityEngine;
    using UnityEngine.UI;

    public class TaskPreviewTooltip : BaseTooltip {
        public const string ASSET_ID = "NextTasksTooltip";
        [SerializeField]
        private TaskRenderer[] taskRenderers;
        public const string TASK_CHOICES_KEY = "task-choices";

        public override void Preshow() {
            base.Preshow();
        }

        /// <summary>
        /// Returns false for missing or empty choices, so the tooltip is not shown.
        /// </summary>
        protected override bool ValidateAndCacheData() {
            if (!base.ValidateAndCacheData()) {
                return false;
            }
            Task[] taskArray = this.data.Get<Task[]>("task-choices");

            if ((taskArray == null) || (taskArray.Length == 0)) {
                return false;
            }


            // Renderers past the last choice get null and hide. Choices beyond the number of
            // renderers are not shown.
            for (int i = 0; i < this.taskRenderers.Length; i++) {
                if (i < taskArray.Length) {
                    // With TimeSpan.MaxValue, no duration can exceed the competition time left.
                    // Only zero-duration tasks read as "no time limit".
                    this.taskRenderers[i].UpdateFromTask(taskArray[i], false, i, TimeSpan.MaxValue);
                }
                else {
                    this.taskRenderers[i].UpdateFromTask(null, false, i, TimeSpan.MaxValue);
                }
            }
            return true;
        }
        }
}
