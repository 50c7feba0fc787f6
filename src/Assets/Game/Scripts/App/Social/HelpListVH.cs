using System.Collections.Generic;
using gs;
using Kitty.GameStates.World.UI.Social.Helping;
using Kitty.UI.State;
using UnityEngine;

namespace Kitty.Social
{
    /// <summary>
    /// Help list view handler.
    /// </summary>
    public class HelpListVH : MonoBehaviour
    {
        /// <summary>
        /// No help requests state.
        /// </summary>
        private const string NO_HELP_REQUESTS = "NoHelpRequests";

        /// <summary>
        /// Has help requests state.
        /// </summary>
        private const string HAS_HELP_REQUESTS = "HasHelpRequests";

        /// <summary>
        /// Loading requests state.
        /// </summary>
        private const string LOADING_REQUESTS = "LoadingHelpRequests";
        
        /// <summary>
        /// The state controller for the list view.
        /// Indicates whether it's loading, has help requests, or doesn't.
        /// </summary>
        [SerializeField]
        private UIStateController hasRequestsSC;

        /// <summary>
        /// The scroll view.
        /// </summary>
        [SerializeField]
        private UIScrollView scrollView;

        /// <summary>
        /// The list layout.
        /// </summary>
        [SerializeField]
        private UILayout layout;

        /// <summary>
        /// The friends divider.
        /// </summary>
        [SerializeField]
        private GameObject friendsDivider;

        /// <summary>
        /// The random players divider.
        /// </summary>
        [SerializeField]
        private GameObject randomPlayersDivider;

        /// <summary>
        /// The help entry template.
        /// </summary>
        [SerializeField]
        private HelpEntryUIController helpEntryTemplate;

        /// <summary>
        /// The starting scroll x position.
        /// </summary>
        private float startingScrollXPos;

        /// <summary>
        /// Updates the view.
        /// </summary>
        /// <param name="numHelpRequests">Number help requests.</param>
        public void UpdateView(int numHelpRequests)
        {
            // Negative number means we are indicating laoding
            hasRequestsSC.ChangeState(numHelpRequests >= 0 ? 
                                (numHelpRequests == 0 ? NO_HELP_REQUESTS : HAS_HELP_REQUESTS) : 
                                LOADING_REQUESTS);
        }

        /// <summary>
        /// Adds controllers to list.
        /// </summary>
        /// <param name="controllers">Help controllers.</param>
        /// <param name="friends">If set to <c>true</c> friends.</param>
        public void AddControllersToList(List<GameStates.World.UI.Social.Helping.HelpEntryUIController> controllers, bool friends)
        {
            // The divider is shown only when its section has entries.
            GameObject divider = friends ? friendsDivider : randomPlayersDivider;
            divider.SetActive(controllers.Count > 0);

            // The index is computed once, and every controller is moved to this same slot just
            // below the divider, pushing earlier ones down. For example, [A, B, C] displays as C,
            // B, A. Because HelpRenderTask inserts at index 0, entries end up shown in the order
            // of the contacts it was given.
            int startingSibling = friends ? friendsDivider.transform.GetSiblingIndex() + 1 : randomPlayersDivider.transform.GetSiblingIndex() + 1;

            foreach(var controller in controllers)
            {
                // Passing false keeps the entry's local transform relative to the layout instead
                // of its world placement.
                controller.transform.SetParent(layout.transform, false);
                controller.transform.SetSiblingIndex(startingSibling);
            }
        }

        /// <summary>
        /// Resets the scroll view.
        /// </summary>
        public void ResetScrollView()
        {
            // Reset the scroll view so the y-pos isn't broken.
            this.layout.Reposition();
            // This runs after the layout is repositioned, so the scroll view resets against the
            // final entry positions.
            scrollView.ResetPosition();

            // Set the scroll view x-pos to its starting x-pos. When we reset its x-pos,
            // it skews a bit sometimes.
            scrollView.transform.localPosition = new Vector3(
                startingScrollXPos,                      
                scrollView.transform.localPosition.y,
                scrollView.transform.localPosition.z);
        }
        
        /// <summary>
        /// Gets the help entry template.
        /// </summary>
        /// <value>The help entry template.</value>
        public HelpEntryUIController HelpEntryTemplate { get { return helpEntryTemplate; } }
        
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
