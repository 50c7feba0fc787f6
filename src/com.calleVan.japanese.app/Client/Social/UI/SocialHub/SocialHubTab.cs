/*
 * Tab whose badge, besides the base active or inactive state, shows a clamped notification count
 * when the value is positive.
 */
using UnityEngine;
using Kitty.UI.Tab;

namespace Kitty.Social {
    public class SocialHubTab : BaseTab {
        public override void SetBadgeValue(int value) {
            base.SetBadgeValue(value);
            if(value > 0) {
                badgeLabel.text = SocialNotificationCenter.ClampNotificationCount(value);
            }
        }
    }
}
