/*
 * Base class for event touch points. Each interaction raises Interacted with the touch point
 * itself as sender.
 */
using UnityEngine;

using Kitty.GameStates.World.WorldInteractable;

namespace Kitty.Shindigs.Common.WorldAsset
{
	public class ShindigTouchPoint : WorldInteractableMonoBehaviour
	{
		public event System.EventHandler Interacted = delegate {};

		public override void Interact(RaycastHit? hit)
		{
			Interacted(this, System.EventArgs.Empty);
		}
	}
}
