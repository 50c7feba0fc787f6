using UnityEngine;

namespace Kitty.GameStates.World.WorldInteractable
{
	/// <summary>
	/// Base of the components that react to a tap on their object (animator triggers, proxies to other responders).
	/// </summary>
	public abstract class WorldInteractableMonoBehaviour : MonoBehaviour, IWorldInteractable
	{
		public abstract void Interact(RaycastHit? hit);
	}
}
