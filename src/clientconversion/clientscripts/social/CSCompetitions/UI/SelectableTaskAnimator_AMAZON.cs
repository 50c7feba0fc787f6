/*
 * Plays the task-selection animations on a legacy Animation component and reports when the named
 * clip finishes, through an animator proxy's completion event.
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

    public class SelectableTaskAnimator : MonoBehaviour {
        public const string ALL_OUT_ANIM = "UI_GuildComp_Task_AllOut";
        public const string SELECT_0 = "UI_GuildComp_Task_Select01";
        public const string SELECT_1 = "UI_GuildComp_Task_Select02";
        public const string SELECT_2 = "UI_GuildComp_Task_Select03";
        public const string ALL_NEW = "UI_GuildComp_Task_AllNew";
        [SerializeField]
        private Animation selectableTaskAnimation;
        [SerializeField]
        private AnimatorProxy selectableAnimatorProxy;

        /// <summary>
        /// Index 0 maps to Select01 and 1 to Select02. Any other value, negative or 2 and up, falls
        /// back to Select03.
        /// </summary>
        public string GetTaskSelectAnim(int index) {
            switch (index) {
                case 0:
                    return "UI_GuildComp_Task_Select01";

                case 1:
                    return "UI_GuildComp_Task_Select02";
            }
            return "UI_GuildComp_Task_Select03";
        }

        /// <summary>
        /// Clears all earlier proxy handlers first, so only the latest onComplete can fire. The
        /// callback runs only for a completion event with the same clip name. If the clip isn't on
        /// the Animation, nothing plays and onComplete is never called.
        /// </summary>
        public void Play(string animName, Action onComplete) {
            this.selectableAnimatorProxy.ClearAllEvents();
            if (this.selectableTaskAnimation.GetClip(animName) != null) {
                this.selectableAnimatorProxy.AnimationComplete += delegate (string animation) {
                    if ((animation == animName) && (onComplete != null)) {
                        onComplete();
                    }
                };
                this.selectableTaskAnimation.Play(animName);
            }
        }
        }
}
