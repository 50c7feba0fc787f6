/*
 * Caches, in Awake, the LockedStateObject on this object or an ancestor; Parent is null when there
 * is none.
 */
using UnityEngine;

namespace Kitty.GameStates.World.Regions
{
	public class LockedStateObjectTouchProxy : MonoBehaviour
	{
		public LockedStateObject Parent
		{
			get;
			private set;
		}

		private void Awake()
		{
			this.Parent = gameObject.GetComponentInParent<LockedStateObject>();
		}
	}
}
