/*
 * Unity component holding the inbox screen's serialized parts: it exposes the row template,
 * parents rows into the layout, switches between empty and non-empty states, and re-lays out the
 * list.
 */
using Kitty.GameStates.World.UI.Social.Inbox;
using Kitty.UI.State;
using UnityEngine;

namespace Kitty.Social {
    public class InboxVH : MonoBehaviour {
        private const string HAS_MESSAGES = "HasMessages";
        private const string NO_MESSAGES = "NoMessages";
        [SerializeField]
        private UIStateController inboxSC;
        [SerializeField]
        private UIScrollView scrollView;
        [SerializeField]
        private UILayout layout;
        [SerializeField]
        private InboxMessageUIController inboxItem;

        public InboxMessageUIController InboxItem {
            get { return inboxItem; }
        }

        public void UpdateView(int numMessages) {
            // A count of zero or less selects NoMessages, and a count of 1 or more selects
            // HasMessages.
            inboxSC.ChangeState(numMessages <= 0 ? NO_MESSAGES : HAS_MESSAGES);
        }

        public void AddToList(GameObject go) {
            // Passing worldPositionStays as false keeps the row's local transform, so it sits
            // under the layout as authored in the template.
            go.transform.SetParent(layout.transform, worldPositionStays: false);
            go.SetActive(true);
        }

        public void ResetScrollView() {
            layout.Reposition();
            scrollView.ResetPosition();
        }
    }
}
