using UnityEngine;

namespace Kitty.GameStates.World.WorldInteractable
{
	/// <summary>
	/// A world object that reacts when the player taps it (a building, a character, a jiggling prop).
	/// hit is the raycast hit of the tap, when there was one.
	/// </summary>
	public interface IWorldInteractable
	{
		void Interact(RaycastHit? hit);
	}
}
