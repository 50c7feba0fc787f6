/*
 * Keeps only the enabled flag of a BoxCollider and restores it, leaving size and centre untouched.
 * Other collider types are never matched, since Store compares exact component types.
 */
using System;
using UnityEngine;

namespace Kitty.UI.State
{
	[Serializable]
	public class UIStateDataCollider : UIStateData
	{
		[SerializeField] private bool enabled;

		public override Type ComponentType { get { return typeof(BoxCollider); } }

		public override void StoreStateData(GameObject targetObject)
		{
			BoxCollider collider = targetObject.GetComponent<BoxCollider>();
			enabled = collider.enabled;
		}

		public override void ApplyStateData(GameObject targetObject)
		{
			BoxCollider collider = targetObject.GetComponent<BoxCollider>();
			collider.enabled = enabled;
		}
	}
}
