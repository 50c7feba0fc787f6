using UnityEngine;

namespace Kitty.GameStates.World.WorldInteractable
{
	/// <summary>
	/// Sits on a world object with a collider on one of the world interactable layers. The world's idle action
	/// raycasts taps against those layers and calls Interact on the receivers of the object it hits; a receiver
	/// passes the tap to every other interactable component of its object (its animator triggers, for instance).
	/// </summary>
	public class WorldInteractableTouchReceiver : MonoBehaviour
	{
		/// <summary>
		/// The layers the world's tap raycast looks at for interactables.
		/// </summary>
		public static readonly string[] WORLD_INTERACTABLE_LAYERS = { "Default", "WorldInteractable" };

		public virtual void Interact(RaycastHit hit)
		{
			foreach (MonoBehaviour behaviour in GetComponents<MonoBehaviour>())
			{
				IWorldInteractable interactable = behaviour as IWorldInteractable;
				if (interactable != null && behaviour.enabled)
				{
					interactable.Interact(hit);
				}
			}
		}
	}
}
