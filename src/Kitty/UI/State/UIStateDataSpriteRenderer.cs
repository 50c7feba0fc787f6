/*
 * Keeps a SpriteRenderer's enabled flag, sprite, color and sorting order for one UI state:
 * StoreStateData copies the four values from the target's component, and ApplyStateData writes
 * them back.
 */
using System;
using UnityEngine;

namespace Kitty.UI.State
{
	[Serializable]
	public class UIStateDataSpriteRenderer : UIStateData
	{
		[SerializeField] private bool enabled;
		[SerializeField] private Sprite sprite;
		[SerializeField] private Color color;
		[SerializeField] private int sortingOrder;

		public override Type ComponentType { get { return typeof(SpriteRenderer); } }

		public override void StoreStateData(GameObject targetObject)
		{
			// The target must carry a SpriteRenderer; the lookup's result is used without a null
			// check.
			SpriteRenderer renderer = targetObject.GetComponent<SpriteRenderer>();
			enabled = renderer.enabled;
			sprite = renderer.sprite;
			color = renderer.color;
			sortingOrder = renderer.sortingOrder;
		}

		public override void ApplyStateData(GameObject targetObject)
		{
			SpriteRenderer renderer = targetObject.GetComponent<SpriteRenderer>();
			renderer.enabled = enabled;
			renderer.sprite = sprite;
			renderer.color = color;
			renderer.sortingOrder = sortingOrder;
		}
	}
}
