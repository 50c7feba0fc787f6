using Kitty.GameStates.WorldViewer.UI;
using UnityEngine;

namespace Kitty.GameStates.Visit {
    /// <summary>
    /// Placeholder Doober receiver component, because the visit viewer doesn't have
    /// an interactive UI.
    /// </summary>
    public class PlaceholderDooberReceiver : MonoBehaviour, IDooberReceiver {
        /// <summary>
        /// Doobers fly to this object's own transform. The prepare and hit-react hooks do nothing
        /// here.
        /// </summary>
        public Transform DooberDestination {
            get { return transform; }
        }

        public void PrepareToReceiveDoober()
        {
        }

        public void PlayHitReact()
        {
        }
    }
}
