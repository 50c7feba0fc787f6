using gs;
using Kitty.GameStates.World.UI.Social.Friends;
using Kitty.UI.State;
using UnityEngine;

namespace Kitty.Social
{
    /// <summary>
    /// Friends list view handler.
    /// </summary>
    public class FriendsListVH : MonoBehaviour
    {
        /// <summary>
        /// Has friends state.
        /// </summary>
        private const string HAS_FRIENDS = "hasFriends";

        /// <summary>
        /// Have no friends state.
        /// </summary>
        private const string HAVE_NO_FRIENDS = "HaveNoFriends";
        
        /// <summary>
        /// The view has friends state controller.
        /// </summary>
        [SerializeField]
        private UIStateController hasFriendsSC;

        /// <summary>
        /// The friends list scroll view.
        /// </summary>
        [SerializeField]
        private UIScrollView scrollView;

        /// <summary>
        /// The friends list layout.
        /// </summary>
        [SerializeField]
        private UILayout layout;

        /// <summary>
        /// The friend entry template.
        /// </summary>
        [SerializeField]
        private FriendEntryUIController friendEntryTemplate;

        /// <summary>
        /// The starting scroll x position.
        /// </summary>
        private float startingScrollXPos;
        
        /// <summary>
        /// Gets the friend entry template.
        /// </summary>
        /// <value>The friend entry template.</value>
        public FriendEntryUIController FriendEntryTemplate { get { return friendEntryTemplate; } }

        /// <summary>
        /// Updates the view.
        /// </summary>
        /// <param name="numFriends">Number friends.</param>
        public void UpdateView(int numFriends)
        {
            // Zero and any negative count both select the no-friends state; unlike HelpListVH,
            // there is no loading state here.
            hasFriendsSC.ChangeState(numFriends <= 0 ? HAVE_NO_FRIENDS : HAS_FRIENDS);
        }

        /// <summary>
        /// Adds to list.
        /// </summary>
        /// <param name="go">Go.</param>
        public void AddToList(GameObject go)
        {
            // Passing false keeps the entry's local position, rotation and scale under the layout
            // rather than preserving its world placement.
            go.transform.SetParent(layout.transform, false);
        }

        /// <summary>
        /// Resets the scroll view.
        /// </summary>
        public void ResetScrollView()
        {
            // Reset the scroll view so the y-pos isn't broken.
            this.layout.Reposition();
            // This runs after the layout is repositioned, so the scroll view resets against the
            // entries' final positions.
            scrollView.ResetPosition();

            // Set the scroll view x-pos to its starting x-pos. When we reset its x-pos,
            // it skews a bit sometimes.
            scrollView.transform.localPosition = new Vector3(
                startingScrollXPos,                      
                scrollView.transform.localPosition.y,
                scrollView.transform.localPosition.z);
        }

        /// <summary>
        /// Sets the starting scroll x position.
        /// </summary>
        private void Awake()
        {
            // Captured before any reset moves the scroll view; ResetScrollView restores x to this
            // value.
            startingScrollXPos = this.scrollView.transform.localPosition.x;
        }

    }
}
