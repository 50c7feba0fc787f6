/*
 * Base tab component built on a toggle. The selection state drives the tab's visual state, and
 * selecting the tab dispatches a global event carrying its index. A badge state controller shows
 * active or inactive depending on a count. Init must run before use, since it binds the toggle's
 * change callback that selection handling relies on.
 */
using Core;
using Kitty.UI.State;
using TMPro;
using UnityEngine;

namespace Kitty.UI.Tab {
    public class BaseTab : MonoBehaviour {
		[SerializeField]
		protected UIToggle toggle;
		[SerializeField]
		protected UIStateController tabSC;
		[SerializeField]
		protected UIStateController badgeSC;
		[SerializeField]
		protected TextMeshPro badgeLabel;

		protected const string TAB_ACTIVE = "TabActive";
        protected const string TAB_INACTIVE = "TabInactive";
        public const string BADGE_ACTIVE = "Active";
        public const string BADGE_INACTIVE = "Inactive";

        protected int tabIndex;
        protected string clickEvent;

        public virtual bool IsSelected {
            get {
                return toggle.value;
            }
        }

        public virtual void Init(int tabIndex, bool activeTab, string clickEvent) {
            toggle.Start();
            this.tabIndex = tabIndex;
            this.clickEvent = clickEvent;
            toggle.value = activeTab;
            SetTabState();
            if (toggle != null) {
                // The delegate binds by method name, so renaming OnTabSelected would break it.
                toggle.onChange.Add(new EventDelegate(this, "OnTabSelected"));
            }
        }
        public virtual void Dispose() {
            if (toggle != null) {
                // Clears all change delegates on the toggle, not only the one added in Init.
                toggle.onChange.Clear();
            }
        }
        public virtual void SelectTab(bool value, bool notify = true) {
            var changed = toggle.value != value;
            // When notifying, a changed value goes through the toggle's change callback. An
            // unchanged value calls OnTabSelected directly, so the event still fires for a
            // selected tab.
            if (notify) {
                if (changed) {
                    toggle.Set(value);
                } else {
                    OnTabSelected();
                }
            } else {
                // The silent path updates the visuals only, and no click event is dispatched.
                toggle.Set(value, notify: false);
                SetTabState();
            }
        }
        public virtual void SetBadgeValue(int value) {
            if (badgeSC == null) {
                return;
            }
            // Zero and negative values both set the badge to its inactive state.
            if (value > 0) {
                badgeSC.ChangeState(BADGE_ACTIVE);
            } else {
                badgeSC.ChangeState(BADGE_INACTIVE);
            }
        }
        protected virtual void OnTabSelected() {
            SetTabState();
            if (toggle.value) {
                GlobalEventDispatcher.DispatchEvent(clickEvent, tabIndex);
            }
        }
        protected virtual void SetTabState() {
            if (toggle.value) {
                tabSC.ChangeState(TAB_ACTIVE);
            } else {
                tabSC.ChangeState(TAB_INACTIVE);
            }
        }
    }
}
