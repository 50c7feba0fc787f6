using UnityEngine;

namespace Kitty.GameStates.World.WorldInteractable
{
    /// <summary>
    /// Simple proxy class that calls .Interact() on a set of components.
    /// </summary>
    public class WorldInteractableMultiBehaviourProxy : WorldInteractableMonoBehaviour
    {
        [Tooltip("List of components that react to a world interaction.")]
        [SerializeField]
        private WorldInteractableMonoBehaviour[] responders = new WorldInteractableMonoBehaviour[0];

        /// <summary>
        /// Responders are called in array order with the same hit. The default empty array does
        /// nothing, and a null slot would throw and stop any later responders.
        /// </summary>
        public override void Interact(RaycastHit? hit)
        {
            foreach (var responder in this.responders)
            {
                responder.Interact(hit);
            }
        }
    }
}
