/*
 * Holds the clan mates tab's widgets for ClanMemberListUC. UpdateView picks one of three states.
 * AddToList parents each row under the layout. ResetScrollView reflows the rows and returns the
 * scroll view to the x it had on Awake.
 */
using Kitty.GameStates.World.UI.Social.Friends;
using Kitty.UI.State;
using UnityEngine;

namespace Kitty.Social
{
    /// <summary>
    /// The social hub's clan mates tab: the other members of the player's clan, one friend entry each (with its
    /// visit button). States: "HasClanMembers", "NoClanMembers", "NoClan".
    /// </summary>
    public class ClanMemberListVH : MonoBehaviour
    {
        private const string HAS_MEMBERS = "HasClanMembers";
        private const string NO_MEMBERS = "NoClanMembers";
        private const string NO_CLAN = "NoClan";

        [SerializeField]
        private UIStateController hasMembersSC;

        [SerializeField]
        private UIScrollView scrollView;

        [SerializeField]
        private UILayout layout;

        [SerializeField]
        private FriendEntryUIController memberEntryTemplate;

        private float startingScrollXPos;

        public FriendEntryUIController MemberEntryTemplate
        {
            get { return memberEntryTemplate; }
        }

        public void UpdateView(bool hasClan, int numMembers)
        {
            // Without a clan NoClan wins whatever the count; with a clan, a count of zero or less
            // gives NoClanMembers.
            hasMembersSC.ChangeState(!hasClan ? NO_CLAN : numMembers <= 0 ? NO_MEMBERS : HAS_MEMBERS);
        }

        public void AddToList(GameObject go)
        {
            // worldPositionStays is false, so the row keeps its local values and is placed
            // relative to the layout.
            go.transform.SetParent(layout.transform, false);
        }

        public void ResetScrollView()
        {
            layout.Reposition();
            scrollView.ResetPosition();
            // After ResetPosition, x is set back to the value saved in Awake, while y and z are
            // kept as they are.
            scrollView.transform.localPosition = new Vector3(
                startingScrollXPos,
                scrollView.transform.localPosition.y,
                scrollView.transform.localPosition.z);
        }

        private void Awake()
        {
            // Saved before any scrolling happens, as the x that ResetScrollView returns to.
            startingScrollXPos = scrollView.transform.localPosition.x;
        }
    }
}
